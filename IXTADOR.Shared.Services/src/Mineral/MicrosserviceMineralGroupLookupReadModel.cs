/*
 * Fetches the mineral group list from the mineral lookup service by requesting a fixed relative
 * path through the injected request interface.
 */
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Mineral
{
    public class MicrosserviceMineralGroupLookupReadModel : IMineralGroupLookupReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicrosserviceMineralGroupLookupReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IEnumerable<MineralGroup>> GetMineralGroupList()
        {
            // The response is deserialized as a list and returned to callers as an enumerable.
            return await _requestInterface.Request<IList<MineralGroup>>("minerallookup/v1/mineralGroup");
        }
    }
}
