/*
 * Met only when the report is not null and its Heatmap flag is set.
 */
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class IsHeatmapRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return depthReport.Heatmap;
        }
    }
}
