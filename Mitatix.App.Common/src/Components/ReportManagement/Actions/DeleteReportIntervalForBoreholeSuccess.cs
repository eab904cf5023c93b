/*
 * Message recording that deleting a borehole's report interval succeeded. It carries the project
 * and borehole ids and the interval list that the write model returned after the deletion.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForBoreholeSuccess :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        public const string Type = nameof(DeleteReportIntervalForBoreholeSuccess);
        /// <summary>
        /// The empty initial list is always replaced in the constructor, so Intervals is exactly
        /// the list passed in, and null passes through.
        /// </summary>
        public List<ReportIntervalSettingDto> Intervals { get; } = new List<ReportIntervalSettingDto>();

        public DeleteReportIntervalForBoreholeSuccess(
            string projectId,
            string boreholeId,
            List<ReportIntervalSettingDto> intervals) : base(nameof(DeleteReportIntervalForBoreholeSuccess))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Intervals = intervals;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
