/*
 * Two internal messages: one selects a workspace by its id, the other begins editing the workspace
 * of a project. Only the edit message implements IProjectSpecific; selection carries no project
 * id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    class SelectWorkspaceMessage : Message
    {
        public const string Type = "SelectWorkspaceMessage";

        public SelectWorkspaceMessage(string workspaceId) : base(Type)
        {
            WorkspaceId = workspaceId;
        }

        public string WorkspaceId { get; }
    }

    class StartWorkspaceEditMessage : Message, IProjectSpecific
    {
        public const string Type = "StartWorkspaceEditMessage";

        public StartWorkspaceEditMessage(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }
}
