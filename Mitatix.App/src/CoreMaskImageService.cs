using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Mitatix.App.Common.Components.Masking;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App
{
    /// <summary>
    /// Counts the errors in a mask image (the file the mask layer shows: what the web host saves
    /// as a TIFF, or the PNG it serves). A mask marks the core: by opacity where the image has
    /// transparent pixels, otherwise by light pixels on dark. Each core piece is one solid region,
    /// so an error is a hole: a connected region of unmarked pixels that marked pixels enclose
    /// (one that reaches no edge of the image; core is joined across corners, holes only across
    /// sides). Null when the file can't be read as an image.
    /// </summary>
    public class CoreMaskImageService : ICoreMaskImageService
    {
        public int? IssueCount(ImageDisplayModel image)
        {
            int width, height;
            int[] pixels;
            try
            {
                using (var bitmap = new Bitmap(image.Path))
                {
                    width = bitmap.Width;
                    height = bitmap.Height;
                    pixels = new int[width * height];
                    var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    for (var y = 0; y < height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
                    }
                    bitmap.UnlockBits(data);
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IOException || e is ExternalException || e is OutOfMemoryException)
            {
                // What System.Drawing throws for a missing file or one that holds no image it reads.
                return null;
            }

            var byOpacity = Array.Exists(pixels, p => (p >> 24 & 0xFF) < 128);
            var core = Array.ConvertAll(pixels, p => byOpacity
                ? (p >> 24 & 0xFF) >= 128
                : Math.Max(p >> 16 & 0xFF, Math.Max(p >> 8 & 0xFF, p & 0xFF)) >= 128);

            // Unmarked regions that reach an edge are the background around the core.
            var seen = new bool[core.Length];
            for (var x = 0; x < width; x++)
            {
                Fill(core, seen, width, x);
                Fill(core, seen, width, (height - 1) * width + x);
            }
            for (var y = 0; y < height; y++)
            {
                Fill(core, seen, width, y * width);
                Fill(core, seen, width, y * width + width - 1);
            }

            var holes = 0;
            for (var i = 0; i < core.Length; i++)
            {
                if (!core[i] && !seen[i])
                {
                    holes++;
                    Fill(core, seen, width, i);
                }
            }
            return holes;
        }

        /// <summary>Marks seen the unmarked region that holds the pixel, joined across sides.</summary>
        private static void Fill(bool[] core, bool[] seen, int width, int start)
        {
            var pending = new Stack<int>();
            pending.Push(start);
            while (pending.Count > 0)
            {
                var i = pending.Pop();
                if (core[i] || seen[i])
                {
                    continue;
                }
                seen[i] = true;
                if (i % width > 0) pending.Push(i - 1);
                if (i % width < width - 1) pending.Push(i + 1);
                if (i >= width) pending.Push(i - width);
                if (i + width < core.Length) pending.Push(i + width);
            }
        }
    }
}
