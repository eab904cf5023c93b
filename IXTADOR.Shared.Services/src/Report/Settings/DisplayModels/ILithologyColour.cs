/*
 * Extends IHaveColour with a read-only short code and a title for a lithology.
 */
using IXTADOR.Shared.Services.General.Colour;

namespace IXTADOR.Shared.Services.Report.Settings.DisplayModels
{
    public interface ILithologyColour : IHaveColour
    {
        string ShortCode { get; }

        string Title { get; }
    }
}
