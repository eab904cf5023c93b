/*
 * Pairs the x-axis range with the series' absolute value range.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    public class GraphTypeRanges
    {
        public ReportRange XRange { get; set; }
        public ReportRange SeriesAbsoluteRange { get; set; }
    }
}
