/*
 * Names the source of a custom colour; the values skip 3, so Lithologies is 4.
 */
namespace IXTADOR.Shared.Services.Report.Settings
{
    public enum CustomColourSource
    {
        None = 0,
        ColourPicker = 1,
        Minerals = 2,
        Lithologies = 4
    }
}
