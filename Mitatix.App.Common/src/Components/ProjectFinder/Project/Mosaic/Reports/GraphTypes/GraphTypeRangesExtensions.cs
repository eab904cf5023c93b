/*
 * Works out the axis ranges for a depth report's chart from the selected graph type and the
 * report's normalize, fill and heatmap flags. GetRanges returns null when there is no report, no
 * graph type or no visible series. Otherwise a custom builder answers on its own, and if there is
 * none the predicates are tried in a fixed order; the first that matches picks the builder. Both
 * stacked builders gather every visible series, including those of a linked report, into one
 * dictionary. UpdateStackedRange then walks that dictionary along the primary series' X values to
 * find the tallest stack.
 */
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.General.DataCorrection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public static class GraphTypeRangesExtensions
    {
        /// <summary>
        /// Order decides the result when flags overlap. A graph type with both Overlay and
        /// Stackable, with Normalize set and allowed, gets the fixed 0..105 range and never reaches
        /// the normalized-stacked branch. A Stackable type with FillReport set but Fill not allowed
        /// matches neither stacked predicate, so it falls through to the overlap check or the
        /// single-series case.
        /// </summary>
        public static GraphTypeRanges GetRanges(this ReportGraphTypeModel SelectedGraphType, DefaultDepthReport DepthReport)
        {
            if (DepthReport == null || SelectedGraphType == null)
                return null;

            var series = DepthReport.VisibleSeriesCount();
            if (series == 0)
                return null;

            if (GraphTypeMap.HasCustomBuilder(SelectedGraphType))
                return SelectedGraphType.CustomBuilder.GetAxisRange(DepthReport);

            if (ShouldSetRangeTo0and100(series, DepthReport, SelectedGraphType)) //non normalized, but stackable or with fill report type (only used for overlays)
                return SetRangeTo0and100(series, DepthReport, SelectedGraphType);

            if (IsReportNotNormalizedAndStackable(series, DepthReport, SelectedGraphType))
                return UpdateStackedNonNormalizedRange(series, DepthReport, SelectedGraphType);

            if (IsReportNormalizedAndStackable(series, DepthReport, SelectedGraphType))
                return UpdateStackedNormalizedRange(series, DepthReport, SelectedGraphType);

            if (AreSeriesOverlappingInRange(series, DepthReport, SelectedGraphType))
                return UpdateSeriesOverlappingRange(series, DepthReport, SelectedGraphType);

            return UpdateSingleVisibleSeries(series, DepthReport, SelectedGraphType);
        }

        private static bool AreSeriesOverlappingInRange(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // Overlap applies only to unnormalized reports with more than one visible series whose
            // graph type is an Overlay. A heatmap blocks it only when the graph type also allows
            // the Heatmap setting for this report.
            return !DepthReport.Normalize && totalSeries > 1 && SelectedGraphType.HasProperty(ReportPropertyType.Overlay) && (!DepthReport.Heatmap || !SelectedGraphType.AllowsSetting(ReportSettingType.Heatmap, DepthReport));
        }

        private static GraphTypeRanges UpdateSingleVisibleSeries(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            var series = DepthReport.VisibleSeries.FirstOrDefault(x => x.IsSelected) ?? DepthReport.VisibleSeries.FirstOrDefault(); //For derivative displays, only one series is visible, but this series might not have IsSelected flag to 'True'. 

            // Null here means VisibleSeries produced no element at all.
            if (series == null)
                return null;

            // The X range comes from the one chosen series only; its absolute range is copied into
            // a new ReportRange rather than returned as is.
            var SeriesXRange = series.CalculateRange();
            var currentRangeFrom = SeriesXRange.From;
            var currentRangeTo = SeriesXRange.To;

            var SeriesAbsoluteRange = series.CalculateAbsoluteRange();
            var currentRangeAbsolute = new ReportRange { From = SeriesAbsoluteRange.From, To = SeriesAbsoluteRange.To};

            return new GraphTypeRanges
            {
                XRange = new ReportRange { From = currentRangeFrom, To = currentRangeTo },
                SeriesAbsoluteRange = currentRangeAbsolute
            };
        }

        private static GraphTypeRanges UpdateSeriesOverlappingRange(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // Seeded with the extremes so the first non-null series range replaces both ends. If
            // every CalculateRange returns null, XRange comes back as MaxValue..MinValue.
            double rangeFrom = double.MaxValue;
            double rangeTo = double.MinValue;

            foreach (var vSeries in DepthReport.VisibleSeries)
            {
                var sr = vSeries.CalculateRange();
                if (sr != null)
                {
                    rangeFrom = Math.Min(rangeFrom, sr.From);
                    rangeTo = Math.Max(rangeTo, sr.To);
                }
            }
            // Series of a linked report widen the same envelope. For example, primary 2..8 and
            // linked 0..5 give 0..8.
            if (DepthReport.LinkedReport != null)
            {
                foreach (var vSeries in DepthReport.LinkedReport.VisibleSeries)
                {
                    var sr = vSeries.CalculateRange();
                    if (sr != null)
                    {
                        rangeFrom = Math.Min(rangeFrom, sr.From);
                        rangeTo = Math.Max(rangeTo, sr.To);
                    }
                }
            }

            var currentRangeFrom = rangeFrom;
            var currentRangeTo = rangeTo;

            // The absolute range is taken from the first visible series alone, and First throws if
            // VisibleSeries is empty.
            var SeriesAbsoluteRange = DepthReport.VisibleSeries.First().CalculateAbsoluteRange();
            var currentRangeAbsolute = new ReportRange { From = SeriesAbsoluteRange.From, To = SeriesAbsoluteRange.To };

            return new GraphTypeRanges
            {
                XRange = new ReportRange { From = currentRangeFrom, To = currentRangeTo },
                SeriesAbsoluteRange = currentRangeAbsolute
            };
        }

        private static bool ShouldSetRangeTo0and100(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            return (SelectedGraphType.HasProperty(ReportPropertyType.Overlay) && DepthReport.Normalize && SelectedGraphType.AllowsSetting(ReportSettingType.Normalize, DepthReport)) ||
                   (SelectedGraphType.HasProperty(ReportPropertyType.Stackable) && DepthReport.FillReport && SelectedGraphType.AllowsSetting(ReportSettingType.Fill, DepthReport));
        }

        private static GraphTypeRanges SetRangeTo0and100(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // The X range ends at 105 while the absolute range ends at 100.
            var currentRangeFrom = 0;
            var currentRangeTo = 105;
            var currentRangeAbsolute = new ReportRange { From = 0, To = 100 };

            return new GraphTypeRanges
            {
                XRange = new ReportRange { From = currentRangeFrom, To = currentRangeTo },
                SeriesAbsoluteRange = currentRangeAbsolute
            };
        }

        private static bool IsReportNotNormalizedAndStackable(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // Needs FillReport off, which keeps this case apart from the fill case tested before
            // it.
            return SelectedGraphType.HasProperty(ReportPropertyType.Stackable) && !DepthReport.Normalize && !DepthReport.FillReport;
        }

        private static GraphTypeRanges UpdateStackedNonNormalizedRange(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // Each key is a series' point list, and each value is the index from which the next
            // lookup in that list starts, so every search begins at 0.
            var combinedList = new Dictionary<List<KeyValuePair<double, double>>, int>();
            foreach (var vSeries in DepthReport.VisibleSeries)
            {
                // ToList gives every series a new list instance, so two series with equal points
                // still get separate keys.
                combinedList.Add(vSeries.ItemsGapsAsNaN.ToList(), 0);
            }

            if (DepthReport.LinkedReport != null)
            {
                foreach (var vSeries in DepthReport.LinkedReport.VisibleSeries)
                {
                    combinedList.Add(vSeries.ItemsGapsAsNaN.ToList(), 0);
                }
            }
            return UpdateStackedRange(combinedList, DepthReport, SelectedGraphType);
        }

        private static bool IsReportNormalizedAndStackable(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            return SelectedGraphType.HasProperty(ReportPropertyType.Stackable) && DepthReport.Normalize && !DepthReport.FillReport;
        }

        private static GraphTypeRanges UpdateStackedNormalizedRange(int totalSeries, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            var combinedList = new Dictionary<List<KeyValuePair<double, double>>, int>();
            foreach (var vSeries in DepthReport.VisibleSeries)
            {
                // Each series is rescaled through NormalizeValues with 100 before stacking. Only
                // this builder also checks the linked report's VisibleSeries for null.
                combinedList.Add(StatisticalAnalysis.NormalizeValues(vSeries.ItemsGapsAsNaN, 100), 0);
            }

            if (DepthReport.LinkedReport != null && DepthReport.LinkedReport.VisibleSeries != null)
            {
                foreach (var vSeries in DepthReport.LinkedReport.VisibleSeries)
                {
                    combinedList.Add(StatisticalAnalysis.NormalizeValues(vSeries.ItemsGapsAsNaN, 100), 0);
                }
            }

            return UpdateStackedRange(combinedList, DepthReport, SelectedGraphType);
        }

        private static GraphTypeRanges UpdateStackedRange(Dictionary<List<KeyValuePair<double, double>>, int> combinedList, DefaultDepthReport DepthReport, ReportGraphTypeModel SelectedGraphType)
        {
            // The stack is sampled at the X values of the ordinal primary series. Null anywhere
            // along this chain makes the whole result null.
            var firstList = DepthReport?.GetOrdinalSeries()?.Primary?.ItemsGapsAsNaN?.ToList();

            if (firstList == null)
                return null;

            // The tolerances scale with the primary's sampling interval. An interval of 0.5 gives
            // a correction range of 0.05 and an adjacency limit of 0.75.
            var primaryInterval = StatisticalAnalysis.GetInterval(firstList);
            var correctionRange = primaryInterval * 0.1;
            var maximumFindAdjacenceValue = primaryInterval * 1.5;
            var linkedFirstSeries = DepthReport.LinkedReport?.VisibleSeries?.FirstOrDefault();
            // A coarser linked series raises only the adjacency limit. A linked interval of 2.0
            // gives a limit of 3.0, while the correction range stays at 10% of the primary
            // interval.
            if (linkedFirstSeries != null)
            {
                var linkedInterval = StatisticalAnalysis.GetInterval(linkedFirstSeries.ItemsGapsAsNaN);
                if (linkedInterval > primaryInterval)
                    maximumFindAdjacenceValue = linkedInterval * 1.5;
            }

            // Starting at 0 means stacks that sum to a negative value never lower the top, so an
            // all-negative report ends with a range of 0..0.
            var maxStackedSum = 0.0;
            foreach (var pair in firstList) //X value = X value
            {
                var sumResample = 0.0;
                var xValue = pair.Key;

                // Every series in the dictionary, including the primary itself, is resampled at
                // this X, and the results are added into one stack height.
                for (int n = 0; n < combinedList.Count; n++) //Look the Resample value for each series
                {
                    var entry = combinedList.ElementAt(n);
                    int correspondingXValue;
                    var correspondingList = entry.Key;
                    var correspondingXValueIndex = entry.Value;

                    var resampleValue = Resampling.FindClosestYValueForX(correspondingList, xValue, correspondingXValueIndex, out correspondingXValue, correctionRange, maximumFindAdjacenceValue);
                    // Storing the found index means the next X searches this series from that
                    // point instead of from the start.
                    combinedList[correspondingList] = correspondingXValue;  //"Gravando" o índice correspondente encontrado
                    // NaN results (gaps, or no point close enough) add nothing. Values 3, NaN and
                    // 4 at one X stack to 7.
                    if (!double.IsNaN(resampleValue))
                    {
                        sumResample += resampleValue;
                    }
                }
                if (sumResample > maxStackedSum)
                {
                    maxStackedSum = sumResample;
                }
            }

            // The X range and the absolute range are both 0..maxStackedSum. For example, stack
            // heights of 5, 12 and 9 give 0..12.
            var currentRangeFrom = 0.0;
            var currentRangeTo = maxStackedSum; 
            var currentRangeAbsolute = new ReportRange
            {
                From = 0,
                To = currentRangeTo
            };

            return new GraphTypeRanges
            {
                XRange = new ReportRange { From = currentRangeFrom, To = currentRangeTo },
                SeriesAbsoluteRange = currentRangeAbsolute
            };
        }
    }
}
