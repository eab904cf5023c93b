using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;
using Math = System.Math;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Action used to update continuous segments, with or without
    /// estimating gaps.
    /// </summary>
    public class UpdateContinuousSegments : AsyncAction<AppState>
    {
        public const string Type = "UpdateContinuousSegments";

        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly List<IEditableSegment> _segments;
        private readonly double _startDepth;
        private readonly double _endDepth;
        private readonly bool _includeGaps;
        public UpdateContinuousSegments(string projectId, string boreholeId,
            IEnumerable<IEditableSegment> segments, double startDepth, double endDepth, bool includeGaps) : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            // The segments are copied into a list once, so later changes to the caller's sequence
            // do not affect this run, and the sequence is only enumerated here.
            _segments = segments.ToList();
            _startDepth = startDepth;
            _endDepth = endDepth;
            _includeGaps = includeGaps;
        }

        /// <summary>
        /// Updates the segment depths such that they are continous
        /// between a start and end boundary, with or without gaps.
        /// </summary>
        /// <param name="dispatch">
        /// The dispatch.
        /// </param>
        /// <param name="getState">
        /// The get state.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellation token.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // Both paths assign depths straight onto the segment objects, and no Started
                // message is dispatched first.
                if (_includeGaps)
                {
                    await UpdateContinuousSegmentsWithGaps();
                }
                else
                {
                    await UpdateContinuousSegmentsWithoutGaps();
                }
                dispatch(new UpdateContinuousSegmentsSuccess(_projectId, _boreholeId));
            }
            catch (Exception e)
            {
                dispatch(new UpdateContinuousSegmentsFailed(_projectId, _boreholeId, e));
            }
        }

        /// <summary>
        /// Update the depths of the segments when attempting to include gaps
        /// </summary>
        private async Task UpdateContinuousSegmentsWithGaps()
        {
            // we divide based on the start y and end y pixel values instead of per-segment
            // so that gaps can be estimated
            var grandParentList = _segments.GroupByChannel();
            // Each channel group spans from its smallest start pixel to its largest end pixel,
            // inclusive, so gaps between segments inside a group take up depth too. For example,
            // pixels 0–99 and 150–199 in one group give a span of 200, not 150.
            var totalY = grandParentList.Sum(x => x.Max(end => end.PixelEndY) - x.Min(start => start.PixelStartY) + 1);
            // This is depth per pixel row across every group. For example, 100 m to 120 m over 400
            // rows gives 0.05 m per row. If the segment list is empty this divides by zero and
            // produces infinity or NaN, not an exception.
            var yUnit = (_endDepth - _startDepth) / totalY;
            var depth = _startDepth;
            foreach (var segments in grandParentList)
            {
                // Each group gets a share of the depth range in proportion to its pixel span, so
                // together the groups exactly fill the range from start depth to end depth.
                var depthRange = (segments.Max(e => e.PixelEndY) - segments.Min(s => s.PixelStartY) + 1) * yUnit;
                var newStart = depth;
                var newEnd = depth + depthRange;
                // Spreading the depths inside a group is left to AssignStartAndEndDepths. Groups
                // are laid end to end in the order GroupByChannel returns them.
                segments.AssignStartAndEndDepths(newStart, newEnd);
                depth = newEnd;
            }
        }

        /// <summary>
        /// Update the depths of the segments when attempting to exclude gaps
        /// </summary>
        private async Task UpdateContinuousSegmentsWithoutGaps()
        {
            // Only each segment's own pixel rows count here, with both ends included. Abs allows
            // an end above the start, and the space between segments gets no depth.
            var totalY = _segments.Sum(x => Math.Abs(x.PixelEndY - x.PixelStartY) + 1);
            var yUnit = (_endDepth - _startDepth) / totalY;
            var depth = _startDepth;
            foreach (var segment in _segments)
            {
                // Values are rounded to 5 decimals only when they are stored. The running depth
                // stays unrounded, so rounding errors do not build up along the list.
                segment.ActualStartDepth = Math.Round(depth, 5);
                // For example, a segment covering rows 10 to 59 spans 50 rows, so at 0.05 m per
                // row it covers 2.5 m.
                var depthRange = (Math.Abs(segment.PixelEndY - segment.PixelStartY) + 1) * yUnit;
                var newEnd = depth + depthRange;
                segment.ActualEndDepth = Math.Round(newEnd, 5);
                // The pixel size is set from the unrounded start and end, not from the rounded
                // stored depths.
                segment.SetPixelSize(depth, newEnd);
                segment.SetSegmentAsEdited();
                // The next segment starts exactly where this one ends, in list order, so the order
                // of the caller's segments decides their order in depth.
                depth = newEnd;
            }
        }
    }
}
