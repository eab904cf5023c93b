/*
 * Passes every point row and chip row straight to one DepthSeries, with no gap handling, and runs
 * the series' own Build before handing it back.
 */
using IXTADOR.Shared.Services.Report.Containers;

namespace IXTADOR.Shared.Services.Report
{
    public class DefaultSeriesBuilder : ISeriesBuilder
    {
        private readonly DepthSeries _mineralSeries;

        public DefaultSeriesBuilder(string seriesName, bool zeroIsNull, double missingDepthValue = DepthSeries.DefaultNullSeriesValueIndicator)
        {
            _mineralSeries = new DepthSeries(seriesName, zeroIsNull, missingDepthValue);
        }

        public void AddRow(double depth, double value)
        {
            _mineralSeries.Add(depth, value);
        }

        public void AddChipRow(double depth, double value, double? fromDepth, double? toDepth)
        {
            _mineralSeries.AddChipToSeries(depth, value, fromDepth, toDepth);
        }

        /// <summary>
        /// Calls DepthSeries.Build before returning the series, which the other builders here do
        /// not do.
        /// </summary>
        public DepthSeries Build()
        {
            _mineralSeries.Build();
            return _mineralSeries;
        }

        /// <summary>
        /// Empty, so a caller's depth difference has no effect on this builder.
        /// </summary>
        public void OverrideDepthDifference(double depthDifference)
        {

        }
    }
}
