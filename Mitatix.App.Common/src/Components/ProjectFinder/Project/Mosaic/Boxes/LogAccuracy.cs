namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    /// <summary>
    /// Depth tolerances for boundary logs.
    /// </summary>
    public static class LogAccuracy
    {
        /// <summary>
        /// Boundary lines closer than this (in depth units) count as one line.
        /// </summary>
        public const double MINBOUNDARYLOGDEPTH = 0.001;
    }
}
