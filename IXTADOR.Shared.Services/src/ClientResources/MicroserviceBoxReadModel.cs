/*
 * Fetches boxes from a client-resources microservice through the injected request interface,
 * building relative URLs from a borehole, project or box id. Loading a borehole's boxes replaces
 * one shared list, sorted by start, which the synchronous lookups then read. Those lookups return
 * null until that list exists. The legacy-id lookup searches the list first and appends whatever
 * the service returns. Project and single-box fetches go straight to the service.
 */
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class MicroserviceBoxReadModel : IBoxReadModel
    {
        public MicroserviceBoxReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }


        public async Task<IEnumerable<Box>> BoxesForBorehole(string boreholeId)
        {
            return await GetBoxesForBorehole(boreholeId);
        }

        private async Task<IList<Box>> GetBoxesForBorehole(string boreholeId)
        {
            string urlAddition = $"clientresources/v1/borehole/{boreholeId}/box";
            var result = await _requestInterface.Request<IList<Box>>(urlAddition);
            // Replaces any earlier list, including boxes added by legacy-id lookups, and sorts by
            // BoxStart ascending, so neighbours by index are neighbours by start.
            _boxCache = result.ToList().OrderBy(x=>x.BoxStart).ToList();
            foreach (Box box in _boxCache)
            {
                // The id is set on the cached objects, which are also the ones returned, so
                // callers see it too.
                box.BoreholeId = boreholeId;
            }
            return _boxCache;
        }

        /// <summary>
        /// Only scans up to the second-to-last entry. With cached boxes A, B, C, BoxAfter of B
        /// gives C, while C or an unknown id gives null.
        /// </summary>
        public Box BoxAfter(string boxId)
        {
            if (_boxCache == null)
            {
                return null;
            }
            Box box = null;
            for (int i = 0; i < _boxCache.Count - 1; i++)
            {
                if (_boxCache[i]._id.Equals(boxId))
                {
                    box = _boxCache[i + 1];
                    break;
                }
            }
            return box;
        }

        /// <summary>
        /// Starts the scan at index 1, so the first box, like an unknown id, has no predecessor and
        /// yields null.
        /// </summary>
        public Box BoxBefore(string boxId)
        {
            if (_boxCache == null)
            {
                return null;
            }
            Box box = null;
            for (int i = 1; i < _boxCache.Count; i++)
            {
                if (_boxCache[i]._id.Equals(boxId))
                {
                    box = _boxCache[i - 1];
                    break;
                }
            }
            return box;
        }

        /// <summary>
        /// Reads only the cached list; GetBoxAsync fetches a box by id from the service instead.
        /// </summary>
        public Box GetBox(string boxId)
        {
            if (_boxCache == null)
            {
                return null;
            }
            Box box= null;
            for (int i = 0; i < _boxCache.Count; i++)
            {
                if (_boxCache[i]._id.Equals(boxId))
                {
                    box = _boxCache[i];
                    break;
                }
            }
            return box;
        }

        public async Task<Box> GetBoxAsync(string boxId)
        {
            string url = $"clientresources/v1/box/{boxId}";
            var result = await _requestInterface.Request<Box>(url);
            return result;
        }

        public async Task<Box> GetBox(int legacyBoxId)
        {
            Box resultBox = null;
            //check in cache first
            if (_boxCache != null)
            {
                for (int index = 0; index < _boxCache.Count; index++)
                {
                    var legBoxId = _boxCache[index].LegacyData.boxesID;
                    if (legBoxId.Equals(legacyBoxId))
                    {
                        resultBox = _boxCache[index];
                        return resultBox;
                    }
                }   
            }
            else
            {
                // Creating the list here lets later cache-only lookups see boxes fetched by legacy
                // id, even before any borehole load.
                _boxCache= new List<Box>();
            }

            //get all boxes again from Api and add 
            string url = $"clientresources/v1/box?$filter=eq(legacyData.boxesID,{legacyBoxId})";
            var result = await _requestInterface.Request<IList<Box>>(url);
            // Every returned box is appended to the shared list. If several match, the last one
            // becomes the result, and an empty response gives null.
            foreach (Box box in result)
            {
                _boxCache.Add(box);

                var legBoxId = box.LegacyData.boxesID;
                if (legBoxId.Equals(legacyBoxId))
                {
                    resultBox = box;
                }
            }
            return resultBox;
        }

        public async Task<IEnumerable<Box>> BoxesForProject(string projectId)
        {
            return await GeBoxesForProject(projectId);
        }

        /// <summary>
        /// The result is neither cached nor sorted, so the neighbour lookups never see project
        /// boxes.
        /// </summary>
        private async Task<IList<Box>> GeBoxesForProject(string projectId)
        {
            string urlAddition = $"clientresources/v1/box?$filter=eq(projectId,{projectId})";
            var result = await _requestInterface.Request<IList<Box>>(urlAddition);
            return result;
        }

        #region privates

        private IList<Box> _boxCache;
        readonly IMicroServiceRequestInterface _requestInterface;


        #endregion
    }
}
