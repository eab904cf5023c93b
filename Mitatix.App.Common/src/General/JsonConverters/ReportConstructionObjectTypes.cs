/*
 * Report construction type discriminators for JSON, written as literal strings rather than
 * constant names.
 */
namespace Mitatix.App.Common.General.JsonConverters
{
    public static class ReportConstructionObjectTypes
    {
        public const string Cluster = "ClusterReportConstruction";
        public const string ThreeBand = "ThreeBandReportConstruction";
        public const string RangeHeatmap = "RangeHeatmapReportConstruction";
    }
}
