/*
 * Message renaming the workspace report with the given unique id to Title; it is not
 * project-specific, so only the report id locates its target.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeReportNameForWorkspaceMessage : Message
    {
        public new const string Type = "ChangeReportNameForWorkspaceMessage";

        public ChangeReportNameForWorkspaceMessage(string uniqueId, string title) : base(Type)
        {
            UniqueId = uniqueId;
            Title = title;
        }
        public string UniqueId { get; }
        public string Title { get; }
    }
}
