/*
 * Decodes the incoming stream with System.Drawing, encodes it into a fresh memory stream in the
 * format mapped from the shared enum, and returns that stream rewound.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App
{
    /// <summary>
    /// Re-encodes an image through System.Drawing. PngWithNoRotation is written as PNG and
    /// TiffMitatix as TIFF, the image turned neither way.
    /// </summary>
    public class ImageTypeConverter : IImageTypeConverter
    {
        public Stream Convert(Stream image, ImageFormatBase format)
        {
            // The returned stream is not disposed here and belongs to the caller; only the decoded
            // source image is released by the using block.
            var converted = new MemoryStream();
            using (var source = Image.FromStream(image))
            {
                source.Save(converted, ToImageFormat(format));
            }
            // Save leaves the position at the end of the written bytes, so it is rewound for the
            // caller to read from the start.
            converted.Position = 0;
            return converted;
        }

        private static ImageFormat ToImageFormat(ImageFormatBase format)
        {
            switch (format)
            {
                case ImageFormatBase.MemoryBmp: return ImageFormat.MemoryBmp;
                case ImageFormatBase.Bmp: return ImageFormat.Bmp;
                case ImageFormatBase.Emf: return ImageFormat.Emf;
                case ImageFormatBase.Wmf: return ImageFormat.Wmf;
                case ImageFormatBase.Gif: return ImageFormat.Gif;
                case ImageFormatBase.Jpeg: return ImageFormat.Jpeg;
                case ImageFormatBase.Tiff:
                case ImageFormatBase.TiffMitatix: return ImageFormat.Tiff;
                case ImageFormatBase.Exif: return ImageFormat.Exif;
                case ImageFormatBase.Icon: return ImageFormat.Icon;
                // Any value not matched above falls back to PNG.
                default: return ImageFormat.Png;
            }
        }
    }
}
