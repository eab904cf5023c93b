namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    /// <summary>
    /// Marks a message that the segment depth editing state reduces.
    /// </summary>
    public interface ISegmentDepthEditingMessage
    {
    }
}
