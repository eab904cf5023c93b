/*
 * Fetches the mineral list from the mineral lookup service by requesting a fixed relative path
 * through the injected request interface.
 */
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Mineral
{
    public class MicrosserviceMineralLookupReadModel : IMineralLookupReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicrosserviceMineralLookupReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Mineral is qualified here because the enclosing namespace is also named Mineral.
        /// </summary>
        public async Task<IEnumerable<DataTransferObjects.Mineral>> GetMineralList()
        {
            return await _requestInterface.Request<IList<DataTransferObjects.Mineral>>("minerallookup/v1/mineral");
        }
    }
}
