/*
 * Carries the failed outcome of a permissions fetch for one project. It holds the project id and
 * the exception, but unlike the borehole messages it does not implement IProjectSpecific.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectPermissionsFailed : Message
    {
        public const string Type = "FetchProjectPermissionsFailed";

        public FetchProjectPermissionsFailed(string projectId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        public Exception Exception { get; }

        public string ProjectId { get; }
    }
}
