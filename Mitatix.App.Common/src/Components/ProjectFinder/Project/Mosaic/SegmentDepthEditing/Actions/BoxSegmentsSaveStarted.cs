/*
 * Defines an immutable message announcing that a box segment save has begun, carrying only the
 * project, borehole and box identifiers, with no segment data or exception. Like the failure
 * message, it passes its Type constant to the Message base.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Sent once the segments have been split by edit state, just before the first write call.
    /// </summary>
    public class BoxSegmentsSaveStarted :
        Message,
        IBoreholeSpecific,
        IBoxSpecific,
        ISegmentDepthEditingMessage
    {
        public const string Type = nameof(BoxSegmentsSaveStarted);

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public BoxSegmentsSaveStarted(
            string projectId,
            string boreholeId,
            string boxId) :
            base(Type)
        {
            // Box is assigned before borehole here, unlike the parameter order, but each property
            // takes its matching parameter, so the order has no effect.
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
        }
    }
}
