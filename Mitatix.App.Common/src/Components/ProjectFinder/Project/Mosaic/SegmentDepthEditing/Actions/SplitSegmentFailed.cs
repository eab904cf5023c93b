/*
 * Message sent when splitting a segment fails. It carries the project, borehole and box ids plus
 * the caught exception. Through IFailure and the id interfaces, handlers can route it by scope and
 * treat it as an error.
 */
using System;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Occurs when a line split to create new segment fails.
    /// </summary>
    public class SplitSegmentFailed : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage, IProjectSpecific, IFailure
    {
        /// <summary>
        /// This string is passed to the Message base and names the message type; it must stay
        /// distinct from SplitSegmentSuccess.Type.
        /// </summary>
        public const string Type = "SplitSegmentFailed";
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Exception Exception { get; }

        /// <summary>
        /// The parameters come in the order project, borehole, box, exception. The body assigns
        /// them by name, so the order of assignments does not matter.
        /// </summary>
        public SplitSegmentFailed(string projectId, string boreholeId, string boxId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
            Exception = exception;
        }
    }
}
