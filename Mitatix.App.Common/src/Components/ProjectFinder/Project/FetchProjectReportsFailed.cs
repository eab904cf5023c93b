/*
 * Message dispatched when loading a project's reports throws, pairing the project id with the
 * caught exception. Type comes from nameof, so renaming the class changes the type string.
 */
using System;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectReportsFailed : Message, IProjectSpecific
    {
        public const string Type = nameof(FetchProjectReportsFailed);

        public FetchProjectReportsFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
    }
}
