// Stands in for the desktop's clipboard: the text set is written to a file of the data folder
// (clipboard.txt), replacing what was there.
using System.IO;
using IXTADOR.Shared.Services.Clipboard;

namespace Mitatix.App
{
    public class FileClipboardService : IClipboardService
    {
        private readonly string _path;

        public FileClipboardService(string path)
        {
            _path = path;
        }

        public void SetText(string text)
        {
            File.WriteAllText(_path, text);
        }
    }
}
