using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.Components.BoundaryData
{
    public static class CrossReportDisplayItemExtensions
    {
        /// <summary>
        /// The first zone whose range holds the depth, edges included; null when none does.
        /// </summary>
        public static CrossReportDisplayItem GetBoundaryAtDepth(this IEnumerable<CrossReportDisplayItem> boundaries, double depth)
        {
            return boundaries.FirstOrDefault(x => x.From <= depth && x.To >= depth);
        }
    }
}
