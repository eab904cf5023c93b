/*
 * Met only when the visible series of the report and of its linked report add up to exactly one. A
 * missing report or list counts as zero.
 */
using System.Linq;

using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class SingleSeriesVisibleRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return (depthReport.LinkedReport?.VisibleSeries?.Count() ?? 0) + (depthReport.VisibleSeries?.Count() ?? 0) == 1;
        }
    }
}
