/*
 * Message recording that fetching report intervals for one borehole succeeded. It carries the
 * project and borehole ids and the list that the read model returned.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchReportIntervalsSuccess :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        public const string Type = nameof(FetchReportIntervalsSuccess);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// Unlike the create and delete success messages, this list has no empty initial value, so
        /// it is exactly what the constructor received, which may be null.
        /// </summary>
        public List<ReportIntervalSettingDto> ReportIntervals { get; }

        public FetchReportIntervalsSuccess(string projectId, string boreholeId, List<ReportIntervalSettingDto> reportIntervals) : base(nameof(FetchReportIntervalsSuccess))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            ReportIntervals = reportIntervals;
        }
    }
}
