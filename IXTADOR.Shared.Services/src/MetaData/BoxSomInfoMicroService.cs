/*
 * Fetches box SOM metadata from a microservice through relative URLs built from a box id and, for
 * file-level queries, a group's SOM level, then keeps only the file groups that match the group's
 * sensor. GetAllBoxLibraryInfoForBox first fetches the box's class groups, then awaits one
 * library-info request per group in turn and merges the results into a dictionary keyed by group.
 * The two payload classes at the end only carry project, borehole and box ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.MetaData
{
    public class BoxSomInfoReadModel : IBoxSomInfoReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public BoxSomInfoReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Keeps a file group when at least one of its files has a SensorId equal to the group's
        /// Sensor cast to int. The break stops the scan at the first match, so each file group is
        /// added at most once and the input order is kept.
        /// </summary>
        private IList<SOMFileGroup> filterSomGroups(IList<SOMFileGroup> somFileGroups, MultiSomClassGroup group)
        {
            var retVal = new List<SOMFileGroup>();
            foreach (var fileGroup in somFileGroups)
            {
                foreach (var file in fileGroup.Files)
                {
                    if (file.SensorId == (int)group.Sensor)
                    {
                        retVal.Add(fileGroup);
                        break;
                    }
                }
            }
            return retVal;
        }        

        public async Task<IEnumerable<SOMFileGroup>> GetBoxSomImageInfoForBox(string boxId, MultiSomClassGroup group)
        {
            // The SOM level is appended through ToString, so its text form is the last path
            // segment.
            var url = "boxmetadata/v1/box/" + boxId + "/boxSomInfo/imageInfo/" + group.SomLevel.ToString();
            var result = await _requestInterface.Request<IList<SOMFileGroup>>(url);
            return filterSomGroups(result, group);
        }

        public async Task<IEnumerable<SOMFileGroup>> GetBoxLibraryInfoForBox(string boxId, MultiSomClassGroup @group)
        {
            // Same shape and filtering as the image-info query, but against the libraryInfo
            // endpoint.
            var url = "boxmetadata/v1/box/" + boxId + "/boxSomInfo/libraryInfo/" + group.SomLevel.ToString();
            var result = await _requestInterface.Request<IList<SOMFileGroup>>(url);
            return filterSomGroups(result, group);
        }

        public async Task<IEnumerable<MultiSomClassGroup>> GetBoxSomInfoForBox(string boxId)
        {
            var url = "boxmetadata/v1/box/" + boxId + "/boxSomInfo/vNext";
            // The group list is returned as received, without sensor filtering.
            var result = await _requestInterface.Request<IList<MultiSomClassGroup>>(url);
            return result;
        }

        public async Task<Dictionary<MultiSomClassGroup, IEnumerable<SOMFileGroup>>> GetAllBoxLibraryInfoForBox(string boxId)
        {
            var retVal = new Dictionary<MultiSomClassGroup, IEnumerable<SOMFileGroup>>();
            var groups = await GetBoxSomInfoForBox(boxId);

            // Requests are awaited one at a time in group order, not in parallel.
            foreach (var group in groups)
            {
                var results = await GetBoxLibraryInfoForBox(boxId, group);
                // A group that is already a key holds a plain IEnumerable, so it is copied into a
                // new list, extended with the new results and stored back.
                if (retVal.ContainsKey(group))
                {
                    var temp = new List<SOMFileGroup>(retVal[group]);
                    temp.AddRange(results);
                    retVal[group] = temp;
                }
                else retVal.Add(group, results);
            }
            return retVal;
        }
    }

    public class ResetBoxDimensionsPayload
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string BoxId { get; set; }
    }

    public class ResetSegmentsForBoxToOriginalPayload
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public string BoxId { get; set; }
    }
}
