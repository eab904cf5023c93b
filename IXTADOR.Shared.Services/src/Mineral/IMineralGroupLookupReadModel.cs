/*
 * Declares an asynchronous read of the mineral group list, which takes no filter arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IMineralGroupLookupReadModel
    {
        Task<IEnumerable<MineralGroup>> GetMineralGroupList();
    }
}
