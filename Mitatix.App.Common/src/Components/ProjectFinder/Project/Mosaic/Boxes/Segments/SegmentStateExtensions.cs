/*
 * Derives pixel-size statistics, length-error z-scores and core loss/gain plot points from a
 * borehole's segments, each of which pairs a span of pixel rows with a span of depths.
 * CalculateAveragePixelSize underlies most methods and serves as the borehole average pixel size.
 * The z-score and loss/gain methods both go through CalculateExpectedSegmentLengthInMeters to
 * compare a segment's pixel-derived length with its recorded depth length. GetSegmentsForGraphing
 * sorts, orients and de-overlaps segments, producing the depth-ordered input that
 * CalculateCoreLossGain compares neighbour by neighbour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments
{
    public static class SegmentStateExtensions
    {
        /// <summary>
        /// Returns metres per pixel as total depth over total pixel rows of the non-excluded
        /// segments, so longer segments weigh more; pixel spans are inclusive, hence the +1.
        /// Example: rows 0 to 999 covering 1.0 m to 1.5 m give 0.5 / 1000 = 0.0005. Empty input
        /// returns 0, and if every segment is excluded both sums stay 0 and the result is NaN.
        /// </summary>
        public static double CalculateAveragePixelSize(this ICollection<SegmentState> segments)
        {
            if (segments.Count == 0)
            {
                return 0;
            }

            double numberOfPixels = 0;
            double depthInMeters = 0;
            foreach (var segment in segments.Where(x => !x.IsExcluded))
            {
                numberOfPixels += Math.Abs(segment.PixelEndY - segment.PixelStartY) + 1;
                depthInMeters += Math.Abs(segment.EndDepth - segment.StartDepth);
            }

            return depthInMeters / numberOfPixels;
        }

        /// <summary>
        /// Computes each non-excluded segment's own metres per pixel, takes its squared difference
        /// from the overall average, and weights that by the segment's depth length. It returns the
        /// square root of the weighted mean.
        /// </summary>
        private static double CalculateStandardDeviationPixelSize(this ICollection<SegmentState> segments)
        {
            if (segments.Count == 0)
            {
                return 0;
            }

            var average = CalculateAveragePixelSize(segments);

            double totalWeight = 0;
            double totalNumber = 0;
            foreach (var segment in segments.Where(x => !x.IsExcluded))
            {
                var calculatedMeters = Math.Abs(segment.EndDepth - segment.StartDepth);
                var calulatedSegmentPixelSize = calculatedMeters / (Math.Abs(segment.PixelEndY - segment.PixelStartY) + 1);
                totalNumber += calculatedMeters * Math.Pow(calulatedSegmentPixelSize - average, 2);
                totalWeight += calculatedMeters;
            }

            return Math.Sqrt(totalNumber / totalWeight);
        }

		/// <summary>
		/// Converts metres per pixel to millimetres, so 0.0005 becomes 0.5.
		/// </summary>
		public static double CalculateAveragePixelSizeMm(this ICollection<SegmentState> segments)
		{
			return segments.CalculateAveragePixelSize() * 1000;
		}

		/// <summary>
		/// Millimetre form of the private standard deviation, which is reachable only through this
		/// method.
		/// </summary>
		public static double CalculateStandardDeviationPixelSizeMm(this ICollection<SegmentState> segments)
		{
			return segments.CalculateStandardDeviationPixelSize() * 1000;
		}

		/// <summary>
		/// Calculates the expected length of the segment from its pixel height and
		/// the pixel size selected by the display model
		/// </summary>
		public static double CalculateExpectedSegmentLengthInMeters(this SegmentState segment, SegmentReportDisplayModel displayModel, double boreholeAveragePixelSize)
        {
            // Captured project and borehole sizes are in millimetres, hence the .001 factor, while
            // the borehole average passed in is already in metres. Example: 1000 pixels at a
            // project size of 0.5 mm give 0.5 m.
            switch (displayModel.PixelMode)
            {
                case PixelMode.BoreholeAverage:
                    return segment.SegmentLengthInPixels * boreholeAveragePixelSize;
                case PixelMode.ProjectCaptured:
                    return segment.SegmentLengthInPixels * displayModel.ProjectPixelSize * .001;
                case PixelMode.ProjectAverage:
                    throw new NotImplementedException("Still need to implement the Project Average");
                // Uses the borehole's captured size when one is set and otherwise falls back to
                // the project size.
                case PixelMode.BoreholeCaptured:
                    return segment.SegmentLengthInPixels
                           * (displayModel.BoreholePixelSize.HasValue
                                  ? displayModel.BoreholePixelSize.Value * .001
                                  : displayModel.ProjectPixelSize * .001);
            }

            // Reached for any PixelMode value not listed above, which then behaves like
            // BoreholeAverage.
            return segment.SegmentLengthInPixels * boreholeAveragePixelSize;
        }


        /// <summary>
        /// Each error is the expected length minus the recorded length, positive when the pixels
        /// imply more core than the depths do. Unlike the pixel-size statistics, this loops over
        /// every segment, excluded ones included. Both the mean and the variance are weighted by
        /// recorded length, so zero-length segments count for nothing. Each z-score is the error's
        /// distance from that weighted mean in weighted standard deviations, and the output keeps
        /// the input order.
        /// </summary>
        public static List<SegmentZScore> CalculateZScores(this IList<SegmentState> segments, SegmentReportDisplayModel displayModel)
        {
            var zScores = new List<SegmentZScore>();

            if (segments.Count == 0)
            {
                return zScores;
            }

            var averageBoreholePixelSize = CalculateAveragePixelSize(segments);

            double mean = 0;
            double totalWeight = 0;
            var allErrors = new List<double>();
            foreach (var segment in segments)
            {
                var width = segment.CalculateExpectedSegmentLengthInMeters(displayModel, averageBoreholePixelSize);
                var meters = segment.SegmentLengthInMeters;
                var error = width - meters;
                var weight = segment.SegmentLengthInMeters;

                mean += error * weight;
                totalWeight += weight;
                allErrors.Add(error);
            }

            mean = mean / totalWeight;

            double total = 0;
            // allErrors was filled in the same order as segments, so index i pairs each segment
            // with its own error.
            for (int i = 0; i < segments.Count; i++)
            {
                var weight = segments[i].SegmentLengthInMeters;
                total += weight * Math.Pow(allErrors[i] - mean, 2);
            }

            total = total / totalWeight;

            var stddev = Math.Sqrt(total);

            for (int i = 0; i < segments.Count; i++)
            {
                var zScore = (allErrors[i] - mean) / stddev;

                zScores.Add(new SegmentZScore()
                {
                    StartDepth = segments[i].StartDepth,
                    EndDepth = segments[i].EndDepth,
                    ZScore = zScore,
                });
            }

            return zScores;
        }

        /// <summary>
        /// When a segment starts more than this many metres after the previous segment ends, the
        /// two are treated as separated by a gap.
        /// </summary>
        private const double GapSize = .000004;

        /// <summary>
        /// Builds [depth, value] points for a step plot: each segment adds one point at its start
        /// depth and one at its end depth with the same value, its expected minus recorded length.
        /// Gaps before the report range start, between segments, and after the range end each add a
        /// pair of points valued at minus the gap length. These gap points are nudged 0.000001
        /// inside the gap so their depths don't coincide with segment points. Segments are read in
        /// list order, so they should already be depth-sorted, as GetSegmentsForGraphing returns
        /// them.
        /// </summary>
        public static List<double[]> CalculateCoreLossGain(this List<SegmentState> segments, SegmentReportDisplayModel displayModel)
        {
            var averageBoreholePixelSize = CalculateAveragePixelSize(segments);
            var coreLossGain = new List<double[]>(segments.Count * 2);
            SegmentState? previousSegment = null;

            if (segments.Count == 0)
            {
                return coreLossGain;
            }

            // Leading gap: if the first segment starts more than 0.000002 m after the report range
            // start, the core missing from From up to that start is plotted as loss.
            if (segments.First().StartDepth - displayModel.ReportRange.From > .000002)
            {
                var gap = segments.First().StartDepth - displayModel.ReportRange.From;
                coreLossGain.Add(new[] { displayModel.ReportRange.From, -gap });
                coreLossGain.Add(new[] { segments.First().StartDepth - .000001, -gap });
            }

            for (int i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];
                if (HasGap(segment, previousSegment, GapSize))
                {
                    // Example: a previous end of 2.0 and a next start of 2.1 give the points
                    // [2.000001, -0.1] and [2.099999, -0.1].
                    var gap = segment.StartDepth - previousSegment.Value.EndDepth;
                    if (gap > .000001)
                    {
                        coreLossGain.Add(new[] { previousSegment.Value.EndDepth + .000001, -gap });
                        coreLossGain.Add(new[] { segment.StartDepth - .000001, -gap });
                    }
                }

                var expectedSegmentWidth = segment.CalculateExpectedSegmentLengthInMeters(displayModel, averageBoreholePixelSize);
                var meters = segment.SegmentLengthInMeters;
                var start = expectedSegmentWidth - meters;
                var end = expectedSegmentWidth - meters;

                coreLossGain.Add(new[] { segment.StartDepth, start });
                coreLossGain.Add(new[] { segment.EndDepth, end });

                previousSegment = segment;
            }

            // Trailing gap, mirroring the leading one, runs from the last segment's end to the
            // report range end.
            if (displayModel.ReportRange.To - segments.Last().EndDepth > .000002)
            {
                var gap = displayModel.ReportRange.To - segments.Last().EndDepth;
                coreLossGain.Add(new[] { segments.Last().EndDepth + .000001, -gap });
                coreLossGain.Add(new[] { displayModel.ReportRange.To, -gap });
            }

            return coreLossGain;
        }

        /// <summary>
        /// The first segment has no predecessor and never reports a gap; an overlap gives a
        /// negative difference and also counts as no gap.
        /// </summary>
        private static bool HasGap(SegmentState segment, SegmentState? previousSegemt, double gapSize)
        {
            if (!previousSegemt.HasValue)
            {
                return false;
            }

            return (segment.StartDepth - previousSegemt.Value.EndDepth) > gapSize;
        }

        /// <summary>
        /// Takes the segments and checks the depths so that they are increasing. Any depths that are the same 
        /// are removed from the graphed depths.
        /// </summary>
        public static List<SegmentState> GetSegmentsForGraphing(this IList<SegmentState> segments)
        {
            var graphingSegments = new List<SegmentState>();
            SegmentState? previousSegment = null;
            // Ordering by the smaller of the two depths lets reversed segments sort by where they
            // actually begin.
            foreach (var segment in segments.OrderBy(x => x.StartDepth < x.EndDepth ? x.StartDepth : x.EndDepth))
            {
                if (Math.Abs(segment.EndDepth - segment.StartDepth) < .000005)
                    continue;  // Skip Segments shorter than .000005.

                SegmentState clean;
                if (segment.StartDepth < segment.EndDepth)
                {
                    clean = segment;
                }
                else
                {
                    // Reversed segments are replaced by a copy with start and end swapped, so
                    // every kept segment runs from shallow to deep.
                    clean = segment.CloneJson();
                    clean.StartDepth = segment.EndDepth;
                    clean.EndDepth = segment.StartDepth;
                }

                if (previousSegment.HasValue)
                {
                    // This compares the swapped start depth in clean, not the raw start depth of
                    // the segment, against the previous segment's end. Overlapping segments are
                    // dropped.
                    if (clean.StartDepth < previousSegment.Value.EndDepth)
                    {
                        continue; // we already have a segment with that depth
                    }
                }

                // Only kept segments become previousSegment, so a dropped overlap doesn't move the
                // comparison point. Example: after 1.0–2.0 is kept, 1.9–2.5 is dropped, but
                // 2.0–2.5 is kept because equal depths are not less.
                graphingSegments.Add(clean);
                previousSegment = clean;
            }

            return graphingSegments;
        }
    }
}
