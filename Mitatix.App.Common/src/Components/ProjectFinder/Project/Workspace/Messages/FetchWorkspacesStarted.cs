/*
 * Message marking the start of a workspace fetch for one project; it carries only the project id,
 * exposed through IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class FetchWorkspacesStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchWorkspacesStarted";

        public FetchWorkspacesStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
        public string ProjectId { get; }
    }
}
