/*
 * Get-only message dispatched when loading a project's annotation group instances throws. It holds
 * the project id and the caught exception, and closes a load opened by the matching Started
 * message.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages
{
    public class FetchProjectAnnotationGroupInstancesFailed : Message, IProjectSpecific
    {
        public const string Type = "FetchProjectAnnotationGroupInstancesFailed";
        public FetchProjectAnnotationGroupInstancesFailed(
            string projectId,
            Exception error
            )
            : base(Type)
        {
            ProjectId = projectId;
            Error = error;
        }
        public string ProjectId { get; }
        public Exception Error { get; }
    }
}
