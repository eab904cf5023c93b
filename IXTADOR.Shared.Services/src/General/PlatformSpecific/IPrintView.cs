/*
 * Declares export of a given view control, or of a mineral colour legend, to a location and file
 * name; each call returns a bool.
 */
using IXTADOR.Shared.Services.General.Colour;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    public interface IPrintView
    {
        bool ExportPrintView(object control, string exportLocation, string fileName);
        bool ExportMineralLegend(List<IMineralColour> legendItems, string exportLocation, string fileName);
    }
}
