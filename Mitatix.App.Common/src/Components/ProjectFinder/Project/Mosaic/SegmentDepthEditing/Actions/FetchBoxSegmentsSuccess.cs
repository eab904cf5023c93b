/*
 * Message carrying the segments that the read model returned for a box, along with the project,
 * borehole and box ids they belong to.
 */
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class FetchBoxSegmentsSuccess : Message, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "FetchBoxSegmentsSuccess";

        /// <summary>
        /// dateModified defaults to null, and FetchBoxSegments does not supply it, so messages from
        /// that action have a null DateModified.
        /// </summary>
        public FetchBoxSegmentsSuccess(string projectId, string boreholeId, string boxId, IEnumerable<ISegment> segments, DateTime? dateModified = null)
            : base(Type)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
            Segments = segments;
            DateModified = dateModified;
        }

        public string ProjectId { get; }
        public string BoxId { get; }
        public string BoreholeId { get; }

        /// <summary>
        /// The sequence is stored as received, without being copied into a list.
        /// </summary>
        public IEnumerable<ISegment> Segments { get; }
        public DateTime? DateModified { get; }
    }
}
