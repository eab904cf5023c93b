/*
 * Three reads of ProjectMineralGroup lists for a project: the used groups, all groups, and the
 * edited used groups. Each takes an optional modified date and wraps its list in Cachable, like
 * the Request overload with a date in IMicroServiceRequestInterface.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    public interface IProjectMineralGroupReadModel
    {
        Task<Cachable<List<ProjectMineralGroup>>> GetProjectUsedMineralGroup(string projectId, System.DateTime? modifiedDate);
        Task<Cachable<List<ProjectMineralGroup>>> GetProjectMineralGroup(string projectId, System.DateTime? modifiedDate);
        Task<Cachable<List<ProjectMineralGroup>>> GetEditedProjectUsedMineralGroup(string projectId, System.DateTime? modifiedDate);
    }
}
