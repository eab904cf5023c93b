using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    /// <summary>
    /// Edits to the used mineral groups are kept as a separate edited set, read back through
    /// GetEditedProjectUsedMineralGroup, and discarding removes that set. Both calls take a
    /// nullable modified date and return the resulting Cachable list.
    /// </summary>
    public interface IProjectMineralGroupWriteModel
    {
        /// <summary>
        /// Saves the edited ProjectMineralGroup object.
        /// </summary>
        /// <returns>The edited project used mineral group.</returns>
        /// <param name="projectId">Project identifier.</param>
        /// <param name="mineralGroups">List of Project Mineral Group data transfer objects.</param>
        Task<Cachable<List<ProjectMineralGroup>>> SetEditedProjectUsedMineralGroup(string projectId, List<ProjectMineralGroup> mineralGroups, System.DateTime? modifiedDate);

        /// <summary>
        /// Discards the edited ProjectMineralGroup object.
        /// </summary>
        /// <returns>The result once the discard is done.</returns>
        /// <param name="projectId">Project identifier.</param>
        Task<Cachable<List<ProjectMineralGroup>>> DiscardEditedProjectUsedMineralGroup(string projectId, System.DateTime? modifiedDate);
    }
}
