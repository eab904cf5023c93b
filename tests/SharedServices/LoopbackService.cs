using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Network;

namespace Mitatix.Tests.SharedServices
{
    /// <summary>
    /// A micro-service on this machine's loopback: records each request ("METHOD /path", headers,
    /// body) and answers it with the next queued reply, else 200 with an empty JSON object.
    /// </summary>
    internal sealed class LoopbackService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackService()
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

        public ConcurrentQueue<Tuple<int, string>> Replies { get; } = new ConcurrentQueue<Tuple<int, string>>();

        public ConcurrentQueue<Tuple<string, NameValueCollection, string>> Requests { get; } =
            new ConcurrentQueue<Tuple<string, NameValueCollection, string>>();

        public void Reply(int status, string body = "{}") => Replies.Enqueue(Tuple.Create(status, body));

        /// <summary>
        /// The program's request interface against this service, signed in with the given JWT
        /// (anonymous without one).
        /// </summary>
        public DefaultMicroServiceRequestInterface Client(string accessToken = null)
        {
            var tokens = new TokenStore { Token = accessToken == null ? null : new JwtToken { AccessToken = accessToken } };
            var authenticator = new MicroServiceAuthenticator(new MicroServiceEndpoint(Url), tokens, new CredentialStore(), null);
            return new DefaultMicroServiceRequestInterface(new MicroServiceEndpoint(Url), authenticator, null,
                new JsonResponseParser(), new AdaptiveHttpClient());
        }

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
                Requests.Enqueue(Tuple.Create(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath,
                    context.Request.Headers, body));

                var reply = Replies.TryDequeue(out var next) ? next : Tuple.Create(200, "{}");
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        private class TokenStore : ITokenStore
        {
            public JwtToken Token { get; set; }
            public bool PersistToken { get; set; }
        }

        private class CredentialStore : ICredentialStore
        {
            public string Username { get; set; }
            public string Password { get; set; }
            public string ProxyUsername { get; set; }
            public string ProxyPassword { get; set; }
        }
    }
}
