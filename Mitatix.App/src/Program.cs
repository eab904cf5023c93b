using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Mitatix.App.SPA.Host;

namespace Mitatix.App
{
    /// <summary>
    /// The program's start: reads its settings, runs the start-up (MvvmCross, registrations, the
    /// app start), starts the web host and pumps the main thread's dispatcher until stopped by
    /// Ctrl+C, by the end of its input (Ctrl+D) or by the program itself (close or restart), then
    /// disposes the web host.
    /// Usage: Mitatix.exe [launch link]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = StartSettings.FromAppConfig();
            var launchUrl = args.FirstOrDefault();

            var dispatcher = Dispatcher.CurrentDispatcher;
            var running = new DispatcherFrame();
            Action stop = () => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => running.Continue = false));
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop();
            };
            new Thread(() =>
            {
                while (Console.In.ReadLine() != null)
                {
                }
                stop();
            }) { IsBackground = true }.Start();

            Startup.Run(settings, launchUrl, stop);
            using (var website = new Website(new WebsiteDependencies()))
            {
                website.Start();
                Dispatcher.PushFrame(running);
            }
            return 0;
        }
    }
}
