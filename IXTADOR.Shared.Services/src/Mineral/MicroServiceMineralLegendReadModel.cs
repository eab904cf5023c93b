/*
 * Fetches the mineral legends of one borehole by passing a relative minerallookup URL to the
 * injected request interface and returning the deserialised list unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Mineral
{
    public class MicroServiceMineralLegendReadModel : IMineralLegendReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceMineralLegendReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<List<MineralLegend>> GetMineralLegendForBorehole(string boreholeId)
        {
            // boreholeId is placed in the query string as given, with no escaping.
            string url = $"minerallookup/v1/minerallegend?boreholeId={boreholeId}";
            List<MineralLegend> mineralLegend = await _requestInterface.Request<List<MineralLegend>>(url);

            return mineralLegend;
        }
    }
}
