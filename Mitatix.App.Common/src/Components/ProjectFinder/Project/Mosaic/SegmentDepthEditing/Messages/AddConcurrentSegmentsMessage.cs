/*
 * Defines the message that toggles a segment's concurrent segments in or out of a borehole's
 * selection. Create turns that message plus the current borehole state into a new
 * SelectSegmentResult. It works on a new copy of the selected list, so the input state's list is
 * left as it was. The result's depth point is always null.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    //Adds the segment's concurrent segments to the selection, or removes them if the segment is already selected
    public class AddConcurrentSegmentsMessage : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public new const string Type = "AddConcurrentSegmentsMessage";

        public string BoreholeId { get; }
        public string BoxId { get; }
        public IEditableSegment Segment { get; }
        public string ProjectId {
            get;
        }

        public AddConcurrentSegmentsMessage(string projectId, string boreholeId, string boxId, IEditableSegment segment) : base(Type) {
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segment = segment;
            ProjectId = projectId;
        }

        /// <summary>
        /// Whether the clicked segment itself is selected, matched by _id, decides the branch.
        /// Example: the selection is {A}, B is clicked and not selected, and GetConcurrentSegments
        /// gives {A, C}. Only C is new, so the result is {A, C}.
        /// </summary>
        internal static SelectSegmentResult Create(AddConcurrentSegmentsMessage addSegment, BoreholeSegmentState inputState) {
            var diff = new SelectSegmentResult {
                SelectedSegments = new List<SelectedSegment>(inputState.SelectedSegments.Object),
                SelectedSegmentDeptPoint = null
            };
            var remove = diff.SelectedSegments.FirstOrDefault(x => x.Segment._id == addSegment.Segment._id);
            if (remove == null) {
                var notIn = inputState.GetConcurrentSegments(addSegment.BoxId, addSegment.Segment).Where(x => !diff.SelectedSegments.Any(y => y.Segment._id == x._id));
                var adding = notIn.Select(x => new SelectedSegment(addSegment.ProjectId, addSegment.BoreholeId, addSegment.BoxId, x));
                diff.SelectedSegments.AddRange(adding);
            } else {
                var removing = inputState.GetConcurrentSegments(addSegment.BoxId, addSegment.Segment);
                foreach (var item in removing) {
                    // A concurrent segment that is not in the selection gives null here.
                    // List.Remove(null) then finds nothing, so that segment is simply skipped.
                    var segment = diff.SelectedSegments.FirstOrDefault(x => x.Segment._id == item._id);
                    diff.SelectedSegments.Remove(segment);
                }
            }
            return diff;
        }

    }
}
