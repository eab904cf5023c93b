/*
 * Builds a selection of the segments that are concurrent with a given segment in a box. Create
 * asks the borehole segment state for them and wraps each one in a SelectedSegment stamped with
 * the message's project, borehole and box ids.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    public class SelectConcurrentSegmentsMessage : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "SelectConcurrentSegmentsMessage";

        public string BoreholeId { get; }
        public string BoxId { get; }
        public IEditableSegment Segment { get; }
        public string ProjectId { get; }

        public SelectConcurrentSegmentsMessage(string projectId, string boreholeId, string boxId, IEditableSegment segment)
            : base(Type)
        {
            this.BoreholeId = boreholeId;
            this.BoxId = boxId;
            this.Segment = segment;
            this.ProjectId = projectId;
        }

        /// <summary>
        /// Never sets a depth point; the result holds only the wrapped segments. An empty sequence
        /// from GetConcurrentSegments gives an empty list, not null.
        /// </summary>
        internal static SelectSegmentResult Create(SelectConcurrentSegmentsMessage selectSegment, BoreholeSegmentState inputState)
        {
            var result = new SelectSegmentResult
            {
                SelectedSegments = new List<SelectedSegment>(),
                SelectedSegmentDeptPoint = null
            };
            // The Select is lazy and runs only once, inside AddRange, which copies the wrapped
            // segments into the result list.
            var concurrentSegments = inputState.GetConcurrentSegments(selectSegment.BoxId, selectSegment.Segment)
                .Select(x => new SelectedSegment(selectSegment.ProjectId, selectSegment.BoreholeId, selectSegment.BoxId, x));

            result.SelectedSegments.AddRange(concurrentSegments);

            return result;
        }


    }
}
