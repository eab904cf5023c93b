/*
 * Carries the result of a successful segment save for one box, identified by project, borehole and
 * box id. SaveSegments builds it with the box's segment list after deletes, creates and updates
 * have been applied. That list arrives as a deferred OrderBy sequence, so the sort by StartDepth
 * plus EndDepth is evaluated again each time Segments is enumerated.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions
{
    public class BoxSegmentsSaveSuccess :
        Message,
        IBoreholeSpecific,
        IBoxSpecific,
        ISegmentDepthEditingMessage
    {
        /// <summary>
        /// Passed to the Message base constructor as the message type name; nameof keeps it equal
        /// to the class name.
        /// </summary>
        public const string Type = nameof(BoxSegmentsSaveSuccess);

        public string ProjectId { get; }

        public IEnumerable<ISegment> Segments { get; }

        public string BoreholeId { get; }

        public string BoxId { get; }

        public BoxSegmentsSaveSuccess(
            string projectId,
            string boreholeId,
            string boxId,
            IEnumerable<ISegment> segments) :
            base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segments = segments;
        }
    }
}
