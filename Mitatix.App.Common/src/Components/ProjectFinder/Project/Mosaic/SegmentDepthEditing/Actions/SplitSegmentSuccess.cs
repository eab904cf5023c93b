/*
 * Message sent when a segment split succeeds. It carries the project, borehole and box ids
 * together with the resulting segment list. It shares SplitSegmentFailed's scope interfaces but
 * not IFailure, so handlers can pair the two by ids.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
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
    /// Occurs when a line split to create new segment succeeds.
    /// </summary>
    public class SplitSegmentSuccess : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public const string Type = "SplitSegmentSuccess";
        public string ProjectId { get; }
        /// <summary>
        /// The list is stored by reference, not copied, so later changes the sender makes to it are
        /// visible through this message.
        /// </summary>
        public List<EditableSegment> Segments { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }

        /// <summary>
        /// Takes the same id parameters in the same order as SplitSegmentFailed, with the segment
        /// list in place of the exception.
        /// </summary>
        public SplitSegmentSuccess(string projectId, string boreholeId, string boxId, List<EditableSegment> segments) : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segments = segments;
        }
    }
}
