/*
 * Message recording that deleting a project-level report interval has begun, carrying only the
 * project id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForProjectStarted : Message, IProjectSpecific
    {
        public const string Type = nameof(DeleteReportIntervalForProjectStarted);

        public DeleteReportIntervalForProjectStarted(string projectId) : base(nameof(DeleteReportIntervalForProjectStarted))
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }
    }
}
