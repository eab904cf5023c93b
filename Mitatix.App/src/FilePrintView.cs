// Stands in for the desktop shell's printing of views and legends: with no views to render, what
// would be printed is written as text to <exportLocation>/<fileName>.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace Mitatix.App
{
    public class FilePrintView : IPrintView
    {
        /// <summary>Writes the control's type and text; false when the file cannot be written.</summary>
        public bool ExportPrintView(object control, string exportLocation, string fileName)
        {
            return Write(exportLocation, fileName, new[] { control.GetType().FullName, control.ToString() });
        }

        /// <summary>One line per legend item: short code, title and colour as #RRGGBB.</summary>
        public bool ExportMineralLegend(List<IMineralColour> legendItems, string exportLocation, string fileName)
        {
            return Write(exportLocation, fileName, legendItems.Select(i => $"{i.ShortCode}\t{i.Title}\t#{i.R:X2}{i.G:X2}{i.B:X2}"));
        }

        private static bool Write(string exportLocation, string fileName, IEnumerable<string> lines)
        {
            try
            {
                var folder = exportLocation.Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(folder);
                File.WriteAllLines(Path.Combine(folder, fileName + ".txt"), lines);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
