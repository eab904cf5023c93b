/*
 * Message recording that creating a project-level report interval succeeded. It carries the
 * project id and the interval settings list handed to its constructor.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForProjectSuccess : Message, IProjectSpecific
    {
        public const string Type = nameof(CreateReportIntervalForProjectSuccess);
        /// <summary>
        /// The constructor overwrites this empty list with its argument, so Intervals is the
        /// caller's list itself and can be null.
        /// </summary>
        public List<ReportIntervalSettingDto> Intervals { get; } = new List<ReportIntervalSettingDto>();

        public CreateReportIntervalForProjectSuccess(
            string projectId,
            List<ReportIntervalSettingDto> intervals) : base(nameof(CreateReportIntervalForProjectSuccess))
        {
            ProjectId = projectId;
            Intervals = intervals;
        }

        public string ProjectId { get; }
    }
}
