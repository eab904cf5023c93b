/*
 * Marks the start of a segment-editing lock fetch for one borehole.
 * FetchSegmentEditingBoreholeLock dispatches it before it awaits the retriever.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Unlike the success and failure messages, this one carries no lock data or error, only the
    /// two ids.
    /// </summary>
    public class FetchSegmentEditingBoreholeLockStarted :
        Message,
        IBoreholeSpecific,
        ISegmentDepthEditingMessage
    {
        public const string Type = nameof(FetchSegmentEditingBoreholeLockStarted);

        public string ProjectId { get; }

        public string BoreholeId { get; }
    
        public FetchSegmentEditingBoreholeLockStarted(
            string projectId,
            string boreholeId) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }
    }
}
