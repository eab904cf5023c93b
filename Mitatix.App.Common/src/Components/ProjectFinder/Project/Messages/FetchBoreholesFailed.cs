/*
 * Carries the failed outcome of a borehole fetch for one project. It pairs the project id with the
 * exception that ended the fetch, and is tagged through IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchBoreholesFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchBoreholesFailed";

        public FetchBoreholesFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }

        public string ProjectId { get; }
    }
}
