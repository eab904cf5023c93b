using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Sent when a borehole lock has been obtained.
    /// </summary>
    public interface IBoreholeLockRetrievalSuccess : IBoreholeSpecific
    {
    }
}
