/*
 * Lines depth-keyed series up on shared depths for plotting. A lookup finds the nearest sample to
 * a depth and interpolates linearly when that sample is not close enough to count as exact. It
 * gives NaN across gaps or outside the data. Combined rows come either from sampling every series
 * at the primary series' depths, or from turning each primary sample into a flat step between
 * midpoint edges, with NaN rows marking wide gaps. ResamplingContainer keeps the search position
 * between lookups, so a pass must ask for increasing depths and call Reset before starting over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Extensions;
using IXTADOR.Shared.Services.Report.Containers;

namespace Mitatix.App.Common.General.DataCorrection
{
    public static class Resampling
    {
        /// <summary>
        /// Scans forward from startIndex through keys that increase along the list, and reports the
        /// nearest point's index in foundIndex so a later call with a larger x can resume there.
        /// The result is NaN when x is outside the keys, when the nearest value is NaN, or when the
        /// nearest key is farther than gapDistance. Example: keys 0,1,2 with values 10,20,30, x 1.4
        /// and gapDistance 0.5: the scan stops at index 1 (distance 0.4), then interpolates toward
        /// index 2 to give 24.
        /// </summary>
        public static double FindClosestYValueForX(this IList<KeyValuePair<double, double>> series, double x, int startIndex, out int foundIndex, double errorMargin = 0.01, double gapDistance = 0.15)
        {
            foundIndex = startIndex;
            var returnValue = double.NaN;

            // Early returns leave foundIndex at startIndex; this check also covers an empty
            // series.
            if (series.Count <= startIndex)
            {
                return returnValue;
            }

            //Check end limits
            if (series[0].Key > x)
            {
                return returnValue;
            }

            if (series[series.Count - 1].Key < x)
            {
                return returnValue;
            }

            //Find close distances
            var distance = double.MaxValue;
            for (var i = startIndex; i < series.Count; i++)
            {
                var dataPoint = series[i];
                var localDistance = Math.Abs(dataPoint.Key - x);

                //If we have started to nudge past our points, stop and use what we found
                if (!(localDistance <= distance))
                {
                    // The scan stops once the distance grows. The negated test also stops it on a
                    // NaN distance, and on ties it carries on, so the later of two equally near
                    // points is kept.
                    break;
                }

                distance = localDistance;
                returnValue = dataPoint.Value;
                foundIndex = i;
            }

            // NaN here means the nearest point is itself a gap.
            if (double.IsNaN(returnValue))
            {
                return double.NaN;
            }

            //Check bounds for indexes
            if (distance > gapDistance)
            {
                return double.NaN;
            }

            if (distance < errorMargin)
            {
                // Close enough to count as exact, so the value is returned as it stands, without
                // the clamp to zero below.
                return returnValue;
            }

            //Interp based off if we are ahead or behind
            if (series[foundIndex].Key > x
                && foundIndex > 0
                && foundIndex < series.Count)
            {
                // The nearest key lies past x, so the line runs from the previous point to it. A
                // NaN value at either end makes the result NaN.
                var outerPoint = series[foundIndex - 1];
                var innerPoint = series[foundIndex];
                returnValue = ((innerPoint.Value - outerPoint.Value) / (innerPoint.Key - outerPoint.Key)) * (x - outerPoint.Key) + outerPoint.Value;
            }
            else
                if (x > series[foundIndex].Key
                    && foundIndex >= 0
                    && foundIndex < series.Count - 1)
                {
                    // The nearest key lies before x, so the line runs to the next point. If
                    // neither branch applies, the nearest value is kept.
                    var outerPoint = series[foundIndex];
                    var innerPoint = series[foundIndex + 1];
                    returnValue = ((innerPoint.Value - outerPoint.Value) / (innerPoint.Key - outerPoint.Key)) * (x - outerPoint.Key) + outerPoint.Value;
                }

            if (!double.IsNaN(returnValue))
            {
                // A result of -3 comes back as 0.
                returnValue = Math.Max(returnValue, 0);
            }

            return returnValue;
        }

        /// <summary>
        /// For (0,0), (2,4) and xValue 1 this gives 2. Equal x1 and x2 divide by zero and give an
        /// infinite or NaN result.
        /// </summary>
        public static double GetYValue(double x1, double y1, double x2, double y2, double xValue)
        {
            //y = mx+b
            //y = ((y2 - y1 ) / (x2-x1) ) *( x - x1) + y1
            return ((y2 - y1) / (x2 - x1)) * (xValue - x1) + y1;
        }

        /// <summary>
        /// Materialises both gap-as-NaN item lists, merges them with SeriesCombiner and returns
        /// what DataReduction keeps.
        /// </summary>
        public static List<double[]> GetNormalXyzDataFromItemsGapsAsNaN(DepthSeries primarySeries, DepthSeries secondarySeries)
        {
            var primaryList = primarySeries.ItemsGapsAsNaN.ToList();
            var secondaryList = secondarySeries.ItemsGapsAsNaN.ToList();

            var allSeries = SeriesCombiner.CombineSeries(primaryList, secondaryList);

            return DataReduction.ReduceDataset(allSeries);
        }

        /// <summary>
        /// Samples every series in allSeries at each depth of primarySeries, giving one list of
        /// [depth, y] pairs per series, all sharing the primary depths in order. Fresh containers
        /// start each search at index 0.
        /// </summary>
        public static List<double[][]> GetNormalAlignedXyDataFromItemsGapsAsNaN(DepthSeries primarySeries, List<DepthSeries> allSeries, bool reduceData)
        {
            var increments = new List<ResamplingContainer>();
            var returnList = new List<List<double[]>>();
            foreach (var depthSeries in allSeries)
            {
                increments.Add(new ResamplingContainer(depthSeries));
                returnList.Add(new List<double[]>());
            }

            var primaryMainSeries = new ResamplingContainer(primarySeries);
            for (var counter = 0; counter < primaryMainSeries.Values.Count; counter++)
            {
                var xMainPrimary = primaryMainSeries.Values[counter].Key;
                var yValues = new double[increments.Count];

                for (var i = 0; i < increments.Count; i++)
                {
                    // NaN where the series has a gap or no point within its IgnoreDistance.
                    yValues[i] = increments[i].FindClosestYValueForX(xMainPrimary);
                }

                for (var i = 0; i < increments.Count; i++)
                {
                    returnList[i].Add(new[] { xMainPrimary, yValues[i] });
                }
            }

            if (reduceData)
            {
                return DataReduction.ReduceDataset(returnList);
            }

            var dataReturn = new List<double[][]>();
            for (var i = 0; i < increments.Count; i++)
            {
                dataReturn.Add(returnList[i].ToArray());
            }
            return dataReturn;
        }

        /// <summary>
        /// Pairs range against range when the secondary series has chip items, otherwise pairs
        /// primary ranges with secondary point values. The primary series' ChipReportItems must be
        /// non-null on both paths, since ToList throws on null.
        /// </summary>
        public static List<double[]> BuildChipXyzDataFromChipReportItems(DepthSeries primarySeries, DepthSeries secondarySeries)
        {
            if (secondarySeries.ChipReportItems != null && secondarySeries.ChipReportItems.Count != 0)
            {
                var primaryRange = primarySeries.ChipReportItems.ToList();
                var secondaryRange = secondarySeries.ChipReportItems.ToList();
                return RangeSeriesCombiner.CombineRangeSeries(primaryRange, secondaryRange);
            }

            var depthRange = primarySeries.ChipReportItems.ToList();
            var depthList = secondarySeries.ItemsGapsAsNaN.ToList();
            return RangeSeriesCombiner.CombineRangeSeries(depthRange, depthList);
        }

        /// <summary>
        /// Builds [depth, primary value, secondary value] rows in which each primary sample becomes
        /// a flat step, with the secondary value looked up at that sample's depth.
        /// </summary>
        public static List<double[]> BuildChipXyzDataFromItemsGapsAsNaN(DepthSeries primarySeries, DepthSeries secondarySeries)
        {
            var primaryList = primarySeries.ItemsGapsAsNaN.ToList();
            var secondaryList = secondarySeries.ItemsGapsAsNaN.ToList();

            // Example: a primary interval of 0.5 gives a step half-width of 0.25, counts spacing
            // above 0.55 as a gap, and takes secondary matches within 0.05 as exact. A secondary
            // interval of 0.2 lets lookups reach at most 0.15 away.
            var primaryInterval = primaryList.GetInterval();
            var minimumGapDistance = primaryInterval * 0.5;
            var secondaryInterval = secondaryList.GetInterval();
            var intervalMaxMultiplier = primaryInterval * 1.1;
            var intervalMinMultiplier = primaryInterval * 0.1;
            var smallGapDistance = secondaryInterval * 0.75;
            var fromMin = primarySeries.ReportFromDepth;
            var toMax = primarySeries.ReportToDepth;
            var returnValues = new List<double[]>();
            var searchIndex = 0;

            for (var i = 0; i < primaryList.Count; i++)
            {
                var currentPair = primaryList[i];

                if (double.IsNaN(currentPair.Value))
                {
                    returnValues.Add(new[] { currentPair.Key, double.NaN, double.NaN });
                    continue;
                }

                var previousPoint = i > 0 ? (KeyValuePair<double, double>?)primaryList[i - 1] : null;
                var nextPoint = i < primaryList.Count - 1 ? (KeyValuePair<double, double>?)primaryList[i + 1] : null;

                var extraPoints = GetChipNextItemsForPoints(currentPair.Key, currentPair.Value, minimumGapDistance, fromMin, toMax, previousPoint?.Key, nextPoint?.Key, intervalMaxMultiplier);

                // startIndex is passed by value, so writing searchIndex through out carries the
                // position forward without disturbing this search.
                var closestValue = secondaryList.FindClosestYValueForX(currentPair.Key, searchIndex, out searchIndex, intervalMinMultiplier, smallGapDistance);

                var baseYValue = currentPair.Value;
                var secondaryYValue = closestValue;

                foreach (var extraPoint in extraPoints)
                {
                    if (double.IsNaN(extraPoint[1]))
                    {
                        // NaN entries from the edge builder are gap markers.
                        returnValues.Add(new[] { extraPoint[0], double.NaN, double.NaN });
                        continue;
                    }

                    returnValues.Add(new[] { extraPoint[0], baseYValue, secondaryYValue });
                }
            }

            return DataReduction.ReduceDataset(returnValues);
        }

        /// <summary>
        /// A point lacking FromDepth or ToDepth falls back to GetChipNextItemsForPoints on its
        /// Depth. Otherwise the method emits FromDepth and ToDepth with a y of 1, plus a NaN marker
        /// 0.000001 outside an edge when the neighbouring range is more than smallGap away.
        /// </summary>
        public static List<double[]> GetChipNextItems(RangeReportPoint dataPoint, RangeReportPoint? previousPoint, RangeReportPoint? nextPoint, double halfInterval, double fromMin, double toMax, double gapSize, double smallGap)
        {
            var returnItems = new List<double[]>();

            if (!dataPoint.FromDepth.HasValue 
                || !dataPoint.ToDepth.HasValue)
            {
                returnItems.AddRange(GetChipNextItemsForPoints(dataPoint.Depth, dataPoint.Value, halfInterval, fromMin, toMax, previousPoint?.Depth, nextPoint?.Depth, gapSize));

                return returnItems;
            }

            double? distance;
            double standardGap;
            if (previousPoint != null)
            {
                distance = dataPoint.FromDepth - previousPoint.Value.ToDepth;
                standardGap = smallGap;
                // A neighbour without ToDepth makes the distance null, so no marker is added.
                if (distance.GetValueOrDefault() > standardGap && distance != null)
                {
                    returnItems.Add(new[] { dataPoint.FromDepth.Value - 0.000001, double.NaN });
                }
            }

            returnItems.Add(new[] { dataPoint.FromDepth.Value, 1 });
            returnItems.Add(new[] { dataPoint.ToDepth.Value, 1 });

            if (nextPoint != null)
            {
                distance = nextPoint.Value.FromDepth - dataPoint.ToDepth;
                standardGap = smallGap;
                if (distance.GetValueOrDefault() > standardGap && distance != null)
                {
                    returnItems.Add(new[] { dataPoint.ToDepth.Value + 0.000001, double.NaN });
                }
            }

            return returnItems;
        }

        /// <summary>
        /// Each side ends at the midpoint to its neighbour, or at halfInterval when there is no
        /// neighbour or the neighbour is more than gapSize away; a gap adds a NaN marker there.
        /// Example: depth 10, value 5, previous 9.5, next 11, halfInterval 0.25, gapSize 0.55 gives
        /// [9.750001,5], [10.249999,5], [10.25,NaN].
        /// </summary>
        public static List<double[]> GetChipNextItemsForPoints(double depth, double value, double halfInterval, double fromMin, double toMax, double? previousDepth, double? nextDepth, double gapSize)
        {
            var returnItems = new List<double[]>();

            if (double.IsNaN(value))
            {
                returnItems.Add(new[] { depth, double.NaN });
                return returnItems;
            }

            double beforeKey;
            if (previousDepth != null)
            {
                if (depth - previousDepth.Value > gapSize)
                {
                    beforeKey = depth - halfInterval;
                    returnItems.Add(new[] {beforeKey, double.NaN});
                }
                else
                {
                    beforeKey = (depth + previousDepth.Value) * 0.5;
                }
            }
            else
            {
                beforeKey = depth - halfInterval;
            }

            double afterKey;
            if (nextDepth != null)
            {
                if (nextDepth.Value - depth > gapSize)
                {
                    afterKey = depth + halfInterval;
                    returnItems.Add(new[] {afterKey, double.NaN});
                }
                else
                {
                    afterKey = (depth + nextDepth.Value) * 0.5;
                }
            }
            else
            {
                afterKey = depth + halfInterval;
            }

            // Clamping moves only the value rows; markers were already added with unclamped keys.
            if (beforeKey < fromMin)
            {
                beforeKey = fromMin;
            }

            if (afterKey > toMax)
            {
                afterKey = toMax;
            }

            // The nudge keeps value rows inside any marker at the same key, so sorting puts the
            // break outside the step.
            returnItems.Add(new[] { beforeKey + 0.000001, value });
            returnItems.Add(new[] { afterKey - 0.000001, value });

            return returnItems.OrderBy(x => x[0]).ToList();
        }
    }

    /// <summary>
    /// Sets lookup limits from the series' own interval: 0.75 of it as the farthest accepted point
    /// and 0.1 as the exact-match tolerance, so an interval of 0.2 gives 0.15 and 0.02.
    /// </summary>
    public class ResamplingContainer
    {
        /// <summary>
        /// Only moves forward, so a depth below an earlier lookup finds only the point at this
        /// index, or nothing.
        /// </summary>
        private int _searchIndex;

        /// <summary>
        /// Series stays unset with this constructor.
        /// </summary>
        public ResamplingContainer(DepthSeries DepthSeries, ReportDisplayType reportType)
        {
            Values = DepthSeries.GetDataPointsForGraph(reportType);
            var interval = Values.GetInterval();
            IgnoreDistance = interval * 0.75;
            ErrorMargin = interval * 0.1;
        }

        public ResamplingContainer(DepthSeries series)
        {
            Series = series;
            Values = series.ItemsGapsAsNaN;
            var interval = Values.GetInterval();
            IgnoreDistance = interval * 0.75;
            ErrorMargin = interval * 0.1;
        }

        public void Reset()
        {
            _searchIndex = 0;
        }

        public double IgnoreDistance { get; internal set; }

        public IList<KeyValuePair<double, double>> Values { get; }

        public double ErrorMargin { get; set; }

        public DepthSeries Series { get; }

        public double FindClosestYValueForX(double depth)
        {
            return Resampling.FindClosestYValueForX(Values, depth, _searchIndex, out _searchIndex, ErrorMargin, IgnoreDistance);
        }
    }
}
