using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;

namespace Mitatix.App.Common.Components.ProjectFinder.Helpers;

public static partial class CapturedLengthHelpers
{
    /// <summary>
    /// Returns segments sorted by start depth, with overlapping or touching ranges joined. For
    /// example 0-2, 1.5-3 and 4-5 give 0-3 and 4-5. Null or empty input gives an empty list.
    /// </summary>
    public static List<SegmentState> MergeSegments(List<SegmentState> segments)
    {
        if (segments == null || !segments.Any())
            return new List<SegmentState>();

        // Sort segments by start depth
        var sortedSegments = segments.OrderBy(s => s.StartDepth).ToList();
        var mergedSegments = new List<SegmentState>();
        var currentSegment = sortedSegments[0];

        foreach (var segment in sortedSegments.Skip(1))
        {
            // Uses <= so a segment starting exactly where the current one ends is joined to it,
            // not kept separate.
            if (segment.StartDepth <= currentSegment.EndDepth)
            {
                // Merge overlapping segments
                currentSegment.EndDepth = Math.Max(currentSegment.EndDepth, segment.EndDepth);
            }
            else
            {
                // Add the current segment and start a new one
                mergedSegments.Add(currentSegment);
                // The merge writes EndDepth onto the first SegmentState of each group, so the
                // caller's segment objects are changed, not copied.
                currentSegment = segment;
            }
        }

        // Add the last segment
        mergedSegments.Add(currentSegment);
        return mergedSegments;
    }

    /// <summary>
    /// Keeps one segment per start and end depth pair. The comparer hash uses only those two
    /// values, so other fields do not make segments distinct.
    /// </summary>
    public static List<SegmentState> RemoveDuplicateSegments(List<SegmentState> segments)
    {
        // Use a HashSet to track unique segments
        var uniqueSegments = new HashSet<SegmentState>(new SegmentComparer());
        foreach (var segment in segments)
        {
            uniqueSegments.Add(segment);
        }

        return uniqueSegments.ToList();
    }

    /// <summary>
    /// Works out captured length. With no boxes it falls back in order to the given length,
    /// OverallDepth, EndDepth minus StartDepth, the overall depth range, then null. With boxes it
    /// sums merged segment lengths per box.
    /// </summary>
    public static double? UpdateCapturedLength(double? capturedLength, BoreholeState state)
    {
        // When state is null the count is zero, and reading state.OverallDepth below then throws
        // unless capturedLength has a value.
        if ((state?.Boxes?.Count ?? 0) == 0)
        {
            // No boxes: return captured length, overall depth, borehole depth range or overall depth range
            return (capturedLength.HasValue ?
                // 1. if captured length is present then return it
                capturedLength :
                // 2. If not and overall depth present, manually entered means it takes over
                (state.OverallDepth.HasValue ?
                    state.OverallDepth :
                    // 3. otherwise use the borehole depths
                    (state.StartDepth.HasValue && state.EndDepth.HasValue ?
                        state.EndDepth.Value - state.StartDepth.Value :
                        // 4. otherwise use the overall borehole depths if both are set
                        (state.OverallEndDepth.HasValue && state.OverallStartDepth.HasValue ?
                            state.OverallEndDepth.Value - state.OverallStartDepth.Value :
                            null
                        )
                    )
                )
            );
        }

        // otherwise - App Calculated Captured Length
        var segmentsKeyedByBoxId = new Dictionary<string, List<SegmentState>>();

        // Collect unique segments from all boxes
        foreach (var box in state.Boxes.Values)
        {
            if (box.SegmentsState != null && box.SegmentsState.Any())
            {
                var uniqueSegments = RemoveDuplicateSegments(box.SegmentsState);
                uniqueSegments = MergeSegments(uniqueSegments);
                // Add throws if two boxes share the same _id.
                segmentsKeyedByBoxId.Add(box._id, uniqueSegments);
            }
        }

        // Sum the merged segments
        var totalDepthFromSegmentsSource = segmentsKeyedByBoxId.Sum(x =>
            x.Value?.Sum(s => s.EndDepth - s.StartDepth) ?? 0);

        // A non-zero segment total always wins over the captured length passed in, even if that
        // one was set.
        if (totalDepthFromSegmentsSource != 0)
        {
            return totalDepthFromSegmentsSource;
        }

        // If sum is 0, keep captured length as it is
        if (capturedLength.HasValue)
        {
            return capturedLength.Value;
        }

        // With boxes but no segment length and no captured length, this returns 0, not null as the
        // no-box path does.
        return 0;
    }

    private partial class SegmentComparer : IEqualityComparer<SegmentState>
    {
        public int GetHashCode(SegmentState obj)
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + obj.StartDepth.GetHashCode();
                hash = hash * 23 + obj.EndDepth.GetHashCode();
                return hash;
            }
        }
    }
}
