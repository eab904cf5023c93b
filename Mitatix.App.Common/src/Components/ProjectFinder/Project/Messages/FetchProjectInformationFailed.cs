/*
 * Carries the failed outcome of a project-information fetch. It holds the project id and the
 * caught exception, and is tagged through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectInformationFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectInformationFailed";

        public FetchProjectInformationFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }

        public string ProjectId { get; }
    }
}
