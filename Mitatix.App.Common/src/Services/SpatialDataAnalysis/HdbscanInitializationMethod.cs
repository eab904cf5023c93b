/*
 * Initialization choices for HDBSCAN. KNN is the only member, so it is value 0.
 */
namespace Mitatix.App.Common.Services.SpatialDataAnalysis
{
    public enum HdbscanInitializationMethod
    {
        KNN
    }
}
