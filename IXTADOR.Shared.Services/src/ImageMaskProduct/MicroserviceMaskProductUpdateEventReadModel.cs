/*
 * Reads mask-update events from the file-management event store, optionally narrowed to one
 * aggregate by path, and gives each event metadata parsed from its ImageProduct path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public class MicroserviceMaskProductUpdateEventReadModel : IMaskProductUpdateEventReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceMaskProductUpdateEventReadModel(IMicroServiceRequestInterface requestInterface)
        {
            this._requestInterface = requestInterface;
        }

        public async Task<IEnumerable<MaskUpdateEvent>> GetMaskUpdateEvents(string aggregateId)
        {
            var url = $"filemanagement/v1/eventStore";
            // A null or empty aggregateId leaves the bare eventStore path; "abc" gives
            // filemanagement/v1/eventStore/abc.
            if (!string.IsNullOrEmpty(aggregateId))
            {
                url += $"/{aggregateId}";
            }
            var response = await _requestInterface.Request<List<MaskUpdateEvent>>(url);
            foreach (var maskUpdateEvent in response)
            {
                // No modified date is known for events, so DateModified stays null.
                maskUpdateEvent.Metadata = new ImageMaskProductMetaData(maskUpdateEvent.ImageProduct, null);
            }
            return response;
        }
    }
}
