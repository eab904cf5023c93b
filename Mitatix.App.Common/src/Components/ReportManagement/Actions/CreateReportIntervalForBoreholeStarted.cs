/*
 * Message recording that creating a report interval for one borehole has begun. It carries only
 * the project and borehole ids, exposed through IProjectSpecific and IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForBoreholeStarted :
        Message,
        IProjectSpecific,
        IBoreholeSpecific
    {
        /// <summary>
        /// Matches the name passed to the Message base constructor below.
        /// </summary>
        public const string Type = nameof(CreateReportIntervalForBoreholeStarted);

        public CreateReportIntervalForBoreholeStarted(
            string projectId,
            string boreholeId) : base(nameof(CreateReportIntervalForBoreholeStarted))
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }
}
