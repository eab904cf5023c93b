/*
 * Reshapes band data so that two bands are drawn around zero and can cross there: the first band
 * is shifted by its mean and the second is mirrored about its own mean, with NaN gaps left
 * untouched. Build chooses the two-array form or the one-array, two-column form by dataset type.
 * GetAxisRange rebuilds the arrays from a report's ordinal series, optionally normalizes them,
 * applies the two-band step and pads the resulting value range.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Maths;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders
{
    public class BandIntersectGraphTypeBuilder : IGraphTypeBuilder
    {
        public void Build(IEnumerable<double[][]> arrays, RenderableSeriesDataSetType inputType)
        {
            switch (inputType)
            {
                case RenderableSeriesDataSetType.XyData:
                case RenderableSeriesDataSetType.CT:
                    BuildBandIntersectForXyData(arrays);
                    break;
                case RenderableSeriesDataSetType.XyzData:
                case RenderableSeriesDataSetType.CB:
                    BandIntersectForXyzData(arrays);
                    break;
                default:
                    throw new InvalidOperationException("Unknown dataset type.");
            }
        }

        /// <summary>
        /// Rows are [x, y] and only column 1 changes, in place. Anything other than exactly two
        /// arrays is left unchanged. The means skip NaN, and Average throws if a band has no
        /// non-NaN value.
        /// </summary>
        private static void BuildBandIntersectForXyData(IEnumerable<double[][]> arrays)
        {
            if (arrays.Count() != 2) return;

            var primary = arrays.First();
            var secondary = arrays.Last();

            double average0 = primary.Where(x=>!double.IsNaN(x[1])).Average(item => item[1]);
            double average1 = secondary.Where(x=>!double.IsNaN(x[1])).Average(item => item[1]);

            for (int i = 0; i < primary.Length; i++)
            {
                if(!double.IsNaN(primary[i][1]))
                    primary[i][1] = primary[i][1] - average0;
            }

            // The secondary band is flipped as well as centered. For example, values 1 and 3 with
            // mean 2 become 1 and -1, while primary values 2, 4 and 6 become -2, 0 and 2.
            for (int i = 0; i < secondary.Length; i++)
            {
                if (!double.IsNaN(secondary[i][1]))
                    secondary[i][1] = average1 - secondary[i][1];
            }
        }

        /// <summary>
        /// Takes exactly one array whose rows have two value columns. Column 1 is centered like the
        /// primary band and column 2 is mirrored like the secondary band.
        /// </summary>
        private static void BandIntersectForXyzData(IEnumerable<double[][]> arrays)
        {
            if (arrays.Count() != 1) return;

            var chromaticBand = arrays.First();

            double lAverage = chromaticBand.Where(x=>!double.IsNaN(x[1])).Average(item => item[1]);
            double bAverage = chromaticBand.Where(x => !double.IsNaN(x[2])).Average(item => item[2]);

            for (int i = 0; i < chromaticBand.Length; i++)
            {
                if (!double.IsNaN(chromaticBand[i][1]))
                    chromaticBand[i][1] = chromaticBand[i][1] - lAverage;
                if (!double.IsNaN(chromaticBand[i][2]))
                    chromaticBand[i][2] = bAverage - chromaticBand[i][2];
            }
        }

        public GraphTypeRanges GetAxisRange(DefaultDepthReport depthReport)
        {
            // A null report or a null ordinal series returns null instead of ranges.
            var series = depthReport?.GetOrdinalSeries();

            if (series == null) return null;

            DepthSeries primary = series.Primary;
            DepthSeries secondary = series.Secondary;

            // Gaps are kept as NaN rows, and the steps below skip them when taking means, minimum
            // and maximum.
            var primaryItems = primary.ItemsGapsAsNaN;
            var secondaryItems = secondary.ItemsGapsAsNaN;

            var primarySeries = primaryItems.Select(item => new[] { item.Key, item.Value }).ToArray();
            var secondarySeries = secondaryItems.Select(item => new[] { item.Key, item.Value }).ToArray();

            var arrays = new[] { primarySeries, secondarySeries };

            // Normalizing first means the two-band step centers and mirrors the scaled values, not
            // the raw ones.
            if (depthReport.Normalize)
            {
                NormalizeXyData(arrays);
            }

            // This always takes the two-band form, whatever dataset type Build would be given.
            BuildBandIntersectForXyData(arrays);

            ReportRange range = GetAxisRangeForXy(arrays);

            // Adds 5% of range.Diff to each side. For example, From -2, To 2 and a Diff of 4 give
            // an XRange of -2.2 to 2.2, while SeriesAbsoluteRange keeps the unpadded bounds.
            double totalPadding = range.Diff * 0.05;

            var unionRange = new ReportRange(range.From - totalPadding, range.To + totalPadding);

            return new GraphTypeRanges
            {
                XRange = unionRange,
                SeriesAbsoluteRange = range
            };
        }

        /// <summary>
        /// Returns the minimum and maximum of column 1 across the rows of all arrays, with NaN rows
        /// excluded. Min and Max throw if no non-NaN value remains.
        /// </summary>
        private static ReportRange GetAxisRangeForXy(IEnumerable<double[][]> arrays)
        {
            if (arrays == null || !arrays.Any())
            {
                throw new ArgumentException("The arrays input cannot be null or empty.");
            }

            double minValue = arrays
                .SelectMany(array => array)
                .Where(item=>!double.IsNaN(item[1]))
                .Select(row => row[1])
                .Min();

            double maxValue = arrays
                .SelectMany(array => array)
                .Where(item => !double.IsNaN(item[1]))
                .Select(row => row[1])
                .Max();

            return new ReportRange(minValue, maxValue);
        }

        /// <summary>
        /// Scales each array on its own: its non-NaN minimum and maximum of column 1 are passed
        /// with 100 to NormalizeValue for every row.
        /// </summary>
        private void NormalizeXyData(IEnumerable<double[][]> arrays)
        {
            foreach (var array in arrays)
            {
                double minValue = double.MaxValue;
                double maxValue = double.MinValue;

                foreach (var item in array)
                {
                    if (!double.IsNaN(item[1]))
                    {
                        minValue = Math.Min(minValue, item[1]);
                        maxValue = Math.Max(maxValue, item[1]);
                    }
                }

                for (int i = 0; i < array.Length; i++)
                {
                    double normalizedValue = array[i][1].NormalizeValue(minValue, maxValue, 100d);

                    array[i][1] = normalizedValue;
                }
            }
        }
    }
}
