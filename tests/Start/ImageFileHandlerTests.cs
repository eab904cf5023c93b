using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Mitatix.App;
using Xunit;

namespace Mitatix.Tests.Start
{
    public class ImageFileHandlerTests
    {
        /// <summary>
        /// A 30 x 20 JPEG with an EXIF segment holding only the Orientation tag (none for 0): the
        /// photo upload takes the turn, and reads the size from the header past that segment.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0)]
        [InlineData(3, 180)]
        [InlineData(6, 90)]
        [InlineData(8, 270)]
        [InlineData(5, 270)]
        [InlineData(7, 90)]
        public void TheExifOrientationGivesTheTurnInDegrees(int orientation, int degrees)
        {
            var path = Path.Combine(Path.GetTempPath(), "mitatix-exif-" + Guid.NewGuid() + ".jpg");
            var jpeg = new MemoryStream();
            using (var bitmap = new Bitmap(30, 20))
                bitmap.Save(jpeg, ImageFormat.Jpeg);
            var bytes = jpeg.ToArray();
            if (orientation != 0)
            {
                // TIFF header (little-endian), one IFD entry: tag 0x0112, SHORT, count 1, the value.
                var tiff = new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
                var exif = new byte[] { (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0 }.Concat(tiff).ToArray();
                var app1 = new byte[] { 0xFF, 0xE1, 0, (byte)(exif.Length + 2) }.Concat(exif);
                var afterApp0 = 4 + (bytes[4] << 8 | bytes[5]);
                bytes = bytes.Take(afterApp0).Concat(app1).Concat(bytes.Skip(afterApp0)).ToArray();
            }
            File.WriteAllBytes(path, bytes);
            try
            {
                var handler = new ImageFileHandler();
                Assert.Equal(degrees, handler.GetExifRotationDegrees(path));
                Assert.Equal(Tuple.Create(30, 20), handler.GetDimensionsFaster(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
