/*
 * Turns a depth series into coloured heatmap bands. Each value is mapped to a slider bucket, and
 * runs of neighbouring points in the same bucket are merged into one BoundaryDisplay. Each band
 * gets start and end positions as fractions of the series' depth span, where 0 is the first depth
 * and 1 is the last. GetRangeHeatmapBoundaries picks the chip path for chip reports and the point
 * path otherwise. Both paths walk the points in order, keeping the open band, its bucket and the
 * previous point, and they close the band on a NaN value, an unmatched value, a bucket change or a
 * depth gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.EqualityComparers;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Containers;
using IXTADOR.Shared.Services.Report.Settings;
using System.Collections.ObjectModel;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.RangeHeatmap {
    public static class RangeHeatmapHelpers {
        /// <summary>
        /// Returns null for a null series; otherwise it returns the bands in depth order. The
        /// buckets collection must not be empty, because the bucket lookup reads its first item to
        /// choose the categorisation mode.
        /// </summary>
        public static List<BoundaryDisplay> GetRangeHeatmapBoundaries(DepthSeries selectedSeries, ObservableCollection<MultiSliderItem> buckets) {
            if (selectedSeries == null)
                return null;

            // Chip reports carry a from depth and a to depth for each item, so they take the
            // range-based path. Other series are read as depth/value pairs in which gaps appear as
            // NaN values.
            if (selectedSeries.IsChipReport)
                return GetBoundariesForChipItems(selectedSeries.ChipReportItems, buckets);
            return GetBoundariesForPoints(selectedSeries.ItemsGapsAsNaN, buckets);
        }

        /// <summary>
        /// Merges consecutive chip ranges that share a bucket and touch or nearly touch into a
        /// single band. The points are taken to be in depth order, since the first point's
        /// FromDepth and the last point's ToDepth set the 0-to-1 span. At least one value must be
        /// non-NaN for Min and Max to succeed.
        /// </summary>
        private static List<BoundaryDisplay> GetBoundariesForChipItems(IList<RangeReportPoint> chipPoints, ObservableCollection<MultiSliderItem> buckets) {

            var allBoundaries = new List<BoundaryDisplay>(chipPoints.Count());
            BoundaryDisplay previousRect = null;
            IMultiSliderItem previousBucket = null;
            RangeReportPoint? previousPoint = null;

            // A range whose start lies more than 0.8 of the sampling interval after the previous
            // range's end counts as separated and starts a new band.
            var defaultGap = chipPoints.GetInterval() * 0.8;
            var points = chipPoints.ToArray();
            var minValue = points.Where(x => !double.IsNaN(x.Value)).Min(x => x.Value);
            var maxValue = points.Where(x => !double.IsNaN(x.Value)).Max(x => x.Value);

            var minDepth = points.FirstOrDefault().FromDepth.Value;
            var maxDepth = points.LastOrDefault().ToDepth.Value;
            var height = (double)1;

            // Example: depths 100 to 200 give a scale of 0.01, so a range from 150 to 160 maps to
            // 0.5 to 0.6.
            var scale = height / (maxDepth - minDepth); // Avoid dividing by time by precalculating this value
            for (var i = 0; i < points.Length; i++) {
                var point = points[i];
                // A NaN value closes the current band and clears all carried state, so the next
                // valid point starts a fresh band instead of bridging the hole.
                if (double.IsNaN(point.Value)) {
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);
                    previousPoint = null;
                    previousRect = null;
                    previousBucket = null;
                    continue;
                }

                var bucket = GetBucketForValue(buckets, point.Value, minValue, maxValue);
                // A value that no bucket claims is handled the same way as NaN.
                if (bucket == null) {
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);

                    previousPoint = null;
                    previousRect = null;
                    previousBucket = null;
                    continue;
                }

                // Buckets are compared by reference. The result is true for the first point after
                // a reset (when there is no previous point), for a bucket change, or for a gap
                // wider than defaultGap.
                bool useDefaultGap = bucket != previousBucket || HasGapBetween(point, previousPoint, defaultGap);

                if (useDefaultGap) {
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);

                    // Percentages are clamped to the range 0 to 1 in case a range reaches past the
                    // depths of the first or last point.
                    var startPercent = (point.FromDepth.Value - minDepth) * scale;
                    if (startPercent < 0)
                        startPercent = 0;

                    var endPercent = (point.ToDepth.Value - minDepth) * scale;
                    if (endPercent > height)
                        endPercent = height;

                    previousRect = GetBoundaryDisplay(bucket, point.FromDepth.Value, point.ToDepth.Value, startPercent, endPercent);
                } else if (bucket == previousBucket && previousRect != null) {
                    double to = point.ToDepth.Value;
                    var endPercentage = (point.ToDepth.Value - minDepth) * scale;
                    if (endPercentage > height)
                        endPercentage = height;
                    var from = previousRect.From;
                    previousRect = previousRect.Convert(() => new BoundaryDisplay(from, to));
                    previousRect.EndPercentage = endPercentage;
                }
                previousBucket = bucket;
                previousPoint = point;
            }

            // Closes the band that is still open after the last point.
            if (previousRect != null)
                allBoundaries.Add(previousRect);

            return allBoundaries;

        }

        /// <summary>
        /// Builds bands from depth/value samples, where Key is the depth. Unlike the chip path, a
        /// bucket change between close samples splits the bands at the midpoint between the two
        /// samples. A gap wider than 2.2 sampling intervals starts the new band exactly at the
        /// current depth instead. The first and last keys set the 0-to-1 span, so the samples are
        /// taken to be sorted by depth, and end percentages are not clamped here.
        /// </summary>
        private static List<BoundaryDisplay> GetBoundariesForPoints(IList<KeyValuePair<double, double>> points, ObservableCollection<MultiSliderItem> buckets) {

            var allPoints = points.ToArray();
            var allBoundaries = new List<BoundaryDisplay>(allPoints.Length);
            BoundaryDisplay previousRect = null;
            IMultiSliderItem previousBucket = null;
            KeyValuePair<double, double>? previousPoint = null;

            var defaultGap = allPoints.GetInterval() * 2.2;
            var minDepth = allPoints.FirstOrDefault().Key;
            var maxDepth = allPoints.LastOrDefault().Key;
            var height = (double)1;
            var scale = height / (maxDepth - minDepth); // Avoid dividing by time by precalculating this value
            var minValue = allPoints.Where(x => !double.IsNaN(x.Value)).Min(x => x.Value);
            var maxValue = allPoints.Where(x => !double.IsNaN(x.Value)).Max(x => x.Value);

            for (var i = 0; i < allPoints.Length; i++) {
                var point = allPoints[i];
                if (double.IsNaN(point.Value)) {
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);
                    previousPoint = null;
                    previousRect = null;
                    previousBucket = null;
                    continue;
                }

                var bucket = GetBucketForValue(buckets, point.Value, minValue, maxValue);
                if (bucket == null) {
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);

                    previousPoint = null;
                    previousRect = null;
                    previousBucket = null;
                    continue;
                }

                // Only the depth spacing counts here; bucket changes are handled in the branch
                // below. The result is true when there is no previous point.
                bool useDefaultGap = HasGapBetween(point, previousPoint, defaultGap);

                var toKey = point.Key;
                var endPercent = (point.Key - minDepth) * scale;
                // A new band begins on a bucket change or a gap. A band opened at a lone sample
                // starts with From equal to To, so it has zero height until later samples extend
                // it.
                if (bucket != previousBucket || useDefaultGap) {
                    double boundaryDepth, boundaryPercent;
                    // Example: the previous sample is at depth 10 in bucket A and the current one
                    // is at 12 in bucket B, with no gap. A's band is cut at 11, and B's band runs
                    // from 11 to 12.
                    if (previousPoint != null && previousRect != null && !useDefaultGap) {
                        // Switch at the halfway point to make changes appear more seamless
                        var tryDepth = (point.Key + previousPoint.Value.Key) / 2d;
                        var tryPercent = (tryDepth - minDepth) * scale;
                        var rectWithoutDefaultGap = previousRect;
                        var currentRect = rectWithoutDefaultGap.Convert(() => new BoundaryDisplay(rectWithoutDefaultGap.From, tryDepth));
                        currentRect.EndPercentage = tryPercent;

                        previousRect = currentRect;

                        boundaryDepth = tryDepth;
                        boundaryPercent = tryPercent;
                    } else {
                        // After a gap or a reset, the new band starts at this sample's own depth,
                        // leaving the space before it empty.
                        boundaryDepth = point.Key;
                        boundaryPercent = (point.Key - minDepth) * scale;
                    }
                    if (previousRect != null)
                        allBoundaries.Add(previousRect);

                    previousRect = GetBoundaryDisplay(bucket, boundaryDepth, toKey, boundaryPercent, endPercent);
                    previousBucket = bucket;
                } else if (bucket == previousBucket && previousRect != null) {
                    var rectWithoutDefaultGap = previousRect;
                    var currentRect = rectWithoutDefaultGap.Convert(() => new BoundaryDisplay(rectWithoutDefaultGap.From, toKey));
                    currentRect.EndPercentage = endPercent;
                    previousRect = currentRect;
                }
                // This is updated on every valid sample, so the next gap check and midpoint are
                // measured from it.
                previousPoint = point;
            }

            if (previousRect != null)
                allBoundaries.Add(previousRect);

            return allBoundaries;

        }


        private static IList<KeyValuePair<double, double>> RemoveDuplicateDepts(IList<KeyValuePair<double, double>> points) {
            IEqualityComparer<double> doubleComparer = new DoubleEqualityComparer();
            return points.Distinct(x => x.Key, doubleComparer).ToList();
        }

        /// <summary>
        /// Creates a band from `from` to `to` with the bucket's title and colour and the given
        /// fractional positions.
        /// </summary>
        private static BoundaryDisplay GetBoundaryDisplay(IMultiSliderItem bucket, double from, double to, double startPercent, double endPercent) {
            return new BoundaryDisplay(from, to) {
                StartPercentage = startPercent,
                EndPercentage = endPercent,
                Title = bucket.Title,
                BackgroundColour = bucket.Colour,
            };
        }

        /// <summary>
        /// Depth/value form: returns true when there is no previous sample or when the depth step
        /// is strictly greater than gapSize. For example, with a gapSize of 2.2, samples at 10 and
        /// 12.5 count as a gap, but samples at 10 and 12 do not.
        /// </summary>
        public static bool HasGapBetween(KeyValuePair<double, double> dataPoint, KeyValuePair<double, double>? previousDataPoint, double gapSize) {
            var hasGap = true;
            if (previousDataPoint.HasValue) {
                hasGap = (dataPoint.Key - previousDataPoint.Value.Key) > gapSize;
            }
            return hasGap;
        }

        /// <summary>
        /// Range form: measures from the previous range's ToDepth to this range's FromDepth, so
        /// touching ranges are 0 apart. For example, if the previous range ends at 5.0, this one
        /// starts at 5.5 and gapSize is 0.4, the result is true.
        /// </summary>
        public static bool HasGapBetween(RangeReportPoint dataPoint, RangeReportPoint? previousDataPoint, double gapSize) {
            var hasGap = true;
            if (previousDataPoint.HasValue) {
                hasGap = (dataPoint.FromDepth.Value - previousDataPoint.Value.ToDepth.Value) > gapSize;
            }
            return hasGap;
        }

        /// <summary>
        /// The mode of the first bucket decides for the whole collection, so all buckets are read
        /// either as percent ranges or as absolute ranges.
        /// </summary>
        private static IMultiSliderItem GetBucketForValue(ObservableCollection<MultiSliderItem> buckets, double value, double minValue, double maxValue) {
            if (buckets.First().Mode == CategorizationMode.Percent) {
                return GetBucketForPercentValue(buckets, value, minValue, maxValue);
            } else {
                return GetBucketForAbsoluteValue(buckets, value);
            }
        }

        private static IMultiSliderItem GetBucketForPercentValue(ObservableCollection<MultiSliderItem> buckets, double value, double minValue, double maxValue) {
            // The value is placed relative to the series' non-NaN range. For example, a min of 10,
            // a max of 30 and a value of 15 give 0.25.
            var valuePercent = (value - minValue) / (maxValue - minValue);
            if (double.IsNaN(value)) {
                return null;
            }
            // Values outside the bucket span are clamped to the first or last bucket, treating the
            // collection as ordered from low to high. A value inside the span that no bucket
            // matches yields null.
            if (valuePercent < buckets.First().FromPercent) {
                return buckets.First();
            }
            if (valuePercent > buckets.Last().ToPercent) {
                return buckets.Last();
            }

            return buckets.FirstOrDefault(x => x.IsInRelativeBucket(valuePercent));
        }

        private static IMultiSliderItem GetBucketForAbsoluteValue(ObservableCollection<MultiSliderItem> buckets, double value) {
            if (double.IsNaN(value)) {
                return null;
            }
            // This uses the same clamping as the percent form, but against the buckets' absolute
            // From and To values instead of percentages.
            if (value < buckets.First().From) {
                return buckets.First();
            }
            if (value > buckets.Last().To) {
                return buckets.Last();
            }
            return buckets.FirstOrDefault(x => x.IsInAbsoluteBucket(value));
        }
    }
}
