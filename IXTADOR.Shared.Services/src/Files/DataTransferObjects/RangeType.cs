/*
 * Lists the named colour ranges for display. No member sets a value, so each one takes its
 * position from zero, running from Rainbow at 0 to Temperature at 19.
 */
namespace IXTADOR.Shared.Services.Files.DataTransferObjects
{
    public enum RangeType
    {
        Rainbow,
        GreenRed,
        Greyscale,
        RaindbowHardSoft,
        ColorsGradBlue,
        ColorsGradCyan,
        ColorsGradGreen,
        ColorsGradMagenta,
        ColorsGradRed,
        ColorsGradYellow,
        ColorsRainbowNoBlack,
        ColorsRedGreenBlue,
        ColorsRedMagentaCyan,
        ColorsRedYellowGreen,
        Colour256Spectrum,
        ColourEarthySpectrum,
        ColourVGASpectrum,
        ColourMunsellFullSpectrum,
        ColourMunsellLimitedSpectrum,
        Temperature
    }
}
