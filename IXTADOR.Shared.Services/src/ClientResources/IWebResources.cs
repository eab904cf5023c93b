/*
 * Fetches two lists of WebResource asynchronously: tutorials and general web resources.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IWebResources
    {
        Task<IEnumerable<WebResource>> GetTutorialListAsync();

        Task<IEnumerable<WebResource>> GetWebResourceListAsync();
    }
}
