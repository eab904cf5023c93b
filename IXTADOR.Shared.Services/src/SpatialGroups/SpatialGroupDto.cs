/*
 * Holds one spatial group: its name, the project and borehole it belongs to, an Order number and
 * its sensors, which default to an empty list.
 */
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.SpatialGroups
{
    public class SpatialGroupDto
    {
        [System.Obsolete]
        public string _id { get; set; }
        public string Name { get; set; }
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public int Order { get; set; }
        public IReadOnlyList<Sensor> Sensors { get; set; } = new List<Sensor>();
    }
}
