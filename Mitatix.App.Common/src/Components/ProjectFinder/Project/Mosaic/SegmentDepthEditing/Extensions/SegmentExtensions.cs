/*
 * Helpers for segment editing. GroupByChannel splits segments into channels, meaning groups that
 * overlap horizontally within the same box. AssignStartAndEndDepths spreads a depth range across a
 * channel in proportion to pixel rows. IsContinuousSegments checks that segments follow one
 * another by Order, including across consecutively numbered boxes. CanCombine checks that sorted
 * segments are stacked vertically within 2 pixels and share a lane.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Extensions
{
    public static class SegmentExtensions
    {
        /// <summary>
        /// The first channel starts from the first segment. Each pass scans the segments after the
        /// current channel's origin: overlapping ones join it, and the first segment that fits no
        /// existing channel becomes the next channel's origin. Adding a channel grows
        /// channels.Count, so the loop keeps running until a pass finds no new origin. An empty
        /// list throws at First.
        /// </summary>
        internal static List<List<IEditableSegment>> GroupByChannel(this List<IEditableSegment> segments)
        {
            var channels = new Dictionary<Channel, List<IEditableSegment>>();
            var channel = new Channel(segments.First());
            channels.Add(channel, new List<IEditableSegment> { channel.Origin });
            for (var j = 0; j < channels.Count; j++)
            {
                var startIndex = segments.IndexOf(channel.Origin) + 1;
                Channel notInChannel = null;
                for (var i = startIndex; i < segments.Count; i++)
                    if (InChannel(channel, segments[i]))
                        channels[channel].Add(segments[i]);
                    else if (notInChannel == null)
                    {
                        var existsInOtherChannel = false;
                        foreach (var otherChannel in channels.Keys)
                            if (InChannel(otherChannel, segments[i]))
                            {
                                existsInOtherChannel = true;
                                // A segment that overlaps an earlier channel is added there only
                                // if no list holds it yet.
                                if (!channels.Values.Any(list => list.Contains(segments[i])))
                                    channels[otherChannel].Add(segments[i]);
                                break;
                            }
                        if (!existsInOtherChannel)
                            notInChannel = new Channel(segments[i]);
                    }
                if (notInChannel == null) continue;
                channel = notInChannel;
                channels.Add(channel, new List<IEditableSegment> { channel.Origin });
            }
            return channels.Values.ToList();
        }

        /// <summary>
        /// The four tests amount to any overlap, edges included. For example, a channel at 10–30
        /// and a segment at 25–50 pass the third test, and the channel widens to 10–50. This
        /// widening is a side effect, so later checks see the larger range.
        /// </summary>
        private static bool InChannel(Channel channel, IEditableSegment segment)
        {
            if (channel.BoxId != segment.BoxId)
                return false;

            var inChannel =
                (segment.PercentStartX <= channel.PercentStartX && channel.PercentEndX <= segment.PercentEndX) ||
                (channel.PercentStartX <= segment.PercentStartX && segment.PercentEndX <= channel.PercentEndX) ||
                (channel.PercentStartX <= segment.PercentStartX && segment.PercentStartX <= channel.PercentEndX) ||
                (channel.PercentStartX <= segment.PercentEndX && segment.PercentEndX <= channel.PercentEndX);

            if (inChannel)
                channel.Update(segment);

            return inChannel;
        }

        private class Channel
        {
            internal Channel(IEditableSegment segment)
            {
                PercentStartX = segment.PercentStartX;
                PercentEndX = segment.PercentEndX;
                BoxId = segment.BoxId;
                Origin = segment;
            }

            internal void Update(IEditableSegment segment)
            {
                if (segment.PercentEndX > PercentEndX) PercentEndX = segment.PercentEndX;
                if (segment.PercentStartX < PercentStartX) PercentStartX = segment.PercentStartX;
            }

            internal double PercentStartX { get; set; }
            internal double PercentEndX { get; set; }
            internal string BoxId { get; set; }
            internal IEditableSegment Origin { get; }
        }

        /// <summary>
        /// Depths are mapped linearly onto pixel rows, and a box rotated by 90 swaps start and end.
        /// For example, depths 0 to 1 over rows 0–99 give 0.01 per row, so rows 20–39 get 0.2–0.4.
        /// Rounding to 5 decimals affects only the stored depths; SetPixelSize receives the
        /// unrounded values.
        /// </summary>
        internal static void AssignStartAndEndDepths(this List<IEditableSegment> channel, double startDepth, double endDepth)
        {
            var minPixel = channel.Min(s => s.PixelStartY);
            var maxPixel = channel.Max(s => s.PixelEndY);

            if (channel[0].BoxRotation == 90)
            {
                var tmpDepth = startDepth;
                startDepth = endDepth;
                endDepth = tmpDepth;
            }

            // The +1 counts pixel rows inclusively, matching the h computed per segment.
            var depthPixel = (endDepth - startDepth) / (maxPixel - minPixel + 1);

            foreach (var segment in channel)
            {
                var s = segment.PixelStartY - minPixel;
                var h = segment.PixelEndY - segment.PixelStartY + 1;
                var start = startDepth + s * depthPixel;
                var end = start + h * depthPixel;
                segment.StartDepth = System.Math.Round(start, 5);
                segment.EndDepth = System.Math.Round(end, 5);
                segment.SetPixelSize(start, end);
                segment.SetSegmentAsEdited();
            }
        }

        internal static bool IsContinuousSegments(this List<IEditableSegment> segments, BoreholeSegmentState borehole)
        {
            // Fewer than two segments never count as continuous.
            if (segments.Count() < 2) return false;

            for (var i = 0; i < segments.Count - 1; i++)
                if (!IsSegmentNext(borehole, segments[i], segments[i + 1]))
                    return false;

            return true;
        }

        /// <summary>
        /// Within one box, Orders must differ by exactly 1 in either direction. Across boxes the
        /// order is directional: the first segment must be the last of its box (Order equal to the
        /// count, so Order is 1-based), and the second must have Order 1 in the next box.
        /// </summary>
        private static bool IsSegmentNext(BoreholeSegmentState borehole, IEditableSegment editableSegment1, IEditableSegment editableSegment2)
        {
            if (editableSegment1.BoxId == editableSegment2.BoxId)
                return System.Math.Abs(editableSegment1.Order - editableSegment2.Order) == 1;

            if (borehole.Boxes.ContainsKey(editableSegment1.BoxId) && borehole.Boxes.ContainsKey(editableSegment2.BoxId))
            {
                var box1 = borehole.Boxes[editableSegment1.BoxId];
                var box2 = borehole.Boxes[editableSegment2.BoxId];

                if (IsBoxNext(box1, box2))
                    return editableSegment1.Order == box1.EditableSegments.Object.Count() &&
                           editableSegment2.Order == 1;
            }
            return false;
        }

        /// <summary>
        /// Box names must both parse as integers, with the second exactly one greater; for example
        /// "3" then "4" qualifies, and a non-numeric name never does.
        /// </summary>
        private static bool IsBoxNext(BoxSegmentState box1, BoxSegmentState box2)
        {
            int i1, i2;

            return int.TryParse(box1.Name, out i1) && int.TryParse(box2.Name, out i2) && i2 - i1 == 1;
        }

        /// <summary>
        /// After sorting by PixelStartY, each neighbouring pair must pass both checks; fewer than
        /// two segments give false.
        /// </summary>
        public static bool CanCombine(this IEnumerable<ISegment> segments)
        {
            var ordered = segments.OrderBy(x => x.PixelStartY).ToList();
            if (ordered.Count < 2) return false;

            for (var i = 0; i < ordered.Count - 1; i++)
            {
                var segment1 = ordered[i];
                var segment2 = ordered[i + 1];

                if(!AreAdjacent(segment1, segment2) || !AreInSameLane(segment1, segment2))
                    return false; 
            }

            return true;
        }

        /// <summary>
        /// The absolute difference is used, so a gap or an overlap of up to 2 pixels both count.
        /// For example, an end at 100 and a start at 102 qualify, but 103 does not.
        /// </summary>
        public static bool AreAdjacent(ISegment segment1, ISegment segment2)
                    => System.Math.Abs(segment1.PixelEndY - segment2.PixelStartY) <= 2;

        /// <summary>
        /// Both left edges and both right edges must each lie within 2 pixels of each other.
        /// </summary>
        public static bool AreInSameLane(ISegment segment1, ISegment segment2)
            => System.Math.Abs(segment1.PixelStartX - segment2.PixelStartX) <= 2
            && System.Math.Abs(segment1.PixelEndX - segment2.PixelEndX) <= 2;
    }
}
