/*
 * Message recording that deleting a project-level report interval succeeded. It carries the
 * project id and the interval list returned by the write model.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForProjectSuccess : Message, IProjectSpecific
    {
        public const string Type = nameof(DeleteReportIntervalForProjectSuccess);
        /// <summary>
        /// The constructor replaces this empty list with its argument, so a null argument leaves
        /// Intervals null.
        /// </summary>
        public List<ReportIntervalSettingDto> Intervals { get; } = new List<ReportIntervalSettingDto>();

        public DeleteReportIntervalForProjectSuccess(
            string projectId,
            List<ReportIntervalSettingDto> intervals) : base(nameof(DeleteReportIntervalForProjectSuccess))
        {
            ProjectId = projectId;
            Intervals = intervals;
        }

        public string ProjectId { get; }
    }
}
