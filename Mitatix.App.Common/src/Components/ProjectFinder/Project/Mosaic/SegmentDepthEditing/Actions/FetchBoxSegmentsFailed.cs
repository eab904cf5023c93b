/*
 * Message that FetchBoxSegments dispatches when the read model request for a box's segments
 * throws, carrying the project, borehole and box ids and the caught exception.
 */
using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    /// <summary>
    /// Unlike DeleteSegmentFailed, this message is not marked IFailure, though it carries an
    /// Exception in the same way.
    /// </summary>
    public class FetchBoxSegmentsFailed : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "FetchBoxSegmentsFailed";

        public FetchBoxSegmentsFailed(string projectId, string boreholeId, string boxId, Exception exception)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Exception = exception;
        }

        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string BoxId { get; }
        public Exception Exception { get; }
    }
}
