using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.Network;
using IXTADOR.Shared.Services.Workspace;
using MvvmCross.Platform;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>
    /// The micro-services on this machine's loopback, answering by route ("GET /path" to a status
    /// and JSON body; anything else is 404), and recording each request ("METHOD /path" and body).
    /// Register() puts the program's read and write models over it into the IoC container.
    /// </summary>
    internal sealed class FinderService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Tuple<int, string>> _routes = new ConcurrentDictionary<string, Tuple<int, string>>();

        public FinderService()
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

        public ConcurrentQueue<KeyValuePair<string, string>> Requests { get; } = new ConcurrentQueue<KeyValuePair<string, string>>();

        public IEnumerable<string> Paths => Requests.Select(r => r.Key);

        public FinderService Route(string methodAndPath, string body, int status = 200)
        {
            _routes[methodAndPath] = Tuple.Create(status, body);
            return this;
        }

        /// <summary>The program's request interface against this service, signed in anonymously.</summary>
        public IMicroServiceRequestInterface Client() =>
            new DefaultMicroServiceRequestInterface(new MicroServiceEndpoint(Url), Authentication, null, new JsonResponseParser(), new AdaptiveHttpClient());

        /// <summary>The sign-in against this service (no one signed in).</summary>
        public MicroServiceAuthenticator Authentication =>
            new MicroServiceAuthenticator(new MicroServiceEndpoint(Url), new TokenStore(), new CredentialStore(), null);

        /// <summary>Registers the read and write models that MitatixMvxApp's scans find, over this service.</summary>
        public FinderService Register()
        {
            Program.Join();
            var client = Client();
            Mvx.LazyConstructAndRegisterSingleton(() => client);
            Mvx.LazyConstructAndRegisterSingleton<IProjectReadModel>(() => new MicroServiceProjectReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeReadModel>(() => new IXTADOR.Shared.Services.ClientResources.MicroserviceBoreholeReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeGroupReadModel>(() => new MicroserviceBoreholeGroupReadWriteModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeProductReadModel>(() => new IXTADOR.Shared.Services.Files.MicroserviceBoreholeReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeMetadataService>(() => new Service(client));
            Mvx.LazyConstructAndRegisterSingleton<IWorkspaceReadModel>(() => new MicroserviceWorkspaceReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IWorkspaceWriteModel>(() => new MicroserviceWorkspaceWriteModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IFileTypeAliasReadModel>(() => new MicroservicesFileTypeAliasReadModel(client));
            Mvx.LazyConstructAndRegisterSingleton<IImageProductHierarchyReadModel>(() => new MicroserviceImageProductHierarchyReadModel(client, null));
            Mvx.LazyConstructAndRegisterSingleton<IProjectMineralGroupReadModel>(() => new MicroServiceProjectMineralGroupReadModel(client));
            return this;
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
                var key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                Requests.Enqueue(new KeyValuePair<string, string>(key, body));

                var reply = _routes.TryGetValue(key, out var route) ? route : Tuple.Create(404, "{}");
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
