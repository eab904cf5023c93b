using Mitatix.App.Common.Services.SpatialDataAnalysis;
using Mitatix.App.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    /// <summary>
    /// Clustering using the KMeans method
    /// </summary>
    public class KMeansClustering : IClusteringMethod
    {
        /// <summary>
        /// The name to be displayed for the clustering method
        /// </summary>
        public string Name => "K-Means Clustering";

        /// <summary>
        /// The description for the clustering method
        /// </summary>
        public string Description => "K-Means is an \"isotropic\" clustering algorithm that works by randomly initializing the cluster means, and then iteratively updating the cluster means and reassigning the data points to the clusters until the cluster means converge.\n\r" +
            "Isotropic clustering methods are useful when the data has spherical clusters and the number of clusters is known beforehand.\n\r" +
            "These methods are also useful when the data has uniform density and the clusters are well-separated.";

        private GenericEnumViewModel<KMeansClusteringInitializationType> _initializationMethod;
        private GenericEnumViewModel<DistanceType> _selectedDistanceMethod;

        /// <summary>
        /// List of the distance functions to choose from when selecting distance method.
        /// </summary>
        public IEnumerable<GenericEnumViewModel> DistanceMethods { get; } = new List<GenericEnumViewModel>() {
            GenericEnumViewModel<DistanceType>.Create(DistanceType.EuclideanDistance),
            GenericEnumViewModel<DistanceType>.Create(DistanceType.ManhattanDistance)
        };

        /// <summary>
        /// List of the initialization methods to choose from when selecting initialization method.
        /// </summary>
        public IEnumerable<GenericEnumViewModel> InitializationMethods { get; } = new List<GenericEnumViewModel>() {
            GenericEnumViewModel<KMeansClusteringInitializationType>.Create(KMeansClusteringInitializationType.KMeansPlusPlus),
            GenericEnumViewModel<KMeansClusteringInitializationType>.Create(KMeansClusteringInitializationType.Random)
        };

        /// <summary>
        /// Initializes KMeans clustering
        /// </summary>
        public KMeansClustering()
        {
            SelectedInitializationMethod = InitializationMethods.First();
            SelectedDistanceMethod = DistanceMethods.First();
        }

        /// <summary>
        /// Gets or sets the selected initialization method.
        /// </summary>
        public GenericEnumViewModel SelectedInitializationMethod
        {
            get => _initializationMethod;
            set
            {
                if (value == null) return;
                // A hard cast, unlike the distance setter, so a value of the wrong enum type
                // throws here instead of becoming null.
                _initializationMethod = (GenericEnumViewModel<KMeansClusteringInitializationType>)value;
            }
        }

        /// <summary>
        /// Gets or sets the selected distance method.
        /// </summary>
        public GenericEnumViewModel SelectedDistanceMethod
        {
            get => _selectedDistanceMethod;
            set
            {
                if (value == null) return;
                _selectedDistanceMethod = value as GenericEnumViewModel<DistanceType>;
            }
        }

        /// <summary>
        /// Cluster the given rawData into the desired number of clusters.
        /// </summary>
        /// <param name="rawData"></param>
        /// <param name="numberOfClusters"></param>
        /// <returns></returns>
        public IClusteringResult Cluster(double[][] rawData, int numberOfClusters)
        {
            // Uses the current selections; both are set in the constructor and null assignments
            // are ignored.
            return Cluster(rawData, numberOfClusters, _selectedDistanceMethod.Value, _initializationMethod.Value);
        }

        /// <summary>
        /// Groups data into specified number of clusters
        /// </summary>
        /// <param name="rawData"> Data to be clusted</param>
        /// <param name="numClusters"></param>
        /// <param name="distanceType"></param>
        /// <param name="initializationType"></param>
        /// <returns></returns>
        public static IClusteringResult Cluster(double[][] rawData, int numClusters, DistanceType distanceType, KMeansClusteringInitializationType initializationType)
        {
            var data = rawData;

            // Both flags start true so the loop runs at least once.
            var clusteringChanged = true;
            var meansChanged = true;

            // Returns null for an unknown initialization type, which makes the next line throw.
            var results = InitializeClustering(data, numClusters, initializationType, distanceType);

            var clustering = results.Clustering;
            var means = results.Means;

            // Caps iterations at ten times the row count; 50 rows allow at most 500 passes.
            var maxCount = data.Length * 10; // Prevent endless looping.
            var ct = 0;

            // While cluster means and clustering have changed and count is ok.
            while (clusteringChanged && meansChanged && ct < maxCount)
            {
                ct++;
                meansChanged = UpdateMeans(data, clustering, means);
                clusteringChanged = UpdateClustering(data, clustering, means, distanceType);
            }

            // Success reports only whether the last means update found every cluster non-empty,
            // not whether the assignments converged.
            results.Success = meansChanged;

            return results;
        }

        /// <summary>
        /// Initializes the clustering using the given initialization type
        /// </summary>
        /// <param name="data"></param>
        /// <param name="numClusters"></param>
        /// <param name="initializationType"></param>
        /// <param name="distanceType"></param>
        /// <returns></returns>
        private static KMeansClusteringResult InitializeClustering(double[][] data, int numClusters, KMeansClusteringInitializationType initializationType, DistanceType distanceType)
        {
            // Seed comes from the low 16 bits of the clock, so runs are not reproducible and only
            // 65536 distinct seeds occur.
            var dateStamp = (int)DateTime.Now.Ticks & 0xFFFF;

            switch (initializationType)
            {
                case KMeansClusteringInitializationType.Random:
                    return SemiRandomInitialization(data, numClusters, dateStamp);

                case KMeansClusteringInitializationType.KMeansPlusPlus:
                    return KMeansPlusPlusInitialization(data, numClusters, dateStamp, distanceType);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Initializes the clusters randomly, while still trying to provide a good spread of initial cluster centers.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="numClusters"></param>
        /// <param name="randomSeed"></param>
        /// <returns></returns>
        private static KMeansClusteringResult SemiRandomInitialization(double[][] data, int numClusters, int randomSeed)
        {
            var numTuples = data.Length;
            var random = new Random(randomSeed);
            var clustering = new int[numTuples];

            // Requires at least numClusters rows; fewer makes clustering[i] go out of range.
            for (var i = 0; i < numClusters; ++i) // Make sure every cluster has at least one tuple.
            {
                clustering[i] = i;
            }

            for (var i = numClusters; i < clustering.Length; ++i)
            {
                clustering[i] = random.Next(0, numClusters); // Other assignments are random.
            }

            var kMeansClusteringResult = new KMeansClusteringResult
            {
                Clustering = clustering,
                Means = Allocate(numClusters, data[0].Length)
            };
            return kMeansClusteringResult;
        }

        /// <summary>
        /// Initializes the cluster centers using a more varied initialization method wherein cluster centers are greater spread across the data space.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="numClusters"></param>
        /// <param name="randomSeed"></param>
        /// <param name="distanceType"></param>
        /// <returns></returns>
        private static KMeansClusteringResult KMeansPlusPlusInitialization(double[][] data, int numClusters, int randomSeed, DistanceType distanceType)
        {
            var random = new Random(randomSeed);
            var means = new double[numClusters][];
            // The first centre is a copy of a random row, so later changes to the means leave the
            // input data untouched.
            means[0] = (double[])data[random.Next(data.Length)].Clone();
            var distances = new double[data.Length];

            // Each further centre is drawn with probability proportional to a row's distance from
            // its nearest existing centre.
            for (var i = 1; i < numClusters; i++)
            {
                var distanceSum = 0.0;
                for (var j = 0; j < data.Length; j++)
                {
                    // find the nearest
                    var nearest = Nearest(data[j], means, i, distanceType);
                    distances[j] = Distance(data[j], nearest, distanceType);   // note that might not be k
                    distanceSum += distances[j];
                }

                // Scales a uniform draw across the total distance to pick a row by weighted
                // roulette.
                var target = random.NextDouble() * distanceSum;

                var pointer = 0.0;
                var k = -1;

                // If all distances are zero, target is zero, the loop never runs, and row 0 is
                // chosen via Math.Max.
                while (pointer < target)
                {
                    k++;
                    pointer += distances[k];
                }
                means[i] = (double[])data[Math.Max(k, 0)].Clone();
            }

            var clustering = new int[data.Length];
            // Assignments are derived from the chosen centres, since the initial clustering array
            // is all zero.
            UpdateClustering(data, clustering, means, distanceType);

            var kMeansClusteringResult = new KMeansClusteringResult
            {
                Clustering = clustering,
                Means = means
            };
            return kMeansClusteringResult;
        }

        /// <summary>
        /// Finds the nearest mean for each point
        /// </summary>
        /// <param name="tuple"></param>
        /// <param name="means"></param>
        /// <param name="k"></param>
        /// <param name="distanceType"></param>
        /// <returns></returns>
        private static double[] Nearest(double[] tuple, double[][] means, int k, DistanceType distanceType)
        {
            double[] result = null;
            double minDistance = double.MaxValue;
            // Only the first k means are compared; with k of 0 this returns null.
            for (var i = 0; i < k; i++)
            {
                var dist = Distance(tuple, means[i], distanceType);
                if (dist < minDistance)
                {
                    minDistance = dist;
                    result = means[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Allocates space for the means based on given number of clusters and dimensions
        /// </summary>
        /// <param name="numClusters"></param>
        /// <param name="numColumns"></param>
        /// <returns></returns>
        private static double[][] Allocate(int numClusters, int numColumns)
        {
            var result = new double[numClusters][];
            for (var k = 0; k < numClusters; ++k)
            {
                result[k] = new double[numColumns];
            }
            return result;
        }

        /// <summary>
        /// Updates the means based on new cluster assignments
        /// </summary>
        /// <param name="data"></param>
        /// <param name="clustering"></param>
        /// <param name="means"></param>
        /// <returns></returns>
        private static bool UpdateMeans(double[][] data, int[] clustering, double[][] means)
        {
            var numClusters = means.Length;

            var clusterCounts = new int[numClusters];
            for (var i = 0; i < data.Length; ++i)
            {
                var cluster = clustering[i];
                // Labels must lie in 0..numClusters-1 or this index throws.
                clusterCounts[cluster]++;
            }

            // An empty cluster would divide by zero below, so the means are left unchanged and
            // false is returned.
            for (var k = 0; k < numClusters; ++k)
                if (clusterCounts[k] == 0)
                    return false;   // Bad clustering.  No change to means[][]

            // start with all 0.0's stored in means.
            for (var i = 0; i < means.Length; ++i)
                for (var j = 0; j < means[i].Length; ++j)
                    means[i][j] = 0.0;

            // Assumes each cluster has at least one tuple.
            for (var i = 0; i < data.Length; ++i)
            {
                var cluster = clustering[i];
                for (var j = 0; j < data[i].Length; ++j)
                {
                    means[cluster][j] += data[i][j]; // Accumulate.
                }
            }

            // Average.
            for (var i = 0; i < means.Length; ++i)
                for (var j = 0; j < means[i].Length; ++j)
                    means[i][j] /= clusterCounts[i];

            return true;
        }

        /// <summary>
        /// Updates the cluster assignments based on new means.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="clustering"></param>
        /// <param name="means"></param>
        /// <param name="distanceType"></param>
        /// <returns></returns>
        private static bool UpdateClustering(double[][] data, int[] clustering, double[][] means, DistanceType distanceType)
        {
            var numClusters = means.Length;
            var changed = false;

            var distances = new double[numClusters]; // Distances from a point to all means.
            var newClustering = new int[clustering.Length];
            // Works on a copy so the caller's assignments stay untouched if the new ones are
            // rejected.
            Array.Copy(clustering, newClustering, clustering.Length);

            for (var i = 0; i < data.Length; ++i) // Walk thru each data point.
            {
                for (var k = 0; k < numClusters; ++k)
                {
                    distances[k] = Distance(data[i], means[k], distanceType); // Compute distances.
                }

                var cluster = MinIndex(distances);

                if (cluster != newClustering[i]) // Assign to a different cluster?
                {
                    changed = true; // Yes, and so changed has been updated.
                    newClustering[i] = cluster;
                }
            }

            // With no reassignment the count check is skipped and the clustering is left as it
            // was.
            if (!changed)
                return false;

            // Check the clusters to make sure that we didn't bump
            // all of the members of any cluster - can happen...
            var clusterCounts = new int[numClusters];
            for (var i = 0; i < data.Length; ++i)
            {
                var cluster = newClustering[i];
                clusterCounts[cluster]++;
            }

            for (var k = 0; k < numClusters; ++k)
            {
                // A change that empties any cluster is rejected in full, keeping every mean backed
                // by at least one row.
                if (clusterCounts[k] == 0) // Bad clustering. No change to clustering[].
                    return false;
            }

            // If we've gotten this far the change to clustering is valid.
            Array.Copy(newClustering, clustering, newClustering.Length);

            return true;
        }

        /// <summary>
        /// Computes the distance between the tuple and mean using the given DistanceType
        /// </summary>
        /// <param name="tuple">The vector to compare</param>
        /// <param name="mean">The centroid of the cluster</param>
        /// <param name="distanceType">Type of distance function to use</param>
        /// <returns></returns>
        private static double Distance(double[] tuple, double[] mean, DistanceType distanceType)
        {
            switch (distanceType)
            {
                case DistanceType.ManhattanDistance:
                    return ManhattanDistance(tuple, mean);

                case DistanceType.EuclideanDistance:
                    return EuclideanDistance(tuple, mean);
            }
            // An unhandled distance type gives zero for every pair, which puts all rows in cluster
            // 0.
            return 0;
        }

        /// <summary>
        /// Computes the Manhattan distance between the tuple and mean, an avg
        /// of the absolute difference between the cluster mean and the tuple
        /// values. Larger values indicate that the tuple is far away from the
        /// mean and therefore not likely part of the cluster describby the mean.
        /// </summary>
        /// <param name="tuple"></param>
        /// <param name="mean"></param>
        /// <returns></returns>
        private static double ManhattanDistance(double[] tuple, double[] mean)
        {
            var sumAbsDiffs = 0.0;
            for (var j = 0; j < tuple.Length; ++j)
                sumAbsDiffs += Math.Abs(tuple[j] - mean[j]);
            return sumAbsDiffs;
        }

        /// <summary>
        /// Computes the Euclidean distance between the tuple and the mean, which is
        /// the square root of the sum of the squared differences  between the tuple
        /// and mean values. Larger values indicate that the tuple is likely not part
        /// of the cluster described by the mean
        /// </summary>
        /// <param name="tuple"></param>
        /// <param name="mean"></param>
        /// <returns></returns>
        private static double EuclideanDistance(double[] tuple, double[] mean)
        {
            var sumSquaredDiffs = 0.0;
            for (var j = 0; j < tuple.Length; ++j)
                sumSquaredDiffs += Math.Pow((tuple[j] - mean[j]), 2);
            return Math.Sqrt(sumSquaredDiffs);
        }

        /// <summary>
        /// Find min index
        /// </summary>
        /// <param name="distances"></param>
        /// <returns></returns>
        private static int MinIndex(double[] distances)
        {
            var indexOfMin = 0;
            var smallDist = distances[0];
            // Ties keep the lower index because only strictly smaller distances replace the
            // minimum.
            for (var k = 0; k < distances.Length; ++k)
            {
                if (distances[k] < smallDist)
                {
                    smallDist = distances[k];
                    indexOfMin = k;
                }
            }
            return indexOfMin;
        }
    }

    /// <summary>
    /// Class encapsulating the results of KMeans Clustering. Contains the clustering and centroids of each cluster
    /// </summary>
    public class KMeansClusteringResult : IClusteringResult
    {
        public int[] Clustering { get; set; }
        public double[][] Means { get; set; }
        public bool Success { get; set; }
    }
}
