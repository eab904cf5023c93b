namespace Mitatix.App.Common.General.Layout
{
    /// <summary>
    /// Layout modes for lists.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Fits as many columns as it could horizontally
        /// </summary>
        WrappedList,

        /// <summary>
        /// Shows one column with more detailed information
        /// </summary>
        DetailsView
    }
}
