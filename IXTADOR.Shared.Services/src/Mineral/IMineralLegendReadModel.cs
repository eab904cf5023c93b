/*
 * Declares an asynchronous read of the mineral legend entries for one borehole, keyed by its id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public interface IMineralLegendReadModel
    {
        Task<List<MineralLegend>> GetMineralLegendForBorehole(string boreholeId);
    }
}
