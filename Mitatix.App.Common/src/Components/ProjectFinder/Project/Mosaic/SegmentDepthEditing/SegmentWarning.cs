namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    /// <summary>
    /// Warnings only flag edits for the user, unlike SegmentError.
    /// </summary>
    public enum SegmentWarning
    {
        /// <summary>
        /// The Segment has a distance between the To and From that is less
        /// than the dot to dot distance of the Report
        /// </summary>
        PixelSize,

        /// <summary>
        /// There are Segments that are being edited concurrently that have a distance between
        /// the To and From that is less than the dot to dot distance of the Report
        /// </summary>
        ConcurrentPixelSize,

        /// <summary>
        /// An error that occurs during editing if there is no area being represented by a given Segment.
        /// </summary>
        ZeroArea
    }
}
