using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project {
    /// <summary>
    /// Sent when fetching a project's pixel size is about to start
    /// </summary>
    public class FetchProjectPixelSizeStarted : Message, IProjectSpecific {
        public const string Type = "FetchProjectPixelSizeStarted";
        /// <summary>
        /// Carries only the project id, so state can mark that project as fetching before the
        /// request is made.
        /// </summary>
        public FetchProjectPixelSizeStarted(String projectId) : base(Type)
        {
            ProjectId = projectId;
        }

        public String ProjectId { get; }
    }
}
