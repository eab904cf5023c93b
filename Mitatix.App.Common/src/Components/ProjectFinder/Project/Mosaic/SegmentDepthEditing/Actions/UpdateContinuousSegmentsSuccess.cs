/*
 * Message reporting that continuous segments were updated for a borehole. It carries the project
 * and borehole ids and a timestamp taken at construction.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Declares IBoxSpecific, which BoxId satisfies, alongside the borehole, project and segment
    /// depth editing interfaces.
    /// </summary>
    public class UpdateContinuousSegmentsSuccess : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public UpdateContinuousSegmentsSuccess(string projectId, string boreholeId) : base(Type)
        {
            ProjectId = projectId;
            // Local time at construction; the caller cannot supply it.
            Update = DateTime.Now;
            BoreholeId = boreholeId;
        }
        
        public const string Type = "UpdateContinuousSegmentsSuccess";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        /// <summary>
        /// No constructor assigns BoxId or Segment, so both read as null on every instance.
        /// </summary>
        public string BoxId { get; }
        public IEditableSegment Segment { get; }
        public DateTime Update { get; }
    }
}
