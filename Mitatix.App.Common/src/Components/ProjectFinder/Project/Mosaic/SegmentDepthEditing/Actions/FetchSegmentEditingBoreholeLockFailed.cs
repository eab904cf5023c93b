/*
 * Reports a failed lock fetch for a borehole, keeping the project id, the borehole id and the
 * exception thrown. The interface declared above attaches it to the shared
 * IBoreholeLockRetrievalFailed contract.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public partial interface ISegmentEditingBoreholeLockRetrievalFailed :
        IBoreholeLockRetrievalFailed
    {
    }
    
    public class FetchSegmentEditingBoreholeLockFailed :
        Message,
        ISegmentEditingBoreholeLockRetrievalFailed,
        ISegmentDepthEditingMessage
    {
        public const string Type = nameof(FetchSegmentEditingBoreholeLockFailed);

        public string ProjectId { get; }

        public string BoreholeId { get; }

        /// <summary>
        /// Holds whatever the retriever calls threw, including an OperationCanceledException if the
        /// fetch was cancelled.
        /// </summary>
        public Exception Exception  { get; }

        public FetchSegmentEditingBoreholeLockFailed(
            string projectId,
            string boreholeId,
            Exception exception) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
