/*
 * Pairs a project and a borehole identifier with a numeric pixel size.
 */
namespace IXTADOR.Shared.Services.BoreholeMetadataService
{
    public class PixelSizeResponse
    {
        public string ProjectId { get; set; }

        public string BoreholeId { get; set; }

        public double PixelSize { get; set; }
    }
}
