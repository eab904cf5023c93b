/*
 * Message dispatched when fetching a project's external report collections throws. It pairs the
 * project id, exposed through IProjectSpecific, with the caught exception.
 */
using System;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectExternalReportCollectionsFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectExternalReportCollectionsFailed";

        public FetchProjectExternalReportCollectionsFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }
        public string ProjectId { get; }
    }
}
