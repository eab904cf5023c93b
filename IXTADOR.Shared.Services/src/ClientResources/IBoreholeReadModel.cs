/*
 * Borehole lookups: all boreholes of a project, or a single borehole by its string id or by its
 * legacy integer id.
 */
using System.Collections.Generic;

using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IBoreholeReadModel
    {
        Task<IEnumerable<Borehole>> BoreholesForProject(string projectId);

        Task<Borehole> GetBorehole(string boreHoleId);

        Task<Borehole> GetBorehole(int legacyBoreholeId);
    }
}
