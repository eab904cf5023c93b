/*
 * Hands out colors to hyperspectral series from a fixed palette of eight, moving each color
 * between an unallocated list and an allocated list so that a color in use is not handed out again
 * until it is released.
 */
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class SpectralColorAllocator
    {
        private readonly List<Color> _unallocated = new List<Color>
        {
            new Color { R = 33, G = 149, B = 242 },
            new Color { R = 243, G = 67, B = 54 },
            new Color { R = 76, G = 174, B = 80 },
            new Color { R = 254, G = 192, B = 7 },
            new Color { R = 96, G = 125, B = 138 },
            new Color { R = 232, G = 30, B = 99 },
            new Color { R = 63, G = 81, B = 180 },
            new Color { R = 204, G = 219, B = 57 }
        };

        private readonly List<Color> _allocated = new List<Color>();

        public void AllocateColor(HyperspectralSeries series)
        {
            // Once all eight colors are in use, further series get black and nothing is recorded.
            if (_unallocated.Count == 0)
            {
                series.SetColor(0, 0, 0);
                return;
            }

            var color = _unallocated.FirstOrDefault();
            _unallocated.Remove(color);
            series.SetColor(color.R, color.G, color.B);
            _allocated.Add(color);
        }

        public void ReleaseColor(HyperspectralSeries series)
        {
            // Color is a struct, so matching and Remove work by value. A series with no matching
            // allocated color, such as one given black, finds only the default value, nothing is
            // removed and the lists stay as they are. A released color goes to the end of the
            // list, so it is reused after the remaining unused ones.
            var color = _allocated.FirstOrDefault(x => x.R == series.R && x.B == series.B && x.G == series.G);
            if (_allocated.Remove(color))
                _unallocated.Add(color);
        }

        private struct Color
        {
            public int R { get; set; }
            public int B { get; set; }
            public int G { get; set; }
        }
    }
}
