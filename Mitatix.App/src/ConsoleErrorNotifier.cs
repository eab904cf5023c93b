// Stands in for the desktop shell's error alert: with no windows here, the alert's title and
// message are written to the console's error stream.
using System;
using IXTADOR.Shared.Services.General;

namespace Mitatix.App
{
    public class ConsoleErrorNotifier : IErrorNotifier
    {
        public void ShowError(string message, string title)
        {
            Console.Error.WriteLine($"[error] {title}: {message}");
        }
    }
}
