/*
 * Builds a fixed catalogue of named colour palettes once and exposes it through two static
 * properties. The static constructor pairs each list from ColourRanges with a display title,
 * stores the 20 entries in order, then picks the default by looking up its title. Instances only
 * hold a title and its colour list; callers read ColorPalettes for the full set and
 * DefaultColorPalette for the preselected one.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Colour
{
    public class ColorPaletteDisplayModel
    {
        public string Title { get; set; }
        public List<SimpleColour> ColorPalette { get; set; }

        /// <summary>
        /// Set only in the static constructor, by title lookup. It is null if no palette carries
        /// the looked-up title.
        /// </summary>
        public static ColorPaletteDisplayModel DefaultColorPalette { get; private set; }
        /// <summary>
        /// Getter-only, so the reference is fixed after static construction, but the list itself
        /// can still be changed by callers.
        /// </summary>
        public static List<ColorPaletteDisplayModel> ColorPalettes { get; }

        /// <summary>
        /// Runs once, before the first use of any static member or the first instance. The order of
        /// the Add calls is the order callers see, so Rainbow Colour Spectrum is always at index 0.
        /// </summary>
        static ColorPaletteDisplayModel()
        {
            var colorPallets = new List<ColorPaletteDisplayModel>();
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.RainbowColourSpectrum, Title = "Rainbow Colour Spectrum", });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.GreenRedColourSpectrum, Title = "Green Red Colour Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.GreyscaleColourSpectrum, Title = "Greyscale Colour Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.RainbowColourHardSoftSpectrum, Title = "Rainbow Colour Hard Soft Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.VisuallyDifferentRange, Title = "Visually Different Range" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradBlueSpectrum, Title = "Colours Gradiant Blue Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradCyanSpectrum, Title = "Colours Gradiant Cyan Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradGreenSpectrum, Title = "Colours Gradiant Green Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradMagentaSpectrum, Title = "Colours Gradiant Magenta Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradRedSpectrum, Title = "Colours Gradiant Red Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsGradYellowSpectrum, Title = "Colours Gradiant Yellow Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsRainbowNoBlackSpectrum, Title = "Colours Rainbow No Black Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsRedGreenBlueSpectrum, Title = "Colours Red Green Blue Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsRedMagentaCyanSpectrum, Title = "Colours Red Magenta Cyan Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColorsRedYellowGreenSpectrum, Title = "Colours Red Yellow Green Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.Colour256Spectrum, Title = "True Colour Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColourEarthySpectrum, Title = "Earthy Colour Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColourVGASpectrum, Title = "VGA Colour Spectrum" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColourMunsellFullSpectrum, Title = "Munsell Spectrum (Full)" });
            colorPallets.Add(new ColorPaletteDisplayModel { ColorPalette = ColourRanges.ColourMunsellLimitedSpectrum, Title = "Munsell Spectrum (Limited)" });
            ColorPalettes = colorPallets;
            DefaultColorPalette = ColorPalettes.FirstOrDefault(x => x.Title == "Munsell Spectrum (Full)");
            
        }
    }
}
