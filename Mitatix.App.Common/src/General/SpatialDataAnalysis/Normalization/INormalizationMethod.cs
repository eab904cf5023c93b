/*
 * A named normalization that maps a jagged array of rows to a normalized jagged array.
 */
namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    public interface INormalizationMethod
    {
        string Name { get; }
        string Description { get; }
        double[][] Normalize(double[][] items);
    }
}
