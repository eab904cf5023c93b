/*
 * Shapes a capture response as a list of boreholes. Each borehole has project and borehole
 * identifiers, a CaptureDates value and its boxes. CaptureBox.CaptureDate is a nullable long
 * rather than a DateTime, so no converter applies to it.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.General;

namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    public class BoreholeCaptureDetailDto
    {
        public string ProjectId { get; set; }
        public string BoreholeId { get; set; }
        public CaptureDates CaptureDates { get; set; }
        public List<CaptureBox> Boxes { get; set; }
    }

    public class CaptureResponseDto
    {
        public List<BoreholeCaptureDetailDto> Boreholes { get; set; }
    }

    public class CaptureBox
    {
        public string ProjectId { get; set; }
        public string BoxId { get; set; }
        public long? CaptureDate { get; set; }
        public string BoreholeId { get; set; }
    }

    /// <summary>
    /// Wraps a single identifier under the lowercase JSON name boreholeId.
    /// </summary>
    public class BoreholeId
    {
        public string boreholeId { get; set; }
    }
}
