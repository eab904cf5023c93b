using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Network;

namespace Mitatix.Tests
{
    /// <summary>
    /// A micro-service on this machine's loopback: records each request ("METHOD /path", headers,
    /// body) and answers it with the reply set for "METHOD /path" or for the path (status, JSON
    /// body, X-Date-Modified), else the next queued reply, else 404.
    /// </summary>
    internal sealed class Loopback : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<int, string, string>> _replies = new ConcurrentDictionary<string, Tuple<int, string, string>>();
        private readonly ConcurrentQueue<Tuple<int, string>> _queued = new ConcurrentQueue<Tuple<int, string>>();

        public Loopback()
        {
            Url = FreeUrl();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        /// <summary>"http://127.0.0.1:{port}" on a port free on this machine's loopback.</summary>
        public static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}";
        }

        public string Url { get; }

        public ConcurrentQueue<Tuple<string, NameValueCollection, string>> Requests { get; } =
            new ConcurrentQueue<Tuple<string, NameValueCollection, string>>();

        public IEnumerable<string> Paths => Requests.Select(r => r.Item1);

        /// <summary>Queues the reply to the next request that no path's reply answers.</summary>
        public void Reply(int status, string body = "{}") => _queued.Enqueue(Tuple.Create(status, body));

        /// <summary>Answers every request to the path ("/path", or "METHOD /path") with this reply.</summary>
        public void Reply(string path, int status, string body = "", string dateModified = null) =>
            _replies[path] = Tuple.Create(status, body, dateModified);

        public Loopback Route(string methodAndPath, string body, int status = 200)
        {
            Reply(methodAndPath, status, body);
            return this;
        }

        /// <summary>
        /// The micro-service answers a file's url with the address of its content: this serves
        /// the content at "/content/{path}" and the address at the path itself.
        /// </summary>
        public void ServeFile(string path, string content, string dateModified)
        {
            Reply("/content/" + path, 200, content);
            Reply("/" + path, 200, Url + "/content/" + path, dateModified);
        }

        /// <summary>
        /// The program's request interface against this service, signed in with the given JWT
        /// (anonymous without one).
        /// </summary>
        public DefaultMicroServiceRequestInterface Client(string accessToken = null) =>
            new DefaultMicroServiceRequestInterface(new MicroServiceEndpoint(Url), SignIn(accessToken), null,
                new JsonResponseParser(), new AdaptiveHttpClient());

        /// <summary>The sign-in against this service (no one signed in).</summary>
        public MicroServiceAuthenticator Authentication => SignIn(null);

        private MicroServiceAuthenticator SignIn(string accessToken) =>
            new MicroServiceAuthenticator(new MicroServiceEndpoint(Url),
                new Tokens { Token = accessToken == null ? null : new JwtToken { AccessToken = accessToken } }, new Credentials(), null);

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();
                var path = context.Request.Url.AbsolutePath;
                var key = context.Request.HttpMethod + " " + path;
                Requests.Enqueue(Tuple.Create(key, context.Request.Headers, body));

                if (!_replies.TryGetValue(key, out var reply) && !_replies.TryGetValue(path, out reply))
                    reply = _queued.TryDequeue(out var next) ? Tuple.Create(next.Item1, next.Item2, (string)null) : Tuple.Create(404, "{}", (string)null);
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json";
                if (reply.Item3 != null) context.Response.Headers.Add("X-Date-Modified", reply.Item3);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        internal sealed class Tokens : ITokenStore
        {
            public JwtToken Token { get; set; }
            public bool PersistToken { get; set; }
        }

        internal sealed class Credentials : ICredentialStore
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string ProxyUsername { get; set; }
            public string ProxyPassword { get; set; }
        }
    }
}
