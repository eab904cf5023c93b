/*
 * Declares an asynchronous read of the workspaces for one project id, returned as DTOs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.Workspace
{
    public interface IWorkspaceReadModel
    {
        Task<IEnumerable<WorkspaceDTO>> GetWorkspaces(string projectId);
    }
}
