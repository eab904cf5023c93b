/*
 * Selects one segment in a box, optionally at a point. Create always yields a single
 * SelectedSegment carrying the message's ids, and adds a SegmentDepthPoint only when the message
 * carries both coordinates.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages
{
    public class SelectSegmentMessage : Message, IProjectSpecific, IBoreholeSpecific, IBoxSpecific, ISegmentDepthEditingMessage
    {
        public const string Type = "SelectSegmentMessage";

        public string BoreholeId { get; }
        public string BoxId { get; }
        public IEditableSegment Segment { get; }

        /// <summary>
        /// Null only when the four-argument constructor was used; the six-argument constructor
        /// always sets both X and Y.
        /// </summary>
        private readonly double? _x;
        public double? X => _x;

        private readonly double? _y;
        public double? Y => _y;
        public string ProjectId { get; }

        public SelectSegmentMessage(string projectId, string boreholeId, string boxId, IEditableSegment segment, double x, double y)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segment = segment;
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Builds a selection without a point, so Create returns a null SelectedSegmentDeptPoint.
        /// </summary>
        public SelectSegmentMessage(string projectId, string boreholeId, string boxId, IEditableSegment segment)
            : base(Type)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Segment = segment;
            _x = null;
            _y = null;
        }

        internal static SelectSegmentResult Create(SelectSegmentMessage selectSegment, BoreholeSegmentState inputState)
        {
            var result = new SelectSegmentResult
            {
                SelectedSegments = new List<SelectedSegment>
                {
                    new SelectedSegment(
                        selectSegment.ProjectId,
                        selectSegment.BoreholeId,
                        selectSegment.BoxId,
                        selectSegment.Segment)
                }
            };

            // A missing coordinate on either axis drops the point entirely; through the
            // constructors, X and Y are either both set or both null.
            if (selectSegment.X == null || selectSegment.Y == null)
            {
                result.SelectedSegmentDeptPoint = null;
            }
            else
            {
                // The point is tied to the segment by its _id and copies X and Y unchanged, e.g. X
                // 0.4 and Y 0.7 give DepthPointPercX 0.4 and DepthPointPercY 0.7.
                result.SelectedSegmentDeptPoint = new SegmentDepthPoint
                {
                    SegmentId = selectSegment.Segment._id,
                    DepthPointPercX = selectSegment.X.Value,
                    DepthPointPercY = selectSegment.Y.Value
                };
            }

            return result;
        }
    }
}
