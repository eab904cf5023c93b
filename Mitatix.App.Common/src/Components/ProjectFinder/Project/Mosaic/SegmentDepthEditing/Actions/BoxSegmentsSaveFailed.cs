/*
 * Defines an immutable message reporting that saving a box's segments failed, identified by
 * project, borehole and box and carrying the exception that caused it. Its Type constant is handed
 * to the Message base constructor, and it also carries the borehole, box and segment-depth-editing
 * message interfaces.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Reports that a box save failed at any step, from filtering through the final rebuild.
    /// </summary>
    public class BoxSegmentsSaveFailed :
        Message,
        IBoreholeSpecific,
        IBoxSpecific,
        ISegmentDepthEditingMessage
    {
        /// <summary>
        /// nameof makes this string follow the class name, so renaming the class changes the value
        /// passed to the base.
        /// </summary>
        public const string Type = nameof(BoxSegmentsSaveFailed);

        public string ProjectId { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public Exception Exception  { get; }

        public BoxSegmentsSaveFailed(
            string projectId,
            string boreholeId,
            string boxId,
            Exception exception) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Exception = exception;
        }
    }
}
