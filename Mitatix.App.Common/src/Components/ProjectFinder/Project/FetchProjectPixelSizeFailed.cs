/*
 * Immutable message holding the project id and the exception that ended a pixel-size fetch.
 * FetchProjectPixelSize dispatches it from its catch block, after a Started message for the same
 * id.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project {
    /// <summary>
    /// Sent if fetching a project's pixel size failed
    /// </summary>
    public class FetchProjectPixelSizeFailed : Message, IProjectSpecific {
        public const string Type = "FetchProjectPixelSizeFailed";

        public FetchProjectPixelSizeFailed(String projectId,Exception exception) : base(Type)
        {
            ProjectId = projectId;
            Exception = exception;
        }

        /// <summary>
        /// This can be any exception type, because the action catches Exception itself.
        /// </summary>
        public Exception Exception { get; }
        public String ProjectId { get; }
    }
}
