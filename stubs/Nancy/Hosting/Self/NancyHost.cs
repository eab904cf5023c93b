// Stand-in for Nancy's self-host, written from its caller in Mitatix.App.SPA.Host: on Start the
// bootstrapper is initialised and an HttpListener listens on the base addresses; each request (its
// path taken below the base address it came in on) is answered by the bootstrapper's engine.
// Dispose stops listening and cancels the token that routes receive.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly DefaultNancyBootstrapper _bootstrapper;
        private readonly HostConfiguration _configuration;
        private readonly Uri[] _baseUris;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private HttpListener _listener;
        private NancyEngine _engine;

        public NancyHost(DefaultNancyBootstrapper bootstrapper, HostConfiguration configuration, params Uri[] baseUris)
        {
            _bootstrapper = bootstrapper;
            _configuration = configuration;
            _baseUris = baseUris;
        }

        public void Start()
        {
            _engine = _bootstrapper.Initialise();
            _listener = new HttpListener();
            foreach (var uri in _baseUris)
            {
                var host = _configuration.RewriteLocalhost && uri.Host == "localhost" ? "+" : uri.Host;
                _listener.Prefixes.Add(uri.Scheme + "://" + host + ":" + uri.Port + uri.AbsolutePath.TrimEnd('/') + "/");
            }

            _listener.Start();
            Task.Run(ListenAsync);
        }

        /// <summary>
        /// Nancy's own host has a separate Stop method, and its Dispose also disposes the
        /// bootstrapper. This stub has no Stop and leaves the bootstrapper undisposed.
        /// </summary>
        public void Dispose()
        {
            _stopping.Cancel();
            if (_listener != null && _listener.IsListening)
            {
                _listener.Stop();
                _listener.Close();
            }
        }

        private async Task ListenAsync()
        {
            while (!_stopping.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping.IsCancellationRequested || !_listener.IsListening)
                {
                    return;
                }

                var _ = Task.Run(() => AnswerAsync(context));
            }
        }

        private async Task AnswerAsync(HttpListenerContext listenerContext)
        {
            var listenerRequest = listenerContext.Request;
            var output = listenerContext.Response;
            try
            {
                var body = new MemoryStream();
                if (listenerRequest.HasEntityBody)
                {
                    await listenerRequest.InputStream.CopyToAsync(body).ConfigureAwait(false);
                }

                var headers = listenerRequest.Headers.AllKeys
                    .SelectMany(name => listenerRequest.Headers.GetValues(name).Select(value => (Name: name, Value: value)))
                    .ToLookup(header => header.Name, header => header.Value, StringComparer.OrdinalIgnoreCase);
                var request = new Request(listenerRequest.HttpMethod, RelativePath(listenerRequest.Url), listenerRequest.ContentType, body.ToArray(),
                    new Url(listenerRequest.Url), headers);
                var response = await _engine.HandleAsync(request, _stopping.Token).ConfigureAwait(false);
                Write(response, request.Method == "HEAD", output);
            }
            catch (Exception)
            {
                // The client went away or the host is stopping: nothing more can be sent.
            }
            finally
            {
                try
                {
                    output.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>The request's path below the base address it came in on, starting with "/".</summary>
        private string RelativePath(Uri url)
        {
            var path = url.AbsolutePath;
            var basePath = _baseUris.Select(u => u.AbsolutePath.TrimEnd('/'))
                .Where(b => b.Length > 0 && (path + "/").StartsWith(b + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(b => b.Length).FirstOrDefault();
            return basePath == null ? path : "/" + path.Substring(basePath.Length).TrimStart('/');
        }

        private void Write(Response response, bool headOnly, HttpListenerResponse output)
        {
            output.StatusCode = (int)response.StatusCode;
            output.ContentType = response.ContentType;
            foreach (var header in response.Headers)
            {
                if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    output.ContentType = header.Value;
                }
                else if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    output.ContentLength64 = long.Parse(header.Value);
                }
                else
                {
                    output.Headers[header.Key] = header.Value;
                }
            }

            if (headOnly)
            {
                return;
            }

            // 204 and 304 carry no body, so they are never chunked.
            var status = (int)response.StatusCode;
            if (_configuration.AllowChunkedEncoding && !response.Headers.ContainsKey("Content-Length") && status != 204 && status != 304)
            {
                output.SendChunked = true;
                response.Contents(output.OutputStream);
                return;
            }

            var buffer = new MemoryStream();
            response.Contents(buffer);
            if (!response.Headers.ContainsKey("Content-Length"))
            {
                output.ContentLength64 = buffer.Length;
            }

            buffer.Position = 0;
            buffer.CopyTo(output.OutputStream);
        }
    }
}
