/*
 * Message carrying the result of DeleteSegmentAction: the project, borehole and box ids plus the
 * whole segment list left after the removal, with box values already assigned.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class DeleteSegmentSuccess : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "DeleteSegmentSuccess";

        public DeleteSegmentSuccess(string projectId, string boreholeId, string boxId, List<EditableSegment> segments)
            : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
            Segments = segments;
        }

        public string ProjectId { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// This holds the full remaining list, not the removed segment's id, and it is the same
        /// list instance that the action built.
        /// </summary>
        public List<EditableSegment> Segments { get; }
    }
}
