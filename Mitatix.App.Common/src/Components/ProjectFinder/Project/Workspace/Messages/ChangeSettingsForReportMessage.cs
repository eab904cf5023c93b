/*
 * Message carrying a full ReportDisplayModel as the new settings for the report with the given
 * unique id in a project. Report has a setter, so it can be swapped after the message is built.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages
{
    public class ChangeSettingsForReportMessage : Message, IProjectSpecific
    {
        public new const string Type = "ChangeSettingsForReportMessage";

        public ChangeSettingsForReportMessage(string projectId, string uniqueId, ReportDisplayModel report) : base(Type)
        {
            UniqueId = uniqueId;
            Report = report;
            ProjectId = projectId;
        }
        public string ProjectId { get; }

        public string UniqueId { get; }
        public ReportDisplayModel Report { get; set; }
    }
}
