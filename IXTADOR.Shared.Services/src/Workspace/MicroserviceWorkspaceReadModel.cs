/*
 * Fetches a project's workspaces by building the list URL and handing it to the request interface,
 * which makes the call and returns the result as WorkspaceDTO objects.
 */
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;


namespace IXTADOR.Shared.Services.Workspace
{
    public class MicroserviceWorkspaceReadModel :
        IWorkspaceReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceWorkspaceReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }
        public async Task<IEnumerable<WorkspaceDTO>> GetWorkspaces(string projectId)
        {
            var url = WorkspaceUrlResolver.GetWorkspace(projectId);
            return await _requestInterface.Request<IEnumerable<WorkspaceDTO>>(url);
        }
    }
}
