/*
 * Builds relative paths under clientresources/v1 for one project's workspaces, inserting ids as
 * given without escaping. Update and delete share one path; the list path ends with a slash and
 * the create path does not.
 */
namespace IXTADOR.Shared.Services.Workspace
{
    public class WorkspaceUrlResolver
    {
        public static string GetWorkspace(string projectId)
        {
            return $"clientresources/v1/project/{projectId}/workspace/";
        }

        public static string UpdateWorkspace(string projectId, string workspaceId)
        {
            return $"clientresources/v1/project/{projectId}/workspace/{workspaceId}";
        }

        public static string CreateWorkspace(string projectId)
        {
            return $"clientresources/v1/project/{projectId}/workspace";
        }

        public static string DeleteWorkspace(string projectId, string workspaceId)
        {
            return $"clientresources/v1/project/{projectId}/workspace/{workspaceId}";
        }
    }
}
