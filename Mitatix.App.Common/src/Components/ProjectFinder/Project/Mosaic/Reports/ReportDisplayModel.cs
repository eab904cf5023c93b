/*
 * Pairs a depth report with its display type; the report is fixed at construction, while the
 * display type stays settable.
 */
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportDisplayModel
    {
        public ReportDisplayModel(DefaultDepthReport depthReport, ReportDisplayType displayType)
        {
            Report = depthReport;
            DisplayType = displayType;
        }

        public ReportDisplayType DisplayType { get; set; }

        public DefaultDepthReport Report { get; }

        /// <summary>
        /// Not set by the constructor, so it holds the enum's default value until assigned.
        /// </summary>
        public ReportType LinkedReportType { get; set; }
    }
}
