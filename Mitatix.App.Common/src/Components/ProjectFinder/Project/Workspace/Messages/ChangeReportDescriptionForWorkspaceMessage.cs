/*
 * Message replacing the description text of the workspace report with the given unique id; both
 * values are fixed at construction, and the message carries no project id.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeReportDescriptionForWorkspaceMessage : Message
    {
        public new const string Type = "ChangeReportDescriptionForWorkspaceMessage";

        public ChangeReportDescriptionForWorkspaceMessage(string uniqueId, string reportDescription) : base(Type)
        {
            UniqueId = uniqueId;
            ReportDescription = reportDescription;
        }
        public string UniqueId { get; }
        public string ReportDescription { get; }
    }
}
