using System;
using System.Drawing;
using System.IO;
using System.Linq;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App
{
    /// <summary>
    /// The shell's access to image files on disk, through System.IO and System.Drawing. The
    /// dimensions are (width, height) as stored, before any EXIF rotation; null when the file is
    /// not an image System.Drawing can read.
    /// </summary>
    public class ImageFileHandler : IImageFileHandler
    {
        /// <summary>The EXIF Orientation tag.</summary>
        private const int OrientationTag = 0x0112;

        public bool Exists(string imagePath) => File.Exists(imagePath);

        public long GetSize(string imagePath) => new FileInfo(imagePath).Length;

        /// <summary>Decodes the whole image.</summary>
        public Tuple<int, int> GetDimentions(string imagePath) => Dimensions(imagePath, true);

        /// <summary>Reads the image without decoding or validating its pixels.</summary>
        public Tuple<int, int> GetDimensionsFast(string imagePath) => Dimensions(imagePath, false);

        /// <summary>
        /// Reads only the header of a PNG (IHDR) or JPEG (the first start-of-frame segment);
        /// other formats, or a header not found, go to <see cref="GetDimensionsFast"/>.
        /// </summary>
        public Tuple<int, int> GetDimensionsFaster(string imagePath)
        {
            using (var stream = File.OpenRead(imagePath))
            {
                var header = new byte[24];
                var read = stream.Read(header, 0, header.Length);
                var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };
                if (read == header.Length && header.Take(8).SequenceEqual(png))
                    return Tuple.Create(BigEndian(header, 16, 4), BigEndian(header, 20, 4));
                if (read >= 2 && header[0] == 0xFF && header[1] == 0xD8)
                {
                    var frame = JpegFrameSize(stream);
                    if (frame != null)
                        return frame;
                }
            }
            return GetDimensionsFast(imagePath);
        }

        /// <summary>
        /// The Orientation tag as the clockwise turn that shows the image upright: 3 → 180,
        /// 6 → 90, 8 → 270; the mirrored forms take the turn they are stored with (4 → 180,
        /// 5 → 270, 7 → 90, 2 → 0). No tag, or another value, is 0.
        /// </summary>
        public int GetExifRotationDegrees(string imagePath)
        {
            // From a file, not a stream: Mono's System.Drawing reads the EXIF items only there.
            using (var image = Image.FromFile(imagePath))
            {
                if (!image.PropertyIdList.Contains(OrientationTag))
                    return 0;
                switch (BitConverter.ToUInt16(image.GetPropertyItem(OrientationTag).Value, 0))
                {
                    case 3:
                    case 4:
                        return 180;
                    case 6:
                    case 7:
                        return 90;
                    case 5:
                    case 8:
                        return 270;
                    default:
                        return 0;
                }
            }
        }

        private static Tuple<int, int> Dimensions(string imagePath, bool validate)
        {
            using (var stream = File.OpenRead(imagePath))
            {
                try
                {
                    using (var image = Image.FromStream(stream, false, validate))
                        return Tuple.Create(image.Width, image.Height);
                }
                catch (ArgumentException)
                {
                    // Image.FromStream's answer to a stream that holds no image it can read.
                    return null;
                }
            }
        }

        /// <summary>
        /// Walks the JPEG's segments after the start-of-image marker to the first start-of-frame
        /// (SOF0..SOF15 but DHT, JPG and DAC), whose height and width follow its precision byte.
        /// Null at the start of scan or the end of the file.
        /// </summary>
        private static Tuple<int, int> JpegFrameSize(Stream stream)
        {
            stream.Position = 2;
            var segment = new byte[7];
            while (stream.Read(segment, 0, 2) == 2 && segment[0] == 0xFF)
            {
                var marker = segment[1];
                if (marker == 0xFF)
                {
                    // A fill byte before the marker.
                    stream.Position -= 1;
                    continue;
                }
                if (marker == 0xDA || stream.Read(segment, 0, 2) != 2)
                    return null;
                var length = BigEndian(segment, 0, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (stream.Read(segment, 2, 5) != 5)
                        return null;
                    return Tuple.Create(BigEndian(segment, 5, 2), BigEndian(segment, 3, 2));
                }
                stream.Position += length - 2;
            }
            return null;
        }

        private static int BigEndian(byte[] bytes, int offset, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
                value = (value << 8) | bytes[offset + i];
            return value;
        }
    }
}
