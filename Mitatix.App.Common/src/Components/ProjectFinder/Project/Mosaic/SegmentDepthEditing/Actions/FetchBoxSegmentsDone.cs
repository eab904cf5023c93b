/*
 * Message that FetchBoxSegments dispatches instead of Success when the box's segments in state are
 * already fresh, so no request was made; it holds only the project, borehole and box ids.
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
    /// Every fetch that passes the freshness check ends with this message rather than with Success
    /// or Failed.
    /// </summary>
    public class FetchBoxSegmentsDone : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "FetchBoxSegmentsDone";

        public FetchBoxSegmentsDone(string projectId, string boreholeId, string boxId)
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
