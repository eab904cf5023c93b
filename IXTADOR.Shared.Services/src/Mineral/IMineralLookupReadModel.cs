/*
 * Declares an asynchronous read of the mineral list; the return type is qualified because the
 * namespace also ends in Mineral.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IMineralLookupReadModel
    {
        Task<IEnumerable<DataTransferObjects.Mineral>> GetMineralList();
    }
}
