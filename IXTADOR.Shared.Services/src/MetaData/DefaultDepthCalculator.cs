/*
 * Maps a point on an image to a depth. It finds the rectangular segment that contains the point
 * and interpolates linearly along the vertical axis between that segment's start and end depth.
 * Two coordinate systems are handled: whole pixel positions, matched against the segments' pixel
 * bounds, and fractions of the image size, matched against their percent bounds. The image-size
 * overload converts pixels to fractions first. Each public method returns
 * ServiceConstants.InvalidDepth when the segment list is null or no segment is selected. The
 * closest-depth variant falls back to the nearest segment spanning the same x and clamps the
 * result to that segment's depth range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace IXTADOR.Shared.Services.MetaData
{
    public class DefaultDepthCalculator : IDepthCalculator
    {
        public double CalculateDepth(IEnumerable<ISegment> segments, int xPosition, int yPosition)
        {
            // A null list and a point outside every segment both give the same InvalidDepth
            // sentinel, so the caller cannot tell the two cases apart.
            if (segments == null) return ServiceConstants.InvalidDepth;
            // An array argument is used directly; any other sequence is copied into an array once
            // before the search.
            var castedSegments = segments as ISegment[] ?? segments.ToArray();
            var foundSegment = FindSegment(castedSegments, xPosition, yPosition);
            if (foundSegment == null) return ServiceConstants.InvalidDepth;

            return GetDepthInSegment(foundSegment, yPosition);
        }

        /// <summary>
        /// Checks every segment against inclusive pixel bounds and keeps the last match, so where
        /// segments overlap the later one in the list wins; returns null when none matches.
        /// </summary>
        ISegment FindSegment(ISegment[] segments, int xPosition, int yPosition)
        {
            ISegment retVal = null;
            foreach (var segment in segments)
            {
                if (segment.PixelStartX <= xPosition && segment.PixelEndX >= xPosition &&
                    segment.PixelStartY <= yPosition && segment.PixelEndY >= yPosition)
                {
                    retVal = segment;
                }
            }
            return retVal;
        }

        double GetDepthInSegment(ISegment segment, int yPosition)
        {
            // Interpolates from the segment top: with PixelStartY 100, yPosition 300, PixelSizeMm
            // 0.5 and depths 10 to 12, the offset is 200 px, the distance 100, and the depth 10 +
            // 100 / 1000 = 10.1.
            var scaledYPosition = yPosition - segment.PixelStartY;
            var distanceFromStart = scaledYPosition * segment.PixelSizeMm;
            double retVal;
            // Depth grows from StartDepth when EndDepth is larger and shrinks otherwise, so with
            // depths 12 to 10 the same point gives 11.9. Results are rounded to five decimals but
            // not clamped, which relies on FindSegment having placed the point inside the segment.
            if (segment.StartDepth < segment.EndDepth)
            {
                retVal = Math.Round(segment.StartDepth + (distanceFromStart / 1000), 5);
            }
            else
            {
                retVal = Math.Round(segment.StartDepth - (distanceFromStart / 1000), 5);
            }
            return retVal;
        }

        /// <summary>
        /// Converts pixel coordinates to fractions of the image size before searching, so x 200 of
        /// width 800 becomes 0.25. The double cast avoids integer division, which would give 0 for
        /// any point inside the image.
        /// </summary>
        public double CalculateDepth(IEnumerable<ISegment> segments, int xPosition, int yPosition, int imageWidth, int imageHeight)
        {
            var xPercentage = (double)xPosition / imageWidth;
            var yPercentage = (double)yPosition / imageHeight;
            return CalculateDepth(segments, xPercentage, yPercentage);
        }

        /// <summary>
        /// Follows the same steps as the pixel overload but matches on the percent bounds, which
        /// share the scale of the fractions passed in.
        /// </summary>
        public double CalculateDepth(IEnumerable<ISegment> segments, double xPercentage, double yPercentage)
        {
            if (segments == null) return ServiceConstants.InvalidDepth;
            var castedSegments = segments as ISegment[] ?? segments.ToArray();
            var foundSegment = FindSegment(castedSegments, xPercentage, yPercentage);
            if (foundSegment == null) return ServiceConstants.InvalidDepth;

            var retVal = GetDepthInSegment(foundSegment, yPercentage);
            return retVal;
        }

        /// <summary>
        /// Unlike CalculateDepth, a point lying above or below every segment at its x still yields
        /// a depth, taken from the nearest segment and clamped to that segment's range.
        /// </summary>
        public double CalculateClosestDepth(IEnumerable<ISegment> segments, double xPercentage, double yPercentage)
        {
            if (segments == null) return ServiceConstants.InvalidDepth;
            var castedSegments = segments as ISegment[] ?? segments.ToArray();
            var foundSegment = FindClosestSegment(castedSegments, xPercentage, yPercentage);
            if (foundSegment == null) return ServiceConstants.InvalidDepth;

            var retVal = GetDepthInSegment(foundSegment, yPercentage);
            return retVal;
        }

        ISegment FindSegment(ISegment[] segments, double xPercentage, double yPercentage)
        {
            ISegment retVal = null;
            foreach (var segment in segments)
            {
                if (segment.PercentStartX <= xPercentage && segment.PercentEndX >= xPercentage &&
                    segment.PercentStartY <= yPercentage && segment.PercentEndY >= yPercentage)
                {
                    retVal = segment;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first segment that contains the point outright, ending the scan early.
        /// Otherwise it collects the segments whose horizontal range spans x and picks the one
        /// whose top or bottom edge is nearest in y. Ties keep the earlier segment, and the result
        /// is null when no segment spans x.
        /// </summary>
        ISegment FindClosestSegment(ISegment[] segments, double xPercentage, double yPercentage)
        {
            var potentials = new List<ISegment>();

            foreach (var segment in segments)
            {
                if (segment.PercentStartX <= xPercentage && segment.PercentEndX >= xPercentage)
                {
                    potentials.Add(segment);
                    if (segment.PercentStartY <= yPercentage && segment.PercentEndY >= yPercentage)
                    {
                        return segment;
                    }
                }
            }

            // get closest by y
            ISegment closestSegment = null;
            var largestDistance = double.MaxValue;
            foreach (var segment in potentials)
            {
                var thisDistance = Math.Min(Math.Abs(segment.PercentStartY - yPercentage), Math.Abs(segment.PercentEndY - yPercentage));
                if (thisDistance < largestDistance)
                {
                    closestSegment = segment;
                    largestDistance = thisDistance;
                }
            }

            return closestSegment;
        }

        double GetDepthInSegment(ISegment segment, double yPercentage)
        {
            // Pixels per percent unit are taken from the segment start, or from the segment end
            // when the segment starts at the top edge of the image.
            var scalingFactoryY = segment.PercentStartY != 0
                ? segment.PixelStartY / segment.PercentStartY
                : segment.PixelEndY / segment.PercentEndY;
            // Converts the fraction offset back to pixels. PercentStartY 0.25 with PixelStartY 250
            // gives 1000 px per unit, so yPercentage 0.5 lies 250 px below the top; with
            // PixelSizeMm 0.4 the depth moves by 100 / 1000 = 0.1.
            var actualYPosition = (yPercentage - segment.PercentStartY) * scalingFactoryY;
            var distanceFromStart = actualYPosition * segment.PixelSizeMm;
            double retVal;
            if (segment.StartDepth < segment.EndDepth)
            {
                retVal = Math.Round(segment.StartDepth + (distanceFromStart / 1000), 5);
                // Clamping puts points outside the segment, as picked by FindClosestSegment, at
                // the nearer end: a point above an ascending segment gives a negative offset and
                // falls back to StartDepth.
                if (retVal > segment.EndDepth)
                {
                    retVal = segment.EndDepth;
                }
                if (retVal < segment.StartDepth)
                {
                    retVal = segment.StartDepth;
                }
            }
            else
            {
                retVal = Math.Round(segment.StartDepth - (distanceFromStart / 1000), 5);
                // For a descending segment the limits swap roles, so StartDepth is the upper bound
                // and EndDepth the lower.
                if (retVal > segment.StartDepth)
                {
                    retVal = segment.StartDepth;
                }
                if (retVal < segment.EndDepth)
                {
                    retVal = segment.EndDepth;
                }
            }
            return retVal;
        }
    }
}
