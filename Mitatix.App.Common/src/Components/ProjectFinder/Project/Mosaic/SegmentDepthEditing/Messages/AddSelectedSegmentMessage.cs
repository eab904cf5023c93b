/*
 * Defines the message for clicking a single segment, and Create, which toggles that segment in a
 * new copy of the borehole's selected list. The returned result always has a null depth point, and
 * the input state's list is not modified.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    public class AddSelectedSegmentMessage : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public new const string Type = "AddSelectedSegmentMessage";

        public string BoreholeId { get; }
        public string BoxId { get; }
        public IEditableSegment Segment { get; }
        public string ProjectId {
            get;
        }

        public AddSelectedSegmentMessage(string projectId, string boreholeId, string boxId, IEditableSegment segment) : base(Type) {
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segment = segment;
            ProjectId = projectId;
        }

        /// <summary>
        /// Segments are matched by _id rather than by reference, so a different instance of an
        /// already selected segment still deselects it. Example: with selection {A, B}, a message
        /// for B gives {A}, and a message for C gives {A, B, C}, with C appended at the end.
        /// </summary>
        internal static SelectSegmentResult Create(AddSelectedSegmentMessage addSegment, BoreholeSegmentState inputState) {
            SelectSegmentResult diff = new SelectSegmentResult {
                SelectedSegments = new List<SelectedSegment>(inputState.SelectedSegments.Object),
                SelectedSegmentDeptPoint = null
            };
            //Either add or remove the segment from the selection
            var exisiting = diff.SelectedSegments.FirstOrDefault(x => x.Segment._id == addSegment.Segment._id);
            if (exisiting == null) {
                diff.SelectedSegments.Add(new SelectedSegment(addSegment.ProjectId, addSegment.BoreholeId, addSegment.BoxId, addSegment.Segment));
            } else {
                diff.SelectedSegments.Remove(exisiting);
            }
            return diff;
        }

    }
}
