/*
 * Message dispatched once the unlock action has written lock data with isBoreholeLocked set to
 * false and the given reason. It carries the lock data returned by the lock service. It implements
 * ISegmentEditingBoreholeLockRetrievalSuccess, so handlers of that interface receive it alongside
 * other lock retrieval results.
 */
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
    /// Action fired off when a borehole successfully has
    /// been unlocked for segment continuity editing.
    /// </summary>
    public class UnlockBoreholeForSegmentEditingSuccess : Message, ISegmentEditingBoreholeLockRetrievalSuccess, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "UnlockBoreholeForSegmentEditingSuccess";

        /// <summary>
        /// The project id.
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id.
        /// </summary>
        public string BoreholeId { get; }

        /// <summary>
        /// Holds the result of SetLockData as returned, so it reflects the lock state after the
        /// unlock was saved rather than the state that was requested.
        /// </summary>
        public IBoreholeLockData SegmentEditingLock { get; }

        /// <summary>
        /// The unlock action only builds this after SetLockData completes without throwing; any
        /// exception goes to the Failed message instead.
        /// </summary>
        public UnlockBoreholeForSegmentEditingSuccess(string projectId, string boreholeId, IBoreholeLockData segmentEditingLock) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SegmentEditingLock = segmentEditingLock;
        }
    }
}
