/*
 * Message recording that deleting a project-level report interval failed, carrying the project id
 * and the exception raised.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class DeleteReportIntervalForProjectFailure : Message, IProjectSpecific
    {
        /// <summary>
        /// Equals the name given to the Message base constructor.
        /// </summary>
        public const string Type = nameof(DeleteReportIntervalForProjectFailure);

        public DeleteReportIntervalForProjectFailure(string projectId, Exception exception) : base(nameof(DeleteReportIntervalForProjectFailure))
        {
            ProjectId = projectId;
            // DeleteReportInterval.ForProject supplies the exception it caught here.
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
