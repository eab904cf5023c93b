// Stand-in for the program's REST micro-services and its sign-in service (see MicroServiceServer.cs).
// Starts the server on the loopback address given on the command line and serves until stopped.
using System;
using System.IO;
using System.Threading;

namespace MicroServices
{
    /// <summary>
    /// Reads --url and --data (any other argument, a host off this machine or a missing folder
    /// exits with 2), loads the documents and accounts, and serves until Ctrl+C, which is cancelled
    /// so the server is disposed and 0 returned.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:5005/";
            // Without --data: the data set beside the project (bin/Debug/net48/../../../data).
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "data");
            foreach (var arg in args)
            {
                if (arg.StartsWith("--url=")) url = arg.Substring("--url=".Length);
                else if (arg.StartsWith("--data=")) data = arg.Substring("--data=".Length);
                else
                {
                    Console.Error.WriteLine("usage: MicroServices.exe --url=http://127.0.0.1:5005/ --data=path/to/data");
                    return 2;
                }
            }
            if (!url.EndsWith("/")) url += "/";
            var host = new Uri(url).Host;
            if (host != "127.0.0.1" && host != "localhost" && host != "[::1]")
            {
                Console.Error.WriteLine("the address must be on this machine (127.0.0.1, localhost or [::1]): " + url);
                return 2;
            }
            if (!Directory.Exists(data))
            {
                Console.Error.WriteLine("data folder not found: " + data);
                return 2;
            }

            var store = DocumentStore.Load(data);
            var signIn = SignInService.Load(data);
            using (var server = new MicroServiceServer(url, store, signIn))
            {
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine($"micro-services stand-in listening on {url} with {store.Count} documents from {Path.GetFullPath(data)}");
                Console.WriteLine($"sign-in accounts: {string.Join(", ", signIn.Usernames)}; stop with Ctrl+C");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
