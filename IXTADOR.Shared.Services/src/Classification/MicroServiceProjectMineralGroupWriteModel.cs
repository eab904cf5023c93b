using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    /// <summary>
    /// Write Model
    /// </summary>
    public class MicroServiceProjectMineralGroupWriteModel : IProjectMineralGroupWriteModel
    {
        private IMicroServiceRequestInterface _requestInterface;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestInterface"></param>
        public MicroServiceProjectMineralGroupWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Delete an edited project mineral group
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modifiedDate"></param>
        /// <returns></returns>
        public async Task<Cachable<List<ProjectMineralGroup>>> DiscardEditedProjectUsedMineralGroup(string projectId, DateTime? modifiedDate)
        {
            // Discard and set use the same edited-group url as the read model's edited read,
            // differing only by HTTP verb.
            var url = ClassificationUrlResolver.GetEditedProjectUsedMineralGroupUrl(projectId);
            // Delete carries no body, passing null, and still returns the resulting group list,
            // cached against modifiedDate.
            return await _requestInterface.DeleteData<List<ProjectMineralGroup>>(url, null, modifiedDate);           
        }

        /// <summary>
        /// Set Edited Project Used Mineral Group
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="mineralGroups"></param>
        /// <param name="modifiedDate"></param>
        /// <returns></returns>
        public async Task<Cachable<List<ProjectMineralGroup>>> SetEditedProjectUsedMineralGroup(string projectId, List<ProjectMineralGroup> mineralGroups, DateTime? modifiedDate)
        {
            var url = ClassificationUrlResolver.GetEditedProjectUsedMineralGroupUrl(projectId);
            // The whole list replaces the edited set; an empty list is sent as is rather than
            // treated as a discard.
            return await _requestInterface.PutCachable(url, mineralGroups, modifiedDate);
        }
    }
}
