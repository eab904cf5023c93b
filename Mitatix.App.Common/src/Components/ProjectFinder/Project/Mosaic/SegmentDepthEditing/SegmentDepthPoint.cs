/*
 * Plain data for one depth point: the owning segment's id, its X and Y position as percentages,
 * its depth, an RGB colour, its sensors and its own id, and it is editable unless CanEdit, which
 * starts true, is cleared.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentDepthPoint : IDepthPoint
    {
        public string SegmentId { get; set; }
        public double DepthPointPercX { get; set; }
        public double DepthPointPercY { get; set; }
        public bool CanEdit { get; set; } = true;
        public double DepthValue { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
        public string DepthPointId { get; set; }
        public IReadOnlyList<Sensor> Sensors { get; set; }
    }
}
