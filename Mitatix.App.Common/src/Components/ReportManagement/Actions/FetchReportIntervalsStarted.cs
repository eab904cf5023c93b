/*
 * Message recording that fetching report intervals for one borehole has begun.
 * FetchReportIntervals dispatches it only after the freshness check decides a fetch is needed.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class FetchReportIntervalsStarted :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        /// <summary>
        /// Matches the name given to the Message base constructor.
        /// </summary>
        public const string Type = nameof(FetchReportIntervalsStarted);

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public FetchReportIntervalsStarted(string projectId, string boreholeId) : base(nameof(FetchReportIntervalsStarted))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }
}
