/*
 * Fixed pairing of an editable segment with the project, borehole and box ids that locate it, all
 * set once in the constructor.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SelectedSegment
    {
        public IEditableSegment Segment { get; }
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }

        public SelectedSegment(string projectId, string boreholeId, string boxId, IEditableSegment segment)
        {
            Segment = segment;
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }
    }
}
