/*
 * Redux message reporting that loading grouped report interval settings failed for one project; it
 * carries the project id and the caught exception so that project-specific handlers can match it
 * and show the error.
 */
using System;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;


namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchGroupedReportIntervalSettingsFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchGroupedReportIntervalSettingsFailed";
        public string ProjectId { get; }
        public Exception Error { get; }

        public FetchGroupedReportIntervalSettingsFailed(string projectId, Exception error) : base(Type)
        {
            ProjectId = projectId;
            Error = error;
        }
    }
}
