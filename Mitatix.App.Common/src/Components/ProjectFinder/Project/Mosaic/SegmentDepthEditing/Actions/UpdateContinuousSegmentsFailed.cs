/*
 * Message reporting that a continuous-segments update for a borehole failed. It carries the
 * project and borehole ids, the exception and a timestamp.
 */
using Mitatix.App.Common.Redux;
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Besides the project and borehole interfaces, it is marked as a segment depth editing
    /// message.
    /// </summary>
    public class UpdateContinuousSegmentsFailed : Message, IBoreholeSpecific, ISegmentDepthEditingMessage, IProjectSpecific
    {
        public UpdateContinuousSegmentsFailed(string projectId, string boreholeId, Exception exception) : base(Type)
        {
            ProjectId = projectId;
            // Stamped with local time when the message is constructed, not with a time supplied by
            // the caller.
            Update = DateTime.Now;
            BoreholeId = boreholeId;
            Exception = exception;
        }

        public const string Type = "UpdateContinuousSegmentsFailed";

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public DateTime Update { get; }
        public Exception Exception { get; }
    }
}
