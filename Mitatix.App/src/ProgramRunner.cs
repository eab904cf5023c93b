using System;
using System.Diagnostics;
using System.Linq;

namespace Mitatix.App
{
    /// <summary>
    /// Starts a .NET program (an .exe of this repository) with its arguments: under Mono through
    /// the mono command, elsewhere directly.
    /// </summary>
    internal static class ProgramRunner
    {
        public static Process Start(string exePath, params string[] arguments)
        {
            var quoted = string.Join(" ", arguments.Select(a => "\"" + a + "\""));
            var onMono = Type.GetType("Mono.Runtime") != null;
            var startInfo = onMono
                ? new ProcessStartInfo("mono", "\"" + exePath + "\" " + quoted)
                : new ProcessStartInfo(exePath, quoted);
            startInfo.UseShellExecute = false;
            return Process.Start(startInfo);
        }
    }
}
