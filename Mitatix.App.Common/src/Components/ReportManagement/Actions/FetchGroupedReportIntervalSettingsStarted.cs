/*
 * Redux message marking the start of loading grouped report interval settings for one project; it
 * carries only the project id, which it exposes through IProjectSpecific.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchGroupedReportIntervalSettingsStarted : Message, IProjectSpecific
    {
        public const string Type = "FetchGroupedReportIntervalSettingsStarted";
        public string ProjectId { get; }
        public FetchGroupedReportIntervalSettingsStarted(string projectId) : base(Type)
        {
            ProjectId = projectId;
        }
    }
}
