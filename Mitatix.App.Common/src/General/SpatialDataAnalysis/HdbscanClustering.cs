using Mitatix.App.Common.Services.SpatialDataAnalysis;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Platform;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    /// <summary>
    /// Clustering using the Hdbscan method
    /// </summary>
    public class HdbscanClustering : IClusteringMethod
    {
        /// <summary>
        /// The name to be displayed for the clustering method
        /// </summary>
        public string Name => "HDBSCAN";

        /// <summary>
        /// The description for the clustering method
        /// </summary>
        public string Description => "HDBSCAN (Hierarchical Density-Based Spatial Clustering of Applications with Noise) is a density-based clustering algorithm adept at identifying clusters of varying shapes and sizes in high-dimensional data.\r\n" +
                                     "When using HDBSCAN, it's vital to select an appropriate distance metric such as Euclidean Distance or Cosine Similarity.\r\n" +
                                     "Euclidean Distance is ideal for capturing overall similarity or dissimilarity between data points, while Cosine Similarity excels in comparing data points with different scales or intensity ranges, focusing more on their relative distributions.\r\n" +
                                     "Experimenting with both metrics and evaluating clustering results aids in determining the most suitable approach for specific analysis goals.";

        /// <summary>
        /// The service responsible for retrieving the clustering result for a given data set.
        ///</summary>
        private IHdbscanClusteringService hdbscanClusteringService;


        /// <summary>
        /// List of the distance functions to choose from when selecting distance method.
        /// </summary>
        public IEnumerable<GenericEnumViewModel> DistanceMethods { get; } = new List<GenericEnumViewModel>() {
            GenericEnumViewModel<HdbscanDistanceFunction>.Create(HdbscanDistanceFunction.EuclideanDistance),
            GenericEnumViewModel<HdbscanDistanceFunction>.Create(HdbscanDistanceFunction.CosineSimilarity),
            GenericEnumViewModel<HdbscanDistanceFunction>.Create(HdbscanDistanceFunction.ManhattanDistance),
            GenericEnumViewModel<HdbscanDistanceFunction>.Create(HdbscanDistanceFunction.PearsonCorrelation),
            GenericEnumViewModel<HdbscanDistanceFunction>.Create(HdbscanDistanceFunction.SupremumDistance)
        };

        /// <summary>
        /// List of the initialization methods to choose from when selecting initialization method.
        /// </summary>
        public IEnumerable<GenericEnumViewModel> InitializationMethods { get; } = new List<GenericEnumViewModel>() {
            GenericEnumViewModel<HdbscanInitializationMethod>.Create(HdbscanInitializationMethod.KNN)
        };

        /// <summary>
        /// Typed backing fields let Cluster read .Value without casting each time.
        /// </summary>
        private GenericEnumViewModel<HdbscanDistanceFunction> _selectedDistanceMethod;
        private GenericEnumViewModel<HdbscanInitializationMethod> _selectedInitializationMethod;

        /// <summary>
        /// Initializes HDBSCAN clustering
        /// </summary>
        public HdbscanClustering()
        {
            // Resolved from the MvvmCross container, so the service must be registered before this
            // constructor runs.
            hdbscanClusteringService = Mvx.Resolve<IHdbscanClusteringService>();
            // Defaults to the first list entries so Cluster never sees an unselected method after
            // construction.
            SelectedInitializationMethod = InitializationMethods.First();
            SelectedDistanceMethod = DistanceMethods.First();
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
                // A value of another enum type becomes null through "as", and Cluster will then
                // throw on .Value.
                _selectedDistanceMethod = value as GenericEnumViewModel<HdbscanDistanceFunction>;
            }
        }

        /// <summary>
        /// Gets or sets the selected initialization method.
        /// </summary>
        public GenericEnumViewModel SelectedInitializationMethod
        {
            get => _selectedInitializationMethod;
            set
            {
                if (value == null) return;
                _selectedInitializationMethod = value as GenericEnumViewModel<HdbscanInitializationMethod>;
            }
        }

        /// <summary>
        /// Cluster the given rawData into the desired number of clusters.
        /// </summary>
        /// <param name="dataset">The data to be clustered.</param>
        /// <param name="numberOfClusters">The desired number of clusters.</param>
        /// <returns></returns>
        public IClusteringResult Cluster(double[][] dataset, int numberOfClusters)
        {
            // Integer division comes first, then the 10% factor, then truncation: 1000 rows and 5
            // clusters give (1000 / 5) * 0.1 = 20, while 40 rows and 5 clusters give 8 * 0.1 =
            // 0.8, truncated to 0.
            var result = hdbscanClusteringService.Run(dataset, minPoints: (int)((dataset.Length / numberOfClusters) * 0.1), minClusterSize: numberOfClusters, cacheDistance: true, maxDegreeOfParallelism: 1, distanceFunction: _selectedDistanceMethod.Value, initializationMethod: _selectedInitializationMethod.Value);

            // Success is always true here; the labels come straight from the service.
            return new HdbscanClusteringResult
            {
                Clustering = result.Labels,
                Success = true
            };
        }

        /// <summary>
        /// A class that contains the results of created from a HDBSCAN clustering method.
        /// </summary>
        private class HdbscanClusteringResult : IClusteringResult
        {
            public int[] Clustering { get; set; }
            public bool Success { get; set; }
        }
    }
}
