/*
 * Reports, for one project, which image products are available, either for a section and
 * subsection product id or for mineral maps.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.Files.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public interface IProjectImageProductSectionAvailabilityReadModel
    {
        Task<List<ProjectImageProductSectionAvailabilityDto>> GetProjectImageProductSectionAvailability(string projectId, string section, int subsectionProductId);

        Task<List<ProjectImageProductSectionAvailabilityDto>> GetProjectMineralMapAvailability(string projectId);
    }
}
