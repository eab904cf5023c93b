/*
 * Message recording that creating a project-level report interval has begun. It carries only the
 * project id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForProjectStarted : Message, IProjectSpecific
    {
        /// <summary>
        /// Equals the name passed to the base constructor.
        /// </summary>
        public const string Type = nameof(CreateReportIntervalForProjectStarted);

        public CreateReportIntervalForProjectStarted(string projectId) : base(nameof(CreateReportIntervalForProjectStarted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
