/*
 * A clustering algorithm with selectable distance and initialization options. Cluster splits rows
 * of raw data into the requested number of clusters and returns the assignment with a success
 * flag.
 */
using Mitatix.App.Common.General.SpatialDataAnalysis.Normalization;
using Mitatix.App.Common.ViewModels;
using System.Collections.Generic;

namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    public interface IClusteringMethod
    {
        string Name { get; }
        string Description { get; }

        GenericEnumViewModel SelectedDistanceMethod { get; set; }
        IEnumerable<GenericEnumViewModel> DistanceMethods { get; }

        IEnumerable<GenericEnumViewModel> InitializationMethods { get; }
        GenericEnumViewModel SelectedInitializationMethod { get; set; }

        IClusteringResult Cluster(double[][] rawData, int numberOfClusters);
    }
}
