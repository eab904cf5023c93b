/*
 * Fetches two lists of web resources, tutorials and web links, from separate client-resources
 * endpoints. Each method passes a fixed path to the injected request interface and returns the
 * sequence that the interface produces.
 */
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class MicroserviceWebResourcesReadModel : IWebResources
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceWebResourcesReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// The two methods differ only in the last path segment, so a new resource list needs only
        /// another path.
        /// </summary>
        public async Task<IEnumerable<WebResource>> GetTutorialListAsync()
        {
            var path = "clientresources/v1/resources/tutorials";

            return await _requestInterface.Request<IEnumerable<WebResource>>(path);
        }

        public async Task<IEnumerable<WebResource>> GetWebResourceListAsync()
        {
            var path = "clientresources/v1/resources/weblink";  


            return await _requestInterface.Request<IEnumerable<WebResource>>(path);
        }
    }
}
