/*
 * Message recording that deleting a report interval for one borehole has begun. It carries only
 * the project and borehole ids, taken from the setting being deleted.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForBoreholeStarted :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        /// <summary>
        /// Matches the name passed to the Message base constructor.
        /// </summary>
        public const string Type = nameof(DeleteReportIntervalForBoreholeStarted);

        public DeleteReportIntervalForBoreholeStarted(
            string projectId,
            string boreholeId) : base(nameof(DeleteReportIntervalForBoreholeStarted))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
