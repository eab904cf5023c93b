using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Mitatix.App;
using Mitatix.App.Common.Services.Image;
using Xunit;

namespace Mitatix.Tests.Start
{
    public class CoreMaskImageServiceTests
    {
        /// <summary>
        /// Two masks of a tray with two rows of core: one marked by opacity (PNG) whose pieces are
        /// whole, and one marked white on black (TIFF, as the web host saves a mask) whose first
        /// piece has a hole and a single-pixel gap and whose second has a notch open to the tray.
        /// A file that holds no image can't be counted.
        /// </summary>
        [Fact]
        public void AMasksErrorsAreTheHolesInsideItsCore()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mitatix-mask-" + Guid.NewGuid())).FullName;
            try
            {
                var whole = Mask(Color.Transparent, Color.Red, Path.Combine(folder, "whole.png"), ImageFormat.Png, (b, core) =>
                {
                    Paint(b, core, 2, 2, 12, 4);
                    Paint(b, core, 16, 2, 6, 4);
                    Paint(b, core, 2, 8, 20, 3);
                });
                var holed = Mask(Color.Black, Color.White, Path.Combine(folder, "holed.tif"), ImageFormat.Tiff, (b, core) =>
                {
                    Paint(b, core, 2, 2, 20, 4);
                    Paint(b, Color.Black, 4, 3, 2, 2);
                    Paint(b, Color.Black, 15, 4, 1, 1);
                    Paint(b, core, 2, 8, 20, 3);
                    Paint(b, Color.Black, 10, 9, 1, 3);
                });
                var text = Path.Combine(folder, "mask.tif");
                File.WriteAllText(text, "not an image");

                var service = new CoreMaskImageService();
                Assert.Equal(0, service.IssueCount(new ImageDisplayModel(whole, DisplayQuality.High)));
                Assert.Equal(2, service.IssueCount(new ImageDisplayModel(holed, DisplayQuality.High)));
                Assert.Null(service.IssueCount(new ImageDisplayModel(text, DisplayQuality.High)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static string Mask(Color background, Color core, string path, ImageFormat format, Action<Bitmap, Color> draw)
        {
            using (var bitmap = new Bitmap(24, 12, PixelFormat.Format32bppArgb))
            {
                Paint(bitmap, background, 0, 0, 24, 12);
                draw(bitmap, core);
                bitmap.Save(path, format);
            }
            return path;
        }

        private static void Paint(Bitmap bitmap, Color colour, int left, int top, int width, int height)
        {
            for (var x = left; x < left + width; x++)
                for (var y = top; y < top + height; y++)
                    bitmap.SetPixel(x, y, colour);
        }
    }
}
