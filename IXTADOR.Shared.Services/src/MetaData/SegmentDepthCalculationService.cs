/*
 * Converts between positions on a box image and depths along a borehole using ISegment spans.
 * GetDepth and GetClosestDepth hand position-to-depth work to the DefaultDepthCalculator created
 * in the constructor, and return ServiceConstants.InvalidDepth if it throws. Depth-to-position is
 * computed here. GetPoint interpolates Y inside the first segment containing the depth, and
 * GetClosestPoint falls back to the segment with the largest EndDepth below the depth.
 * GetClosestPointInSegment interpolates in a given segment with Y capped on one side. Every point
 * is centred in X, with a width 1.4 times the segment's X span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// The GetClosestPoint fallbacks set only Depth, leaving PercX, PercY and PercWidth at 0.
    /// </summary>
    public struct SegmentPointInfo
    {
        public double Depth { get; set; }
        public double PercX { get; set; }
        public double PercY { get; set; }
        public double PercWidth { get; set; }
    }

    public class SegmentDepthCalculationService : IDepthCalculationService
    {
        private readonly IDepthCalculator _depthCalculator;

        public SegmentDepthCalculationService()
        {
            _depthCalculator = new DefaultDepthCalculator();
        }

        /// <summary>
        /// Any exception from the calculator is swallowed and reported as
        /// ServiceConstants.InvalidDepth, so callers must compare against that value rather than
        /// catch.
        /// </summary>
        public double GetDepth(double xPercentage, double yPercentage, IEnumerable<ISegment> segments)
        {
            try
            {
                return _depthCalculator.CalculateDepth(segments, xPercentage, yPercentage);
            }
            catch (Exception)
            {
                return ServiceConstants.InvalidDepth;
            }
        }

        /// <summary>
        /// Failures are reported the same way as in GetDepth, by returning InvalidDepth.
        /// </summary>
        public double GetClosestDepth(double xPercentage, double yPercentage, IEnumerable<ISegment> segments)
        {
            try
            {
                return _depthCalculator.CalculateClosestDepth(segments, xPercentage, yPercentage);
            }
            catch (Exception)
            {
                return ServiceConstants.InvalidDepth;
            }
        }

        /// <summary>
        /// Returns null when no segment contains the depth or when any step throws; for example, a
        /// null segments argument makes FirstOrDefault throw, and the catch turns that into null.
        /// </summary>
        public SegmentPointInfo? GetPoint(double depth, IEnumerable<ISegment> segments)
        {
            try
            {
                var desiredSegment = GetSegmentAtDepth(segments, depth);
                if (desiredSegment == null)
                    return null;
                // For example, PercentStartX 0.2 and PercentEndX 0.4 give xWidth 0.2, PercX 0.3
                // and PercWidth 0.28.
                var xWidth = desiredSegment.PercentEndX - desiredSegment.PercentStartX;
                var xPercentage = desiredSegment.PercentStartX + xWidth / 2;
                // For an ascending segment with depths 10 to 12 and Y from 0.1 to 0.5, depth 11
                // gives fraction 0.5 and Y 0.1 + 0.5 * 0.4 = 0.3.
                if (desiredSegment.StartDepth < desiredSegment.EndDepth)
                {
                    var depthDistance = desiredSegment.EndDepth - desiredSegment.StartDepth;
                    var depthPercentage = (depth - desiredSegment.StartDepth)/depthDistance;
                    var ydistance = desiredSegment.PercentEndY - desiredSegment.PercentStartY;
                    var depthDistanceinY = depthPercentage*ydistance;

                    var yPercentage = desiredSegment.PercentStartY + depthDistanceinY;
                    return new SegmentPointInfo
                    {
                        Depth = depth,
                        PercX = xPercentage, // This is the center for whatever reason
                        PercY = yPercentage,
                        PercWidth = xWidth * 1.4
                    };
                }
                else
                {
                    // The fraction is measured from EndDepth and the Y offset back from
                    // PercentEndY, so StartDepth still maps to PercentStartY. With depths 12 to 10
                    // and Y 0.1 to 0.5, depth 11 gives 0.5 - 0.5 * 0.4 = 0.3. When StartDepth
                    // equals EndDepth, this computes 0 / 0 in floating point, which yields NaN
                    // rather than throwing, so PercY is NaN.
                    var depthDistance = desiredSegment.StartDepth - desiredSegment.EndDepth;
                    var depthPercentage = (depth - desiredSegment.EndDepth)/depthDistance;
                    var ydistance = desiredSegment.PercentEndY - desiredSegment.PercentStartY;
                    var depthDistanceinY = depthPercentage * ydistance;
                    var yPercentage = desiredSegment.PercentEndY - depthDistanceinY;
                    return new SegmentPointInfo
                    {
                        Depth = depth,
                        PercX = xPercentage, // This is the center for whatever reason
                        PercY = yPercentage,
                        PercWidth = xWidth * 1.4
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private ISegment GetSegmentAtDepth(IEnumerable<ISegment> segments, double depth)
        {
            // Bounds are inclusive and accept either depth order, and the first match in
            // enumeration order wins. For example, depth 12 with segments 10–12 and 12–14 goes to
            // whichever segment is listed first.
            return segments.FirstOrDefault(x => (x.StartDepth >= depth && x.EndDepth <= depth) || (x.StartDepth <= depth && x.EndDepth >= depth));
        }

        public SegmentPointInfo GetClosestPoint(double depth, IEnumerable<ISegment> segments)
        {
            try
            {
                // GetPoint catches its own exceptions, so a failure there yields null and the
                // search below runs. A null segments argument then throws in foreach and lands in
                // the catch.
                var foundPoint = GetPoint(depth, segments);
                if (foundPoint.HasValue)
                {
                    return foundPoint.Value;
                }
                ISegment closestSegment = null;
                // Because segments aren't always sorted, and there are cases where they are not,
                // we have to do this instead of taking the first or last segment
                foreach (var segment in segments)
                {
                    // Only EndDepth is compared. For example, with segments ending at 5, 8 and 15
                    // and depth 10, the segment ending at 8 is chosen.
                    if (segment.EndDepth < depth && (closestSegment == null || segment.EndDepth > closestSegment.EndDepth))
                    {
                        closestSegment = segment;
                    }
                }
                // Reached when no segment ends below the depth, for example a depth shallower than
                // every segment.
                if (closestSegment == null)
                    return new SegmentPointInfo() {Depth = depth};
                var xWidth = closestSegment.PercentEndX - closestSegment.PercentStartX;
                var xPercentage = closestSegment.PercentStartX + xWidth / 2;
                // We're going to just choose somewhere at either the start or end of the segment, whichever one is closer
                if (closestSegment.StartDepth < closestSegment.EndDepth)
                {
                    return new SegmentPointInfo
                    {
                        Depth = depth,
                        PercX = xPercentage, // This is the center for whatever reason
                        PercY = closestSegment.PercentEndY,
                        PercWidth = xWidth * 1.4
                    };
                }
                // For a descending segment, StartDepth is its larger depth. It must also lie below
                // the requested depth, or GetPoint would have matched the segment, so its
                // PercentStartY is the nearer end.
                return new SegmentPointInfo
                {
                    Depth = depth,
                    PercX = xPercentage, // This is the center for whatever reason
                    PercY = closestSegment.PercentStartY,
                    PercWidth = xWidth * 1.4
                };
            }
            catch (Exception)
            {
                // Any exception yields a Depth-only point, like the no-segment case.
                return new SegmentPointInfo()
                {
                    Depth = depth
                };
            }                
        }

        /// <summary>
        /// Unlike GetPoint, this has no containment check and no try/catch, so a null segment
        /// throws NullReferenceException. Here Math.Min caps Y at PercentEndY: with depths 10 to 12
        /// and Y 0.1 to 0.5, depth 13 computes 0.7 and returns 0.5. A depth of 9 is not capped and
        /// returns -0.1.
        /// </summary>
        public SegmentPointInfo GetClosestPointInSegment(double depth, ISegment segment)
        {
            var xWidth = segment.PercentEndX - segment.PercentStartX;
            var xPercentage = segment.PercentStartX + xWidth / 2;

            if (segment.StartDepth < segment.EndDepth)
            {
                var depthDistance = segment.EndDepth - segment.StartDepth;
                var depthPercentage = (depth - segment.StartDepth) / depthDistance;
                var ydistance = segment.PercentEndY - segment.PercentStartY;
                var depthDistanceinY = depthPercentage * ydistance;

                var yPercentage = Math.Min(segment.PercentStartY + depthDistanceinY, segment.PercentEndY);
                return new SegmentPointInfo
                {
                    Depth = depth,
                    PercX = xPercentage, // This is the center for whatever reason
                    PercY = yPercentage,
                    PercWidth = xWidth * 1.4
                };
            }
            else
            {
                var depthDistance = segment.StartDepth - segment.EndDepth;
                var depthPercentage = (depth - segment.EndDepth) / depthDistance;
                var ydistance = segment.PercentEndY - segment.PercentStartY;
                var depthDistanceinY = depthPercentage * ydistance;
                // Math.Max floors Y at PercentStartY: with depths 12 to 10 and Y 0.1 to 0.5, depth
                // 13 computes -0.1 and returns 0.1. A depth below EndDepth extrapolates past
                // PercentEndY without a limit.
                var yPercentage = Math.Max(segment.PercentEndY - depthDistanceinY, segment.PercentStartY);
                return new SegmentPointInfo
                {
                    Depth = depth,
                    PercX = xPercentage, // This is the center for whatever reason
                    PercY = yPercentage,
                    PercWidth = xWidth * 1.4
                };
            }
        }
    }
}
