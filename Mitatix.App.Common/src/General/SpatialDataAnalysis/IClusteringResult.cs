/*
 * An array of cluster assignments, plus whether clustering succeeded.
 */
namespace Mitatix.App.Common.General.SpatialDataAnalysis
{
    public interface IClusteringResult
    {
        int[] Clustering { get; set; }
        bool Success { get; set; }
    }
}
