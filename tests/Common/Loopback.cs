using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Mitatix.Tests.Common
{
    /// <summary>
    /// A micro-service on this machine's loopback: answers each path with the reply set for it
    /// (status, body, X-Date-Modified), 404 for any other, and records the requests.
    /// </summary>
    internal sealed class Loopback : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<int, string, string>> _replies = new ConcurrentDictionary<string, Tuple<int, string, string>>();

        public Loopback()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string Url { get; }

        /// <summary>Path and headers of each request, in order.</summary>
        public ConcurrentQueue<Tuple<string, NameValueCollection>> Requests { get; } = new ConcurrentQueue<Tuple<string, NameValueCollection>>();

        public void Reply(string path, int status, string body = "", string dateModified = null) =>
            _replies[path] = Tuple.Create(status, body, dateModified);

        /// <summary>
        /// The micro-service answers a file's url with the address of its content: this serves
        /// the content at "/content/{path}" and the address at the path itself.
        /// </summary>
        public void ServeFile(string path, string content, string dateModified)
        {
            Reply("/content/" + path, 200, content);
            Reply("/" + path, 200, Url + "/content/" + path, dateModified);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                var path = context.Request.Url.AbsolutePath;
                Requests.Enqueue(Tuple.Create(path, context.Request.Headers));
                var reply = _replies.TryGetValue(path, out var found) ? found : Tuple.Create(404, "", (string)null);
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                if (reply.Item3 != null) context.Response.Headers.Add("X-Date-Modified", reply.Item3);
                if (bytes.Length > 0) context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
