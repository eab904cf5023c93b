/*
 * Declares asynchronous reads of the global libraries and of the mineral spectra for one library
 * object passed in.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IGlobalLibraryReadModel
    {
        Task<IEnumerable<GlobalLibrary>> GetGlobalLibraries();

        Task<IEnumerable<MineralSpectra>> GetMineralsFor(GlobalLibrary library);
    }
    
}
