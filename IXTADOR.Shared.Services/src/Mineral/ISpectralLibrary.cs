/*
 * Declares an asynchronous read of mineral spectra chosen by a sensor id and a file type id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface ISpectralLibrary
    {
        Task<IEnumerable<MineralSpectra>> GetMinerals(string sensorId, string fileTypeId);
    }
}
