/*
 * Editable depth point: a CanEdit flag, a depth value, a position as X and Y percentages, an RGB
 * colour as three ints, an id and a settable read-only sensor list.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    using System.Collections.Generic;

    public interface IDepthPoint
    {
        bool CanEdit { get; set; }
        double DepthValue { get; set; }
        double DepthPointPercX { get; set; }
        double DepthPointPercY { get; set; }
        int R { get; set; }
        int G { get; set; }
        int B { get; set; }
        string DepthPointId { get; set; }
        IReadOnlyList<Sensor> Sensors { get; set; }
    }
}
