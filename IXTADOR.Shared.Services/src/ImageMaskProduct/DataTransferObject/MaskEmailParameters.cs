/*
 * Time range, as epoch numbers, sent with a masking-report email request.
 */
namespace IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject
{
    public class MaskEmailParameters
    {
        public double fromEpoch { get; set; }
        public double toEpoch { get; set; }
    }
}
