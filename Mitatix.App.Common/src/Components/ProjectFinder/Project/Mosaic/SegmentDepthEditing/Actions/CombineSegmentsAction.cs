/*
 * Merges several selected editable segments of one box into a single segment and publishes the
 * resulting segment list as a success message. Execute copies the box's current segment list from
 * state and sorts the selection by PixelStartY. It removes the selected segments, recording where
 * the merged segment belongs, builds the merged segment from the first and last of the selection,
 * inserts it and reapplies the box values. Only messages come out of this action: a
 * CombineSegmentsSuccess carrying the new list, or a CombineSegmentsFailed carrying whatever
 * exception was raised along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class CombineSegmentsAction : AsyncAction<AppState>
    {
        public const string Type = nameof(SplitSegmentAction);
        private readonly string _projectId;
        private readonly string _boxId;
        private readonly string _boreholeId;
        private readonly IEnumerable<IEditableSegment> _segmentsToCombine;

        public CombineSegmentsAction(string projectId, string boreholeId, string boxId, IEnumerable<IEditableSegment> segments) : base(Type)
        {
            _projectId = projectId;
            _boxId = boxId;
            _boreholeId = boreholeId;
            _segmentsToCombine = segments;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var state = getState();
                var boxState = AppStateSelectors.GetBoxState(state, _projectId, _boreholeId, _boxId);
                // The list is a new List, so removing and inserting below never changes the list
                // held in state; the new list reaches the store only through the success message.
                var segments = new List<EditableSegment>(state.SegmentDepthEditingState.GetBoxWithId(_boreholeId, _boxId).EditableSegments.Object);

                // Sorting by pixel row makes the first and last entries the top and bottom of the
                // selection, which CombineIntoOne relies on to take the start from one and the end
                // from the other.
                var segmentsToCombine = _segmentsToCombine.OrderBy(x => x.PixelStartY).ToList();
                // The index must be taken before the merged segment exists, because it is the
                // position in the original list where the merged segment goes back in.
                var index = RemoveSegmentsToCombine(segments, segmentsToCombine);
                var combinedSegment = CombineIntoOne(segmentsToCombine);
                combinedSegment.SetSegmentAsEdited();
                segments.Insert(index, combinedSegment);
                segments.AssignBoxValues(boxState);
                dispatch(new CombineSegmentsSuccess(_projectId, _boreholeId, _boxId, segments));
            }
            catch (Exception e)
            {
                dispatch(new CombineSegmentsFailed(_projectId, _boreholeId, _boxId, e));
            }
        }

        /// <summary>
        /// The result keeps the first segment's start values and takes EndDepth, PercentEndY and
        /// PixelEndY from the last segment. For example, segments spanning 1.0–1.5 and 1.5–2.2 give
        /// one segment spanning 1.0–2.2, after which SetPixelSize is recomputed from those depths.
        /// </summary>
        private EditableSegment CombineIntoOne(List<IEditableSegment> segmentsToCombine)
        {
            var first = segmentsToCombine[0];
            var last = segmentsToCombine[segmentsToCombine.Count - 1];

            var combinedSegment = first.Convert<EditableSegment, IEditableSegment>();
            combinedSegment.EndDepth = last.EndDepth;
            combinedSegment.PercentEndY = last.PercentEndY;
            combinedSegment.PixelEndY = last.PixelEndY;
            combinedSegment.SetPixelSize(combinedSegment.StartDepth, combinedSegment.EndDepth);
            
            return combinedSegment;
        }

        /// <summary>
        /// The anchor is the selected segment with the smallest StartDepth + EndDepth, in effect
        /// the shallowest midpoint. Its index is read before anything is removed. For example, with
        /// [A,B,C,D] and B,C selected the index is 1, and after removal [A,D] the merged segment is
        /// inserted between them. Each selected _id must exist in the list, or First throws.
        /// </summary>
        private int RemoveSegmentsToCombine(List<EditableSegment> segments, List<IEditableSegment> segmentsToCombine)
        {
            var firstSegmentToCombine = segmentsToCombine.OrderBy(x=> x.StartDepth + x.EndDepth).First();
            var first = segments.First(x => x._id == firstSegmentToCombine._id);
            var index = segments.IndexOf(first);
            foreach (var combine in segmentsToCombine)
            {
                var item = segments.First(x => x._id == combine._id);
                segments.Remove(item);
            }

            return index;
        }
    }

    /// <summary>
    /// Failure message for a combine, identifying the project, borehole and box and holding the
    /// exception.
    /// </summary>
    public class CombineSegmentsFailed : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage,IProjectSpecific, IFailure
    {
        public const string Type = nameof(CombineSegmentsFailed);
        public string ProjectId { get; }
        public string BoreholeId  { get; }
        public string BoxId { get; }
        public Exception Exception { get; }

        public CombineSegmentsFailed(string projectId, string boreholeId, string boxId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Exception = exception;
        }
    }

    /// <summary>
    /// Success message carrying the full replacement segment list for the box, not just the merged
    /// segment.
    /// </summary>
    public class CombineSegmentsSuccess : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = nameof(CombineSegmentsSuccess);
        public string ProjectId { get; }
        public List<EditableSegment> Segments { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }

        public CombineSegmentsSuccess(string projectId, string boreholeId, string boxId ,List<EditableSegment> segments) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segments = segments;
        }
    }
}
