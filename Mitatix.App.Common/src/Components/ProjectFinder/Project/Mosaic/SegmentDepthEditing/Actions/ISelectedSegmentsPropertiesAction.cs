/*
 * An action bound to one editable segment, carried out by calling Run.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public interface ISelectedSegmentsPropertiesAction
    {
        IEditableSegment Segment { get; }
        void Run();
    }
}
