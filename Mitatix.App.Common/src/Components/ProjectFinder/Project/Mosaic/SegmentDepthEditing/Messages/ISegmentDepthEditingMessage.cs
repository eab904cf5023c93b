using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    /// <summary>
    /// Marks a message that the segment depth editing state reduces; the reducer files it under
    /// its project.
    /// </summary>
    public interface ISegmentDepthEditingMessage : IProjectSpecific
    {
    }
}
