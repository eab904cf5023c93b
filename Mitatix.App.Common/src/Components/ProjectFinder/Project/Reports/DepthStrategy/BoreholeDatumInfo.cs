/*
 * Plain holder for a borehole's datum depth and the depths either side of it.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy
{
    public class BoreholeDatumInfo
    {
        public double DatumDepth { get; set; }
        public double DepthBeforeDatum { get; set; }
        public double DepthAfterDatum { get; set; }
    }
}
