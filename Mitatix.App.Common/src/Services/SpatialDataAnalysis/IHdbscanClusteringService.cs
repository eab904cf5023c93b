/*
 * Runs HDBSCAN on a jagged-array dataset with the chosen size limits, caching, parallelism,
 * distance and initialization, and returns an HdbscanResult.
 */
namespace Mitatix.App.Common.Services.SpatialDataAnalysis
{
    public interface IHdbscanClusteringService
    {
        HdbscanResult Run(double[][] dataset, int minPoints, int minClusterSize, bool cacheDistance, int maxDegreeOfParallelism, HdbscanDistanceFunction distanceFunction, HdbscanInitializationMethod initializationMethod);
    }
}
