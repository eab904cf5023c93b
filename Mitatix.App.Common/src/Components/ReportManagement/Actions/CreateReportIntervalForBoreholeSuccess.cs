/*
 * Message recording that creating a report interval for one borehole succeeded. It carries the
 * project and borehole ids together with the list of interval settings supplied by whoever
 * dispatched it.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForBoreholeSuccess :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        public const string Type = nameof(CreateReportIntervalForBoreholeSuccess);
        /// <summary>
        /// The constructor always replaces this empty initial list with its argument, so Intervals
        /// is exactly the list passed in, including null.
        /// </summary>
        public List<ReportIntervalSettingDto> Intervals { get; } = new List<ReportIntervalSettingDto>();

        public CreateReportIntervalForBoreholeSuccess(
            string projectId,
            string boreholeId,
            List<ReportIntervalSettingDto> intervals) : base(nameof(CreateReportIntervalForBoreholeSuccess))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            // The list reference is stored as given, so changes made to that list later show up
            // through this message.
            Intervals = intervals;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
