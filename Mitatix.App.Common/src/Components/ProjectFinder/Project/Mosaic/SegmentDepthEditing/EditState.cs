namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    /// <summary>
    /// The EditState to identify the types of changes made to a given Segment identified
    ///  as being Updated, or Deleted.
    /// </summary>
    public enum EditState
    {
        /// <summary>
        /// Default value.
        /// </summary>
        Unedited,

        /// <summary>
        /// The Segment is Updated in the database.
        /// </summary>
        Changed,

        /// <summary>
        /// The Segment is new to the database.
        /// </summary>
        New,

        /// <summary>
        /// The Segment is deleted from the database.
        /// </summary>
        Deleted
    }
}
