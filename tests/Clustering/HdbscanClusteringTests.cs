using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.General.SpatialDataAnalysis;
using Mitatix.App.Common.General.SpatialDataAnalysis.Normalization;
using Mitatix.App.Common.Services.SpatialDataAnalysis;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Clustering
{
    public class HdbscanClusteringTests
    {
        public HdbscanClusteringTests()
        {
            // What MitatixMvxApp's scan of the "Service" classes registers.
            Mvx.LazyConstructAndRegisterSingleton<IHdbscanClusteringService, HdbscanClusteringService>();
        }

        [Fact]
        public void SeparatedBlobsGetDistinctLabelsAndLonePointsAreNoise()
        {
            var random = new Random(7);
            var centres = new[] { new[] { 0.0, 0.0 }, new[] { 10.0, 0.0 }, new[] { 0.0, 10.0 } };
            // Each blob: a 4 x 5 grid of spacing 0.1, a little jittered.
            var data = centres.SelectMany(c => Enumerable.Range(0, 20).Select(i => new[]
            {
                c[0] + 0.1 * (i % 5) + 0.01 * random.NextDouble(),
                c[1] + 0.1 * (i / 5) + 0.01 * random.NextDouble()
            })).Concat(new[] { new[] { 30.0, 30.0 }, new[] { -20.0, 25.0 } }).ToArray();

            // 62 rows, 3 clusters: minPoints (62 / 3) * 0.1 = 2, minClusterSize 3.
            var labels = new HdbscanClustering().Cluster(data, 3).Clustering;

            var blobLabels = Enumerable.Range(0, 3).Select(b => labels.Skip(20 * b).Take(20).Distinct().Single()).ToArray();
            Assert.Equal(new[] { 1, 2, 3 }, blobLabels.OrderBy(l => l));
            Assert.Equal(new[] { 0, 0 }, labels.Skip(60));
        }

        /// <summary>
        /// Rescaled first, as the cluster report's settings do, a feature that is the same in every
        /// row leaves the other features to tell two blobs apart.
        /// </summary>
        [Fact]
        public void AFeatureTheSameInEveryRowLeavesTheOthersToDecideOnceRescaled()
        {
            var data = new[] { 0.0, 10.0 }.SelectMany(c => Enumerable.Range(0, 20).Select(i => new[]
            {
                c + 0.1 * (i % 5), c + 0.1 * (i / 5), 3.0
            })).ToArray();

            var labels = new HdbscanClustering().Cluster(new MinMaxNormalization().Normalize(data), 2).Clustering;

            var blobLabels = new[] { labels.Take(20).Distinct().Single(), labels.Skip(20).Distinct().Single() };
            Assert.Equal(new[] { 1, 2 }, blobLabels.OrderBy(l => l));
        }

        /// <summary>
        /// Two groups of directions (10..19 and 70..79 degrees) at magnitudes from 1 to 19; shifted
        /// adds a third coordinate's worth of offset (x + c, y + c, c) that differs per point.
        /// </summary>
        [Theory]
        [InlineData(HdbscanDistanceFunction.CosineSimilarity, false, true)]    // direction, not magnitude
        [InlineData(HdbscanDistanceFunction.PearsonCorrelation, true, true)]   // shape, not offset or scale
        [InlineData(HdbscanDistanceFunction.CosineSimilarity, true, false)]    // an offset turns the direction
        [InlineData(HdbscanDistanceFunction.EuclideanDistance, false, false)]  // near the origin the groups touch
        public void TheDistanceFunctionDecidesWhatIsAlike(HdbscanDistanceFunction distanceFunction, bool shifted, bool groupedByDirection)
        {
            var data = new List<double[]>();
            foreach (var start in new[] { 10, 70 })
                for (var i = 0; i < 10; i++)
                {
                    var angle = (start + i) * Math.PI / 180;
                    var magnitude = 1 + 2 * (i * 7 % 10);
                    var offset = shifted ? 5 * ((i * 3 % 10) - 5) : 0;
                    data.Add(new[] { magnitude * Math.Cos(angle) + offset, magnitude * Math.Sin(angle) + offset, offset });
                }
            var clustering = new HdbscanClustering();
            clustering.SelectedDistanceMethod = clustering.DistanceMethods.Cast<GenericEnumViewModel<HdbscanDistanceFunction>>().Single(m => m.Value == distanceFunction);

            var labels = clustering.Cluster(data.ToArray(), 2).Clustering;

            var first = labels.Take(10).Distinct().ToArray();
            var second = labels.Skip(10).Distinct().ToArray();
            var grouped = first.Length == 1 && second.Length == 1 && first[0] != 0 && second[0] != 0 && first[0] != second[0];
            Assert.Equal(groupedByDirection, grouped);
        }
    }
}
