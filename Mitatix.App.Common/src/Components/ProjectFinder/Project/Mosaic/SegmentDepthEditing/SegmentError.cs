namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    /// <summary>
    /// The type of error for a given Segment.
    /// </summary>
    public enum SegmentError
    {
        /// <summary>
        /// A condition where both Segments have a From and To where
        /// the From is less than the To of the other.
        /// </summary>
        DepthOverlap,

        /// <summary>
        /// One segment lies wholly inside another.
        /// </summary>
        Encapsulated
    }
}
