/*
 * Defines the three messages that CompleteBoreholeSegmentEditing dispatches around its lock
 * update: one when the work begins, one carrying the saved lock and one carrying the caught
 * exception. Each holds the project and borehole ids plus its payload in read-only properties set
 * once in the constructor. Each passes its own Type constant to the Message base.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using IXTADOR.Shared.Services.Locks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class CompleteBoreholeSegmentEditingStarted : Message, IBoreholeSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "CompleteBoreholeSegmentEditingStarted";

        public CompleteBoreholeSegmentEditingStarted(string projectId, string boreholeId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
    }

    /// <summary>
    /// This message is typed by the lock-retrieval success interface rather than by the
    /// borehole-specific and depth-editing interfaces that the Started message uses.
    /// </summary>
    public class CompleteBoreholeSegmentEditingSuccess : Message, ISegmentEditingBoreholeLockRetrievalSuccess
    {
        public const string Type = "CompleteBoreholeSegmentEditingSuccess";

        public CompleteBoreholeSegmentEditingSuccess(string projectId, string boreholeId, IBoreholeLockData segmentEditingLock)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            SegmentEditingLock = segmentEditingLock;
        }
        
        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// This is the lock as returned from SetLockData after isBoreholeLocked was set to true.
        /// </summary>
        public IBoreholeLockData SegmentEditingLock { get; }
    }

    /// <summary>
    /// This mirrors the success message: it implements the lock-retrieval failure interface rather
    /// than IFailure or the borehole-specific interface.
    /// </summary>
    public class CompleteBoreholeSegmentEditingFailed : Message, ISegmentEditingBoreholeLockRetrievalFailed
    {
        public const string Type = "CompleteBoreholeSegmentEditingFailed";

        public CompleteBoreholeSegmentEditingFailed(string projectId, string boreholeId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
