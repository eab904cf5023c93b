/*
 * Met when at least one of the report's own visible series is selected. The linked report is not
 * checked, and a null report or list fails.
 */
using System.Linq;

using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class SelectedSeriesRequirement : IReportRequirement
    {
        public bool IsMet(DefaultDepthReport depthReport)
        {
            if (depthReport == null) return false;

            return depthReport.VisibleSeries?.FirstOrDefault(x => x.IsSelected) != null;
        }
    }
}
