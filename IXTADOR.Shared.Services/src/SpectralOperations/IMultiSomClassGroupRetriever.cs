/*
 * Declares an asynchronous read of the multi-SOM class groups for one box id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
    public interface IMultiSomClassGroupRetriever
    {
        Task<IEnumerable<MultiSomClassGroup>> ClassGroupsForBox(string boxId);
    }
}
