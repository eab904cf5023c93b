/*
 * Reads a project's mineral groups from a microservice in three views: all, used, and edited used.
 * Each view resolves a URL from the project ID and passes it, with an optional modified date, to
 * the shared request interface. The date is passed through unchanged, null included, and results
 * come back wrapped in Cachable. The class holds only the injected interface and makes no checks
 * of its own.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;


namespace IXTADOR.Shared.Services.Classification
{
    /// <summary>
    /// Read Model
    /// </summary>
    public class MicroServiceProjectMineralGroupReadModel : IProjectMineralGroupReadModel
    {
        /// <summary>
        /// Sole dependency, assigned once by the constructor and shared by all three reads.
        /// </summary>
        private IMicroServiceRequestInterface _requestInterface;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requestInterface"></param>
        public MicroServiceProjectMineralGroupReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Get Mineral Group
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modifiedDate"></param>
        /// <returns></returns>
        public async Task<Cachable<List<ProjectMineralGroup>>> GetProjectMineralGroup(string projectId, DateTime? modifiedDate)
        {
            var url = ClassificationUrlResolver.GetProjectMineralGroupUrl(projectId);
            // The overload that takes a date returns Cachable, unlike the one-argument Request
            // used for product status.
            return await _requestInterface.Request<List<ProjectMineralGroup>>(url, modifiedDate);           
        }


        /// <summary>
        /// Get Used Mineral Group
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modifiedDate"></param>
        /// <returns></returns>
        public async Task<Cachable<List<ProjectMineralGroup>>> GetProjectUsedMineralGroup(string projectId, DateTime? modifiedDate)
        {
            var url = ClassificationUrlResolver.GetProjectUsedMineralGroupUrl(projectId);
            // Differs from the read above only in the URL the resolver returns.
            return await _requestInterface.Request<List<ProjectMineralGroup>>(url, modifiedDate);           
        }

        /// <summary>
        /// Get Edited Project Mineral Group
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="modifiedDate"></param>
        /// <returns></returns>
        public async Task<Cachable<List<ProjectMineralGroup>>> GetEditedProjectUsedMineralGroup(string projectId, DateTime? modifiedDate)
        {
            // MicroServiceProjectMineralGroupWriteModel uses this same URL to set and to discard
            // the edited groups.
            var url = ClassificationUrlResolver.GetEditedProjectUsedMineralGroupUrl(projectId);
            return await _requestInterface.Request<List<ProjectMineralGroup>>(url, modifiedDate);
        }
    }
}
