/*
 * Turns a DepthSeries into the (depth, value) pairs a graph plots, and picks the shape from the
 * display type. GetDataPointsForGraph is the entry point. Chip reports draw each sample across its
 * FromDepth to ToDepth range only for display types where UseOnlyDepth is false; every other case
 * works on ItemsGapsAsNaN, where a NaN value marks a gap. The boundary builders draw samples as
 * flat steps and nudge boundary keys by small epsilons so that neighbouring steps never share a
 * depth.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report.Containers;

#endregion

namespace IXTADOR.Shared.Services.Report.Extensions {
    public static class DepthSeriesExtensions {

        /// <summary>
        /// A tiny depth offset that separates a NaN break, or the end of one step, from the next
        /// value at the same boundary, so depth keys stay distinct.
        /// </summary>
        public const double ChipReportNanEpsilon = 0.000000001;
        /// <summary>
        /// With the default None, UseOnlyDepth returns true, so the result is just a copy of
        /// ItemsGapsAsNaN. UncompiledStackedBoundary selects the step builder for chip and non-chip
        /// series alike.
        /// </summary>
        public static List<KeyValuePair<double, double>> GetDataPointsForGraph(this DepthSeries series, ReportDisplayType displayType = ReportDisplayType.None) {
            if (!displayType.UseOnlyDepth() && series.IsChipReport) {
                if (displayType == ReportDisplayType.UncompiledStackedBoundary) {
                    return series.GetUncompiledStackedBoundaryChipReportItems();
                } else {
                    return series.GetChipReportItems();
                }
            } else {
                if (displayType == ReportDisplayType.UncompiledStackedBoundary) {
                    return series.GetUncompiledStackedBoundaryReportItems();
                } else {
                    return series.ItemsGapsAsNaN.ToList();
                }
            }
        }

        #region Uncompiled Stacked Boundary

        /// <summary>
        /// Draws each value as a flat step from the midpoint with the previous item to the midpoint
        /// with the next. Example: (0,a), (2,b), (4,c) give (0,a), (1,a), (1+ε,b), (3,b), (3+ε,c),
        /// (4,c), where ε is ChipReportNanEpsilon; without ε, both ends of a jump would share depth
        /// 1 or 3. With no NaNs the output holds exactly twice as many points as the input.
        /// </summary>
        private static List<KeyValuePair<double, double>> GetUncompiledStackedBoundaryReportItems(this DepthSeries series) {
            var datapointsForGraph = new List<KeyValuePair<double, double>>(series.ItemsGapsAsNaN.Count() * 2);
            List<KeyValuePair<double, double>> items = series.ItemsGapsAsNaN.ToList();

            if (items.Count == 0) {
                return datapointsForGraph;
            }
            // A single item has no neighbour to take a midpoint with, so it is returned as one
            // point.
            if (items.Count == 1) {
                datapointsForGraph.Add(new KeyValuePair<double, double>(items[0].Key, items[0].Value));
                return datapointsForGraph;
            }


            // The first item starts at its own depth; the loop covers only interior items, and the
            // last item is closed after it.
            KeyValuePair<double, double> prev = items[0], current = items[1];
            datapointsForGraph.Add(new KeyValuePair<double, double>(prev.Key, prev.Value));
            datapointsForGraph.Add(new KeyValuePair<double, double>((current.Key + prev.Key) / 2, prev.Value));
            for (int i = 1; i < items.Count - 1; i++) {
                var last = items[i - 1];
                var item = items[i];
                var next = items[i + 1];
                // A NaN item becomes one gap point, which breaks the plotted line.
                if (double.IsNaN(item.Value)) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Key, double.NaN));
                    continue;
                }

                // Next to a gap on either side, the step edge is the item's own depth, not a
                // midpoint reaching into the gap.
                if (double.IsNaN(last.Value)) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Key, item.Value));
                } else {
                    datapointsForGraph.Add(new KeyValuePair<double, double>((item.Key + last.Key) / 2 + ChipReportNanEpsilon, item.Value));
                }
                if (double.IsNaN(next.Value)) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Key, item.Value));
                } else {
                    datapointsForGraph.Add(new KeyValuePair<double, double>((next.Key + item.Key) / 2, item.Value));
                }

            }

            // The loop stops before the last item, so that item is closed here, from just past the
            // midpoint to its own depth.
            var lastItem = items[items.Count - 1];
            var secondLastItem = items[items.Count - 2];
            datapointsForGraph.Add(new KeyValuePair<double, double>((lastItem.Key + secondLastItem.Key) / 2 + ChipReportNanEpsilon, lastItem.Value));
            datapointsForGraph.Add(new KeyValuePair<double, double>(lastItem.Key, lastItem.Value));
            return datapointsForGraph;
        }

        /// <summary>
        /// Draws each chip sample as a box from FromDepth to ToDepth, framed by NaN points at both
        /// bounds so separate samples are never joined. A sample missing either bound also gets a
        /// point at its Depth.
        /// </summary>
        private static List<KeyValuePair<double, double>> GetUncompiledStackedBoundaryChipReportItems(this DepthSeries series) {
            double startDepth = series.ReportFromDepth;
            double endDepth = series.ReportToDepth;
            // This is the fraction of the report span covered by non-NaN samples, with a missing
            // bound counting as Depth. Example: ten samples of 0.5 over a 0 to 100 report give
            // 0.05, which is below 0.1, so the samples are drawn enlarged. A zero span gives
            // infinity or NaN, and neither is below 0.1.
            double sumIntervalProportion = series.ChipReportItems.Where(x => !double.IsNaN(x.Value)).Sum(x => ((x.ToDepth ?? x.Depth) - (x.FromDepth ?? x.Depth))) / (endDepth - startDepth);
            if (sumIntervalProportion < 0.1)
                return series.GetEnlargedUncompiledStackedBoundaryChipReportItems();

            var datapointsForGraph = new List<KeyValuePair<double, double>>(series.ChipReportItems.Count() * 2);
            foreach (RangeReportPoint item in series.ChipReportItems) {
                if (item.FromDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.FromDepth.Value, double.NaN));
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.FromDepth.Value + ChipReportNanEpsilon, item.Value));
                }
                if (!item.ToDepth.HasValue || !item.FromDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth, item.Value));
                }
                if (item.ToDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.ToDepth.Value - ChipReportNanEpsilon, item.Value));
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.ToDepth.Value, double.NaN));
                }
            }
            return datapointsForGraph;
        }

        /// <summary>
        /// Draws each non-NaN sample at least a half-step either side of its Depth, the half-step
        /// being half of GetSmallestItemsInterval. A recorded bound is used only when it lies
        /// farther out.
        /// </summary>
        private static List<KeyValuePair<double, double>> GetEnlargedUncompiledStackedBoundaryChipReportItems(this DepthSeries series) {
            double interval = GetSmallestItemsInterval(series) / 2;
            // ε scales with the half-step; for example, a smallest spacing of 1 gives a half-step
            // of 0.5 and an ε of 0.000005.
            double epsilon = interval * 0.00001;
            var datapointsForGraph = new List<KeyValuePair<double, double>>(series.ChipReportItems.Count() * 2);
            foreach (RangeReportPoint item in series.ChipReportItems) {
                if (double.IsNaN(item.Value)) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth, item.Value));
                    continue;
                }

                if (item.FromDepth.HasValue) {
                    // Example with a half-step of 0.5: a sample at 10 with bounds 9.9 and 10.1 is
                    // drawn from 9.5+ε to 10.5−ε, with a NaN at 10.5.
                    if (item.Depth - item.FromDepth.Value >= interval) {
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.FromDepth.Value, item.Value));
                    } else {
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth - interval + epsilon, item.Value));
                    }
                } else {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth - interval + epsilon, item.Value));
                }

                if (item.ToDepth.HasValue) {
                    if (item.ToDepth.Value - item.Depth >= interval) {
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.ToDepth.Value - epsilon, item.Value));
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.ToDepth.Value, double.NaN));
                    } else {
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth + interval - epsilon, item.Value));
                        datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth + interval, double.NaN));
                    }
                } else {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth + interval - epsilon, item.Value));
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth + interval, double.NaN));
                }
            }
            return datapointsForGraph;
        }

        #endregion

        /// <summary>
        /// Each non-NaN sample spans its bounds with no NaN separators, so consecutive samples are
        /// joined. Bounds move 0.000001 inward so that shared boundaries stay distinct: samples 0–1
        /// at 5 and 1–2 at 7 give (0.000001,5), (0.999999,5), (1.000001,7), (1.999999,7).
        /// </summary>
        private static List<KeyValuePair<double, double>> GetChipReportItems(this DepthSeries series) {
            var datapointsForGraph = new List<KeyValuePair<double, double>>(series.ChipReportItems.Count() * 2);

            foreach (RangeReportPoint item in series.ChipReportItems) {
                // A NaN sample becomes one gap point at its Depth and breaks the line between its
                // neighbours.
                if (double.IsNaN(item.Value)) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth, item.Value));
                    continue;
                }

                if (item.FromDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.FromDepth.Value + 0.000001, item.Value));
                }
                if (!item.ToDepth.HasValue || !item.FromDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.Depth, item.Value));
                }
                if (item.ToDepth.HasValue) {
                    datapointsForGraph.Add(new KeyValuePair<double, double>(item.ToDepth.Value - 0.000001, item.Value));
                }
            }
            return datapointsForGraph;
        }

        /// <summary>
        /// Any display type not listed here, None included, counts as depth-only and gets point
        /// data.
        /// </summary>
        public static bool UseOnlyDepth(this ReportDisplayType displayType) {
            switch (displayType) {
                case ReportDisplayType.StackedBar:
                case ReportDisplayType.XyScatter:
                case ReportDisplayType.ScatterLine:
                case ReportDisplayType.Bar:
                case ReportDisplayType.Bubble:
                case ReportDisplayType.UncompiledStackedBar:
                case ReportDisplayType.BandBestFit:
                    return true;
                case ReportDisplayType.StackedMountain:
                case ReportDisplayType.Mountain:
                case ReportDisplayType.Line:
                case ReportDisplayType.UncompiledStackedMountain:
                case ReportDisplayType.StackedBoundary:
                case ReportDisplayType.UncompiledStackedBoundary:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// With fewer than two items there is no spacing to measure, so both helpers return 1.
        /// </summary>
        public static double GetItemsInterval(this DepthSeries series) {
            return series.ItemsGapsAsNaN.Count() < 2 ? 1 : IXTADOR.Shared.Services.General.StatisticalAnalysis.GetInterval(series.ItemsGapsAsNaN);
        }

        public static double GetSmallestItemsInterval(this DepthSeries series) {
            return series.ItemsGapsAsNaN.Count() < 2 ? 1 : series.ItemsGapsAsNaN.Select(x => x.Key).GetSmallestInterval();
        }

        /// <summary>
        /// Returns false for an empty list or one holding only zeros or NaN; a null list throws
        /// instead.
        /// </summary>
        public static bool HasValidData(this IList<KeyValuePair<double, double>> list) {
            if(list == null) {
                throw new ArgumentNullException("list");
            }
            return list.Any(kvp => kvp.Value != 0 && !double.IsNaN(kvp.Value));
        }
    }
}
