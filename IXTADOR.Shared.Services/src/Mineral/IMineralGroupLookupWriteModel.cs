/*
 * Declares an asynchronous add of a mineral group under a project id, which returns a
 * MineralGroup.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IMineralGroupLookupWriteModel
    {
        Task<MineralGroup> AddMineralGroup(string projectId, MineralGroup mineralGroup);
    }
}
