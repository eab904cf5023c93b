/*
 * Classifies a constructed report by comparing its construction's ObjectType string to fixed
 * names.
 */
namespace Mitatix.App.Common.Components.ReportManagement
{
    public static class ConstructedReportExtensions
    {
        public static bool IsRgbReport(this ConstructedReport report)
        {
            // A null report or construction yields false, since the null result never equals the
            // string.
            return report?.Construction?.ObjectType == "ThreeBandReportConstruction";
        }

        public static bool IsRangeHeatmapReport(this ConstructedReport report)
        {
            return report?.Construction?.ObjectType == "RangeHeatmapReportConstruction";
        }

        public static bool IsClusterReport(this ConstructedReport report)
        {
            return report?.Construction?.ObjectType == "ClusterReportConstruction";
        }
    }
}
