/*
 * Carries one integer label array in a single settable property.
 */
namespace Mitatix.App.Common.Services.SpatialDataAnalysis
{
    public class HdbscanResult
    {
        public int[] Labels { get; set; }
    }
}
