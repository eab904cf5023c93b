/*
 * Converts an image stream to the given ImageFormatBase and returns the result as a Stream.
 */
namespace IXTADOR.Shared.Services.Files
{
    public interface IImageTypeConverter
    {
        System.IO.Stream Convert(System.IO.Stream image, ImageFormatBase format);
    }
}
