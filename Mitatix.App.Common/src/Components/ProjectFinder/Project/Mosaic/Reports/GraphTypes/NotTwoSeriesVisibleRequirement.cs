/*
 * Met when the visible series of the report and its linked report total anything but two, zero
 * included. A null report is not met.
 */
using System.Linq;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class NotTwoSeriesVisibleRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return (depthReport.LinkedReport?.VisibleSeries?.Count() ?? 0) + (depthReport.VisibleSeries?.Count() ?? 0) != 2;
        }
    }
}
