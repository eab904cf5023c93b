/*
 * Mutable holder for one titled colour range, with start and end bounds kept as strings alongside
 * its range type, numeric flag, sensor and heat-map product id.
 */
using System;


namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public class ColourRange
    {
        public String StartRange { get; set; }
        public String EndRange { get; set; }
        public String RangeTitle { get; set; }
        public RangeType Type { get; set; }
        public Boolean IsNumeric { get; set; }
        public Sensor Sensor { get; set; }
        public String HeatMapProductId { get; set; }
    }
}
