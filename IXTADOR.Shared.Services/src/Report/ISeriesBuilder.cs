/*
 * Takes depth-value rows, plain or with optional chip depth bounds, then turns them into a
 * DepthSeries when Build is called.
 */
namespace IXTADOR.Shared.Services.Report
{
    public interface ISeriesBuilder
    {
        void AddRow(double depth, double value);

        void AddChipRow(double depth, double value, double? fromDepth, double? toDepth);

        void OverrideDepthDifference(double depthDifference);

        DepthSeries Build();
    }
}
