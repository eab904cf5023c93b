/*
 * Message that DeleteSegmentAction dispatches before it reads state, naming the project, borehole
 * and box whose segment list is about to change; it carries no segment id.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Marked box-specific and depth-editing but, unlike DeleteSegmentSuccess, not
    /// IBoreholeSpecific.
    /// </summary>
    public class DeleteSegmentStarted : Message, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "DeleteSegmentStarted";

        public DeleteSegmentStarted(string projectId, string boreholeId, string boxId)
            : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }
    }
}
