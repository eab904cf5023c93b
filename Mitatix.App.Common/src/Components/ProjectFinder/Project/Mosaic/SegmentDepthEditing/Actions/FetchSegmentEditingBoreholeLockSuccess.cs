/*
 * Carries the lock data that FetchSegmentEditingBoreholeLock obtained for a borehole, together
 * with the project and borehole ids. The interface declared above ties it to the shared
 * IBoreholeLockRetrievalSuccess contract.
 */
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public partial interface ISegmentEditingBoreholeLockRetrievalSuccess :
        IBoreholeLockRetrievalSuccess
    {
    }

    public class FetchSegmentEditingBoreholeLockSuccess :
        Message,
        ISegmentEditingBoreholeLockRetrievalSuccess,
        ISegmentDepthEditingMessage
    {
        public const string Type = nameof(FetchSegmentEditingBoreholeLockSuccess);

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// Holds the value returned by GetLockData, after the force flag and cancellation token
        /// were applied.
        /// </summary>
        public IBoreholeLockData SegmentEditingLock { get; }

        public FetchSegmentEditingBoreholeLockSuccess(
            string projectId,
            string boreholeId,
            IBoreholeLockData segmentEditingLock) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SegmentEditingLock = segmentEditingLock;
        }
    }
}
