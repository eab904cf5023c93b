/*
 * Holds an integer width and height pair used by BoxMetaData.
 */
namespace IXTADOR.Shared.Services.MetaData.DataTransferObject
{
    public class ImageDimensions
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
