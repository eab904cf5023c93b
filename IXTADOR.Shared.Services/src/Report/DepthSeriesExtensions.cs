/*
 * Estimates how many points of a series fall in a depth window, returning zero for a null series
 * or no items.
 */
using IXTADOR.Shared.Services.Report;

namespace IXTADOR.Shared.Services.Report
{
    public static class DepthSeriesExtensions
    {
        public static int VisibleDataPointCount(this DepthSeries depthSeries, double start, double end)
        {
            if (depthSeries?.ItemsGapsAsNaN == null)
            {
                return 0;
            }

            var items = depthSeries.ItemsGapsAsNaN;

            if (items.Count == 0)
            {
                return 0;
            }

            if (items.Count == 1)
            {
                return items[0].Key >= start && items[0].Key <= end ? 1 : 0;
            }

            // Scales the item count by the window width over the first-to-last key span, then
            // truncates. Example: 101 items spanning 0–100 and a window of 20–30 give 101·10/100 =
            // 10.1, so 10.
            return (int)(items.Count * (end - start) / (items[items.Count - 1].Key - items[0].Key));
        }
    }
}
