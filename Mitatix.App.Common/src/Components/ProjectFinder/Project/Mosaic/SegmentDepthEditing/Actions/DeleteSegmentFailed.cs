/*
 * Message dispatched by DeleteSegmentAction when reading, removing from or reassigning the box's
 * segment list throws, carrying the project, borehole and box ids together with the caught
 * exception.
 */
using Mitatix.App.Common.Components.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Unlike DeleteSegmentSuccess it is not marked IBoreholeSpecific, though it still holds
    /// BoreholeId; it is the only deletion message marked IFailure.
    /// </summary>
    public class DeleteSegmentFailed : Message, IBoxSpecific, ISegmentDepthEditingMessage, IFailure
    {
        public const string Type = "DeleteSegmentFailed";

        public DeleteSegmentFailed(string projectId, string boreholeId, string boxId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }
        public Exception Exception { get; }
    }
}
