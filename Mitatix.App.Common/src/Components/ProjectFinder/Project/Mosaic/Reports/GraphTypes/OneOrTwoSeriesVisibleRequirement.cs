/*
 * Met when the report is null, or when the visible series of the report and its linked report
 * total at most two, zero included.
 */
using System.Linq;

using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class OneOrTwoSeriesVisibleRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return true;

            return (depthReport.LinkedReport?.VisibleSeries?.Count() ?? 0) + (depthReport.VisibleSeries?.Count() ?? 0) <= 2;
        }
    }
}
