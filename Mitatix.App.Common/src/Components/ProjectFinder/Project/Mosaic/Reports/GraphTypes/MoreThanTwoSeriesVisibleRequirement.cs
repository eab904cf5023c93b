/*
 * Adds the visible series of the report and of its linked report, counting a missing report or
 * list as zero. Met when the total is above two.
 */
using System.Linq;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class MoreThanTwoSeriesVisibleRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return (depthReport.LinkedReport?.VisibleSeries?.Count() ?? 0) + (depthReport.VisibleSeries?.Count() ?? 0) > 2;
        }
    }
}
