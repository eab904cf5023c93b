/*
 * First message of every FetchBoxSegments run, dispatched before the freshness check; unless
 * reading state throws, it is followed by Done, Success or Failed for the same project, borehole
 * and box ids.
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
    /// It is dispatched even when the fetch ends at once because the segments are fresh.
    /// </summary>
    public class FetchBoxSegmentsStarted : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "FetchBoxSegmentsStarted";

        public FetchBoxSegmentsStarted(string projectId, string boreholeId, string boxId)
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
