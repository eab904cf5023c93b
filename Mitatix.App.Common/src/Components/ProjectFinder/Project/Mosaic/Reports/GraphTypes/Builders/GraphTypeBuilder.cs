/*
 * Base for graph builders that work on one combined array: subclasses supply Build, and
 * GetAxisRange gives it data taken from a report. GetAxisRange removes NaN gaps from the primary
 * and secondary ordinal series and merges the two with ArrayCombiner into one array. It then
 * optionally scales the two value columns, calls the subclass's Build as XyzData and measures the
 * range across both value columns. The arrays are changed in place, so the measured range reflects
 * whatever Build did to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.General.DataCorrection;

using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders
{
    public abstract class GraphTypeBuilder : IGraphTypeBuilder
    {
        /// <summary>
        /// GetAxisRange passes XyzData here, so every implementation must accept that type.
        /// </summary>
        public abstract void Build(IEnumerable<double[][]> arrays, RenderableSeriesDataSetType inputType);

        public GraphTypeRanges GetAxisRange(DefaultDepthReport depthReport)
        {
            var series = depthReport?.GetOrdinalSeries();
            // A null report or a null ordinal series returns null.
            if (series == null) return null;

            DepthSeries primary = series.Primary;
            DepthSeries secondary = series.Secondary;

            // Gap points are removed before combining, not kept as NaN as in the intersect
            // builder.
            var primaryItems = primary.ItemsGapsAsNaN.Where(x => !double.IsNaN(x.Value));
            var secondaryItems = secondary.ItemsGapsAsNaN.Where(x => !double.IsNaN(x.Value));

            var primarySeries = primaryItems.Select(item => new[] { item.Key, item.Value }).ToArray();
            var secondarySeries = secondaryItems.Select(item => new[] { item.Key, item.Value }).ToArray();

            List<double[][]> arrays = new List<double[][]>();

            // The combined rows need value columns at index 1 and index 2, because normalization
            // and range measurement read both.
            var combineArrays = ArrayCombiner.CombineArrays(new List<double[][]> { primarySeries, secondarySeries });
            arrays.Add(combineArrays);

            if (depthReport.Normalize)
            {
                NormalizeXyzData(arrays);
            }

            // Build runs after normalization, so when Normalize is set the subclass works on the
            // scaled values.
            Build(arrays, RenderableSeriesDataSetType.XyzData);

            ReportRange range = GetAxisRangeForXyz(arrays);
            // XRange gets 5% of range.Diff added on each side, while SeriesAbsoluteRange keeps the
            // unpadded bounds.
            double totalPadding = range.Diff * 0.05;
            var unionRange = new ReportRange(range.From - totalPadding, range.To + totalPadding);

            return new GraphTypeRanges
            {
                XRange = unionRange,
                SeriesAbsoluteRange = range
            };
        }

        private static ReportRange GetAxisRangeForXy(IEnumerable<double[][]> arrays)
        {
            if (arrays == null || !arrays.Any())
            {
                throw new ArgumentException("The arrays input cannot be null or empty.");
            }

            double minX = double.MaxValue;
            double maxX = double.MinValue;

            foreach (var array in arrays)
            {
                foreach (var item in array)
                {
                    minX = Math.Min(minX, item[1]);
                    maxX = Math.Max(maxX, item[1]);
                }
            }

            return new ReportRange(minX, maxX);
        }

        /// <summary>
        /// Takes one minimum and one maximum across columns 1 and 2 together. For example, rows [d,
        /// 3, 10] and [d, 5, -1] give -1 to 10. A null or empty sequence of arrays throws
        /// ArgumentException.
        /// </summary>
        private static ReportRange GetAxisRangeForXyz(IEnumerable<double[][]> arrays)
        {
            if (arrays == null || !arrays.Any())
            {
                throw new ArgumentException("The arrays input cannot be null or empty.");
            }

            double minX = double.MaxValue;
            double maxX = double.MinValue;

            foreach (var array in arrays)
            {
                foreach (var item in array)
                {
                    minX = Math.Min(minX, item[1]);
                    maxX = Math.Max(maxX, item[1]);

                    minX = Math.Min(minX, item[2]);
                    maxX = Math.Max(maxX, item[2]);
                }
            }

            return new ReportRange(minX, maxX);
        }

        private void NormalizeXyData(IEnumerable<double[][]> arrays)
        {
            foreach (var array in arrays)
            {
                double minValue = double.MaxValue;
                double maxValue = double.MinValue;

                foreach (var item in array)
                {
                    minValue = Math.Min(minValue, item[1]);
                    maxValue = Math.Max(maxValue, item[1]);
                }

                for (int i = 0; i < array.Length; i++)
                {
                    double normalizedValue = array[i][1].NormalizeValue(minValue, maxValue, 100d);

                    array[i][1] = normalizedValue;
                }
            }
        }

        /// <summary>
        /// Scales column 1 and column 2 separately, each with its own per-array minimum and maximum
        /// passed with 100 to NormalizeValue. The spread of one column therefore does not affect
        /// the other.
        /// </summary>
        private void NormalizeXyzData(IEnumerable<double[][]> arrays)
        {
            foreach (var array in arrays)
            {
                double minValueX = double.MaxValue;
                double maxValueX = double.MinValue;
                double minValueY = double.MaxValue;
                double maxValueY = double.MinValue;

                foreach (var item in array)
                {
                    minValueX = Math.Min(minValueX, item[1]);
                    maxValueX = Math.Max(maxValueX, item[1]); 
                    minValueY = Math.Min(minValueY, item[2]);
                    maxValueY = Math.Max(maxValueY, item[2]);
                }

                for (int i = 0; i < array.Length; i++)
                {
                    double normalizedValueX = array[i][1].NormalizeValue(minValueX, maxValueX, 100d);
                    double normalizedValueY = array[i][2].NormalizeValue(minValueY, maxValueY, 100d);

                    array[i][1] = normalizedValueX;
                    array[i][2] = normalizedValueY;
                }
            }
        }
    }
}
