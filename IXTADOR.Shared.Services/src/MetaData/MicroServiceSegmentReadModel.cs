/*
 * Fetches segments from the box metadata service through the injected
 * IMicroServiceRequestInterface. Each lookup builds a relative URL for one box or one borehole,
 * and the override flag adds "?override=true". The box lookup returns a plain list, while the
 * borehole lookup passes modifiedDate to the request and returns the Cachable wrapper unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace IXTADOR.Shared.Services.MetaData
{
    public class MicroServiceSegmentReadModel : ISegmentReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceSegmentReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<List<Segment>> GetSegmentsForBox(string boxId, bool overrideSegments = false)
        {
            var result = await InvokeServiceRequest(boxId, overrideSegments);
            // ToList creates a new list from the returned one, and throws ArgumentNullException if
            // the request returned null.
            return result.ToList();
        }

        private async Task<List<Segment>> InvokeServiceRequest(string boxId, bool overrideSegments)
        {
            var url = "boxmetadata/v1/box/" + boxId + "/boxSegment";
            if (overrideSegments)
            {
                url += "?override=true";
            }

            return await _requestInterface.Request<List<Segment>>(url);
        }

        public async Task<Cachable<List<Segment>>> GetSegmentsForBorehole(string boreholeId, DateTime? modifiedDate, bool overrideSegments = false)
        {
            var url = "boxmetadata/v1/borehole/" + boreholeId + "/boxsegment";
            if (overrideSegments)
            {
                url += "?override=true";
            }

            return await _requestInterface.Request<List<Segment>>(url, modifiedDate);
        }
    }
}
