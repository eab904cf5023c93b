/*
 * Declares asynchronous create, update and delete operations for workspaces within a project;
 * create and update each return a WorkspaceDTO.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.Workspace
{
    public interface IWorkspaceWriteModel
    {
        Task<WorkspaceDTO> CreateWorkspace(string projectId, WorkspaceDTO workspace);
        Task<WorkspaceDTO> UpdateWorkspace(string projectId, string workspaceId, WorkspaceDTO workspace);
        Task DeleteWorkspace(string projectId, string workspaceId);
    }
}
