/*
 * Defines three payload-only messages for the segment depth editing flow. Each one passes its Type
 * constant to the Message base and exposes only the identifiers given to its constructor, so a
 * receiver can tell which project, borehole or box it concerns.
 */
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    /// <summary>
    /// Unlike the other two messages here, it carries no identifiers, so it names no project,
    /// borehole or box.
    /// </summary>
    public class CompleteSegmentDepthEditing : Message
    {
        public const string Type = "CompleteSegmentDepthEditing";

        public CompleteSegmentDepthEditing() : base(Type)
        {
        }
    }

    public class SelectSegmentDepthEditing : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "SelectSegmentDepthEditing";

        public string BoreholeId { get; }
        public string ProjectId { get; }

        public SelectSegmentDepthEditing(string projectId, string boreholeId)
            : base(Type)
        {
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }
    }

    /// <summary>
    /// Scoped to a single box as well as to the borehole and project.
    /// </summary>
    public class CancelSegmentDepthEditing : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "CancelSegmentDepthEditing";

        public CancelSegmentDepthEditing(string projectId, string boreholeId, string boxId)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }
    }
}
