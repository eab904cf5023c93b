/*
 * Checks the numeric helpers used for graphs against inputs small enough to work out by hand. It
 * covers a linear best fit applied to band data and to paired series, finite-difference
 * derivatives, moving statistics over gapped or missing data, normalizing an all-gap series, and
 * simplifying no points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Maths;
using Mitatix.App.Common.Services;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    public class MathsTests
    {
        [Fact]
        public void ABestFitMapsTheSecondBandOntoTheFirstSkippingMissingPoints()
        {
            var data = new[]
            {
                new[] { 0d, 1, 0 }, new[] { 1d, 4, 1 }, new[] { 2d, double.NaN, 5 }, new[] { 3d, 7, 2 }, new[] { 4d, 10, 3 },
            };

            var fit = LinearRegression.CalculateBestFitForXyzData(data);
            LinearRegression.ApplyBestFit(data, fit);

            // Leaving out the NaN row, the third column pairs with the second as (0,1), (1,4),
            // (2,7) and (3,10), which lie on 3z + 1, so A is 3 and C is 1. Applying the fit
            // rewrites the third column, the skipped row included, whose 5 becomes 16.
            Assert.Equal(3, fit.A, 9);
            Assert.Equal(1, fit.C, 9);
            Assert.Equal(new[] { 1d, 4, 16, 7, 10 }, data.Select(row => Math.Round(row[2], 9)));
        }

        [Fact]
        public void TwoSeriesArePairedByIndexAndOnlyTheSecondIsRewritten()
        {
            var first = new[] { new[] { 0d, 2 }, new[] { 1d, 4 }, new[] { 2d, 6 } };
            var second = new[] { new[] { 5d, 1 }, new[] { 6d, 2 }, new[] { 7d, 3 } };
            var data = new List<double[][]> { first, second };

            var fit = LinearRegression.CalculateBestFitForXyData(data);
            LinearRegression.ApplyBestFit(data, fit);

            // The series are paired by index, so the second's 1, 2, 3 map onto the first's 2, 4, 6
            // by doubling. Only the second series is rewritten.
            Assert.Equal(new[] { 2d, 4, 6 }, second.Select(row => Math.Round(row[1], 9)));
            Assert.Equal(new[] { 2d, 4, 6 }, first.Select(row => row[1]));
            // Lists of different lengths are refused with an ArgumentException.
            Assert.Throws<ArgumentException>(() => LinearRegression.CalculateBestFit(new List<double> { 1 }, new List<double> { 1, 2 }));
        }

        [Fact]
        public void DerivativesAreExactForPolynomialsOfTheirOrder()
        {
            const double h = 0.5;
            var x = Enumerable.Range(0, 7).Select(i => i * h).ToArray();
            var square = x.Select(v => v * v).ToArray();
            var quartic = x.Select(v => Math.Pow(v, 4)).ToArray();

            // Central differences are exact for a square inside; the two ends are one-sided.
            var central = Differentiation.CentralDifference(square, h);
            Assert.Equal(x.Skip(1).Take(5).Select(v => 2 * v), central.Skip(1).Take(5));
            Assert.Equal((square[1] - square[0]) / h, central[0]);
            Assert.Equal((square[6] - square[5]) / h, central[6]);

            // The second-order version matches 2x at all seven points, ends included, and the
            // fourth-order one matches 4x³ on a quartic. Values are rounded to nine places to
            // absorb floating error.
            Assert.Equal(x.Select(v => 2 * v), Differentiation.SecondOrderCentralDifference(square, h).Select(d => Math.Round(d, 9)));
            Assert.Equal(x.Select(v => 4 * v * v * v), Differentiation.FourthOrderCentralDifference(quartic, h).Select(d => Math.Round(d, 9)));
        }

        [Fact]
        public void MovingStatisticsStayWithinRunsAndMarkGaps()
        {
            var x = new[] { 0d, 1, 2, 3, 10, 11, 12 };
            var y = new[] { 0d, 1, 2, 3, 10, 11, 12 };

            var result = GraphStatistics.CalculateMovingMetrics(x, y, 40);

            // The jump from 3 to 10 splits the data into two runs. The result adds a point just
            // after 3 and one just before 10, each with a NaN average, so a graph breaks across
            // the gap.
            Assert.Equal(new[] { 0, 1, 2, 3, 3.000001, 9.999999, 10, 11, 12 }, result.XValues.Select(v => Math.Round(v, 6)));
            // A window of 40 covers each run whole but never crosses the gap, so 0 to 3 averages
            // 1.5 and 10 to 12 averages 11.
            Assert.Equal(new[] { 1.5, 1.5, 1.5, 1.5, double.NaN, double.NaN, 11, 11, 11 }, result.MovingAverage);
            // The deviation is the population one: the squared distances 2.25, 0.25, 0.25 and 2.25
            // from 1.5 average 1.25, so the bands sit at 1.5 ± √1.25.
            var spread = Math.Sqrt(1.25);
            Assert.Equal(1.5 + spread, result.MovingHighStandardDeviation[0], 9);
            Assert.Equal(1.5 - spread, result.MovingLowStandardDeviation[0], 9);
        }

        [Fact]
        public void ASeriesOfOnlyGapsNormalizesToGaps()
        {
            var gaps = new[] { new KeyValuePair<double, double>(0, double.NaN), new KeyValuePair<double, double>(1, double.NaN) };

            Assert.Equal(new[] { double.NaN, double.NaN }, StatisticalAnalysis.NormalizeValues(gaps, 100).Select(p => p.Value));
        }

        [Fact]
        public void TheWindowSlidesAndMissingValuesPassThrough()
        {
            var x = new[] { 0d, 1, 2, 3, 4, 5 };
            var y = new[] { 1d, 2, 3, double.NaN, 5, 6 };

            var result = GraphStatistics.CalculateMovingMetrics(x, y, 2);

            // Each average takes the point and its neighbours and skips NaN. So x = 1 averages 1,
            // 2, 3 to 2, x = 2 averages 2 and 3 to 2.5, and x = 4 averages 5 and 6 to 5.5. The NaN
            // at x = 3 stays NaN.
            Assert.Equal(new[] { 1.5, 2, 2.5, double.NaN, 5.5, 5.5 }, result.MovingAverage);
            // A y array whose length differs from x gives null instead of a result.
            Assert.Null(GraphStatistics.CalculateMovingMetrics(x, new[] { 1d }, 2));
        }

        [Fact]
        public void SimplifyingNoPointsGivesNoPoints()
        {
            Assert.Empty(AlgorithmService.DouglasPeucker(new KeyValuePair<double, double>[0], 1));
        }
    }
}
