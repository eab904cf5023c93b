/*
 * Defines the message dispatched after grouped report interval settings are fetched for a project.
 * It carries the project id and the list returned by the read model.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchGroupedReportIntervalSettingsSuccess : Message, IProjectSpecific
    {
        public const string Type = "FetchGroupedReportIntervalSettingsSuccess";

        public string ProjectId { get; }
        /// <summary>
        /// Holds the read model's list reference as given, so changes to that list are visible
        /// here.
        /// </summary>
        public List<GroupedReportIntervalSetting> GroupedReportIntervals { get; }

        public FetchGroupedReportIntervalSettingsSuccess(string projectId, 
            List<GroupedReportIntervalSetting> groupedReportIntervals)
            : base(Type)
        {
            ProjectId = projectId;
            GroupedReportIntervals = groupedReportIntervals;
        }
    }
}
