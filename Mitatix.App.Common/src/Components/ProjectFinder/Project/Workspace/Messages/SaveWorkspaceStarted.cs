/*
 * Message marking the start of a workspace save for one project, carrying only that project's id
 * through IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class SaveWorkspaceStarted : Message, IProjectSpecific
    {
        public const string Type = "SaveWorkspaceStarted";

        public SaveWorkspaceStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }
}
