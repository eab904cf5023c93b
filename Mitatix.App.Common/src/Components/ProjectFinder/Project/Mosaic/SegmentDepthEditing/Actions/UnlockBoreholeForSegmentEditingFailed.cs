using System;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Action fired off when a borehole fails to be unlocked for segment continuity editing
    /// </summary>
    public class UnlockBoreholeForSegmentEditingFailed : Message, ISegmentEditingBoreholeLockRetrievalFailed, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        /// <summary>
        /// Message type key. This is also an ISegmentEditingBoreholeLockRetrievalFailed, so the
        /// generic lock failure handling applies to it.
        /// </summary>
        public const string Type = "UnlockBoreholeForSegmentEditingFailed";
        /// <summary>
        /// The project id.
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id.
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception { get; }

        /// <summary>
        /// The exception may be the ArgumentException for a missing unlock reason, or any error
        /// from fetching or saving the lock.
        /// </summary>
        public UnlockBoreholeForSegmentEditingFailed(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
