/*
 * Queries the file management service for a project's image product availability in a given
 * section and subsection. Mineral map availability is a preset form of that query.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Files
{
    public class ProjectImageProductSectionAvailabilityReadModel : IProjectImageProductSectionAvailabilityReadModel
    {
        private IMicroServiceRequestInterface requestInterface;

        public ProjectImageProductSectionAvailabilityReadModel(IMicroServiceRequestInterface requestInterface)
        {
            this.requestInterface = requestInterface;
        }

        public Task<List<ProjectImageProductSectionAvailabilityDto>> GetProjectImageProductSectionAvailability(string projectId, string section, int subsectionProductId)
        {
            // projectId goes into the path, while section and subsectionProductId go into the
            // query string, all interpolated as given.
            var url = $"/filemanagement/v1/availability/borehole-image-product/section/project/{projectId}?section={section}&subsection={subsectionProductId}";
            return requestInterface.Request<List<ProjectImageProductSectionAvailabilityDto>>(url);
        }

        public Task<List<ProjectImageProductSectionAvailabilityDto>> GetProjectMineralMapAvailability(string projectId)
        {
            // Mineral map availability is the section query fixed to section "Mineral Map" and
            // subsection product 401.
            return GetProjectImageProductSectionAvailability(projectId, "Mineral Map", 401);

        }
    }

}
