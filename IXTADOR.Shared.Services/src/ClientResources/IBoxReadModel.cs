/*
 * Box lookups by borehole, by project, by string id or by legacy integer id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IBoxReadModel
    {
        Task<IEnumerable<Box>> BoxesForBorehole(string boreholeId);

        /// <summary>
        /// BoxAfter, BoxBefore and GetBox(string) are synchronous, unlike the other members;
        /// GetBoxAsync is the awaitable form of GetBox.
        /// </summary>
        Box BoxAfter(string boxId);

        Box BoxBefore(string boxId);

        Box GetBox(string boxId);

        Task<Box> GetBoxAsync(string boxId);

        Task<Box> GetBox(int legacyBoxId);

        Task<IEnumerable<Box>> BoxesForProject(string projectId);
    }
}
