/*
 * Splits one editable segment of a box in two at a relative depth point. The work runs
 * synchronously and finishes with an already completed Task. It copies the box's editable segment
 * list from state and finds the target segment by id. It turns DepthPointPercY into a split pixel,
 * then derives the new end depth and percent from that pixel. The first part keeps the original id
 * and is marked edited; the second part gets a new id and the New state. Both replace the original
 * at its position, ordered by depth sum. The list then gets AssignBoxValues and is dispatched in
 * SplitSegmentSuccess. Any exception dispatches SplitSegmentFailed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class SplitSegmentAction :
        AsyncAction<AppState>
    {
        public const string Type = nameof(SplitSegmentAction);

        private readonly string _projectId;

        private readonly string _boreholeId;

        private readonly string _boxId;

        private readonly IEditableSegment _segment;

        /// <summary>
        /// Only DepthPointPercY is read, as the fraction of the segment's pixel span at which to
        /// split.
        /// </summary>
        private readonly IDepthPoint _depthPoint;

        public SplitSegmentAction(
            string projectId,
            string boreholeId,
            string boxId,
            IEditableSegment segment,
            IDepthPoint depthPoint) :
            base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _segment = segment;
            _depthPoint = depthPoint;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                var state = getState();

                var box = state.GetBoxState(_projectId, _boreholeId, _boxId);

                // The new List keeps removals and insertions below from changing the list held in
                // state. The segment objects inside are the same ones.
                var segments = new List<EditableSegment>(state.SegmentDepthEditingState.GetBoxWithId(_boreholeId, _boxId).EditableSegments.Object);

                var segment = segments.First(x => x._id == _segment._id);

                var pixelSize = segment.GetPixelSize();

                // Example: PixelStartY 100, PixelEndY 300 and DepthPointPercY 0.25 give 200 * 0.25
                // + 100 = 150. Math.Round rounds halves to even before the int cast.
                var pixelEndY = (int) Math.Round(((segment.PixelEndY - segment.PixelStartY) * _depthPoint.DepthPointPercY) + segment.PixelStartY);

                var splitSegmentPixelStart = (pixelEndY + 1);

                // The pixel count of the first part, counting both ends: 150 - 100 + 1 = 51.
                var segmentPixelEndYWithoutPixelOffset = (pixelEndY - segment.PixelStartY + 1);

                // The GetPixelSize value is scaled by that count. For example, 51 * 0.01 +
                // StartDepth 10 gives 10.51.
                var newSegmentEndDepth = (segmentPixelEndYWithoutPixelOffset * pixelSize) + segment.StartDepth;

                // Dividing by the box height, not the segment height, gives a box-relative percent
                // offset from PercentStartY.
                var newSegmentPercEndY = (double) segmentPixelEndYWithoutPixelOffset / box.Dimensions.Height + segment.PercentStartY;

                newSegmentPercEndY = Math.Round(newSegmentPercEndY, 8);

                var segment1 = segment.Convert<EditableSegment, IEditableSegment>();
                segment1.EndDepth = Math.Round(newSegmentEndDepth, 7);
                segment1.PercentEndY = newSegmentPercEndY;
                segment1.PixelEndY = pixelEndY;
                // Takes the unrounded end depth, while EndDepth above stores the value rounded to
                // 7 places.
                segment1.SetPixelSize(segment1.StartDepth, newSegmentEndDepth);
                segment1.SetSegmentAsEdited();

                var segment2 = segment.Convert<EditableSegment, IEditableSegment>();
                // Format "N" gives 32 hex digits without hyphens. A new id keeps SaveSegments from
                // matching this segment to the original.
                segment2._id = Guid.NewGuid().ToString("N");
                segment2.EndDepth = segment.EndDepth;
                segment2.PercentEndY = segment.PercentEndY;
                segment2.PixelEndY = segment.PixelEndY;
                segment2.StartDepth = Math.Round(newSegmentEndDepth, 7);
                segment2.PercentStartY = newSegmentPercEndY;
                // One pixel past the first part's end, so the two pixel ranges do not overlap.
                segment2.PixelStartY = splitSegmentPixelStart;
                segment2.Edited = EditState.New;
                segment2.SetPixelSize(newSegmentEndDepth, segment2.EndDepth);

                var indexOfSegment = segments.IndexOf(segment);
                segments.Remove(segment);

                // Orders the pair by depth sum, the same key SaveSegments sorts by, so the pair
                // stays in depth order at the original index.
                if (segment1.StartDepth + segment1.EndDepth <= segment2.StartDepth + segment2.EndDepth)
                {
                    segments.Insert(indexOfSegment, segment1);
                    segments.Insert(indexOfSegment + 1, segment2);
                }
                else
                {
                    segments.Insert(indexOfSegment, segment2);
                    segments.Insert(indexOfSegment + 1, segment1);
                }

                segments.AssignBoxValues(box);

                dispatch(new SplitSegmentSuccess(_projectId, _boreholeId, _boxId, segments));
            }
            catch (Exception e)
            {
                dispatch(new SplitSegmentFailed(_projectId, _boreholeId, _boxId, e));
            }

            // Returns a completed task because no step above awaits anything.
            return Task.FromResult(0);
        }
    }
}
