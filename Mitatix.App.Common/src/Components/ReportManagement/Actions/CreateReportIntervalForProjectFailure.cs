/*
 * Message recording that creating a report interval at project level failed, carrying the project
 * id and the exception raised.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateReportIntervalForProjectFailure : Message, IProjectSpecific
    {
        /// <summary>
        /// Equals the name given to the Message base constructor.
        /// </summary>
        public const string Type = nameof(CreateReportIntervalForProjectFailure);

        public CreateReportIntervalForProjectFailure(string projectId, Exception exception) : base(nameof(CreateReportIntervalForProjectFailure))
        {
            ProjectId = projectId;
            // Stored as given; no null check is made.
            Exception = exception;
        }

        public string ProjectId { get; }
        public Exception Exception { get; }
    }
}
