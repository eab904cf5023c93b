// Stand-in for the program's REST micro-services (clientresources, boreholemetadata, boxmetadata,
// filemanagement, minerallookup, jobmanager, ...) and its sign-in service, as reached through
// DefaultMicroServiceRequestInterface and MicroServiceAuthenticator at a MicroServiceEndpoint.
// A small HTTP server (HttpListener) on this machine only:
//
//     MicroServices.exe --url=http://127.0.0.1:5005/ --data=stubs/MicroServices/data
//
// URL -> file: the request path below --url names a JSON file below --data, with ".json" added:
//     GET http://127.0.0.1:5005/clientresources/v1/client        -> data/clientresources/v1/client.json
//     GET .../clientresources/v1/project/P1/borehole              -> data/clientresources/v1/project/P1/borehole.json
//     GET .../clientresources/v1/project/P1                       -> the item with "_id": "P1" in
//                                                                    data/clientresources/v1/project.json
// Paths compare ignoring case; empty segments and a trailing "/" are dropped; the query string only
// filters (see DocumentStore). Files that are not JSON are served under their own name. The files are
// read once at start; what is written afterwards is kept in memory only. data/security/v1/account.json
// is the sign-in account and is never served.
//
// Every request but the sign-in needs "Authorization: Bearer <token from the sign-in>" (else 401).
// Answers are JSON (application/json) and carry X-Date-Modified (Unix milliseconds of the document's last
// change); a GET whose X-Date-Modified (Unix seconds or milliseconds) is not older gets 304 without a body.
// Failures answer 4xx/5xx with {"code", "status", "title", "detail"}, the shape of ProblemDetailsDTO.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroServices
{
    public class MicroServiceServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly DocumentStore _store;
        private readonly SignInService _signIn;
        private Thread _loop;

        public MicroServiceServer(string prefix, DocumentStore store, SignInService signIn)
        {
            _listener.Prefixes.Add(prefix);
            _basePath = new Uri(prefix).AbsolutePath;
            _store = store;
            _signIn = signIn;
        }

        public void Start()
        {
            _listener.Start();
            _loop = new Thread(Listen) { IsBackground = true, Name = "micro-services stand-in" };
            _loop.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var rawPath = request.Url.AbsolutePath;
            if (rawPath.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase)) rawPath = rawPath.Substring(_basePath.Length);
            var path = DocumentStore.NormalizePath(rawPath);
            Reply reply;
            try
            {
                reply = Answer(request, path);
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                reply = new Reply(400, DocumentStore.Problem(400, "Bad Request", e.Message), DateTime.UtcNow);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                reply = new Reply(500, DocumentStore.Problem(500, "Internal Server Error", e.Message), DateTime.UtcNow);
            }
            Console.WriteLine($"{request.HttpMethod} /{path}{request.Url.Query} -> {reply.Status}");
            Write(context.Response, reply);
        }

        private Reply Answer(HttpListenerRequest request, string path)
        {
            if (path.Equals(SignInService.SignInPath, StringComparison.OrdinalIgnoreCase))
            {
                if (request.HttpMethod != "POST") return Refuse(405, "Method Not Allowed", "sign in with POST");
                var answer = _signIn.SignIn(ReadBody(request).Json);
                return answer == null
                    ? Refuse(401, "Unauthorized", "unknown username or wrong password")
                    : new Reply(200, answer, DateTime.UtcNow);
            }
            if (path.StartsWith("security/", StringComparison.OrdinalIgnoreCase))
            {
                return Refuse(404, "Not Found", "the sign-in stand-in only offers " + SignInService.SignInPath);
            }

            var user = _signIn.VerifyBearer(request.Headers["Authorization"]);
            if (user == null) return Refuse(401, "Unauthorized", "sign in first: no valid bearer token");

            switch (request.HttpMethod)
            {
                case "GET":
                    return _store.Get(path, request.Url.Query, ModifiedMilliseconds(request.Headers["X-Date-Modified"]));
                case "PUT":
                    return _store.Put(path, ReadBody(request), user);
                case "POST":
                    return _store.Post(path, ReadBody(request), user);
                case "DELETE":
                    return _store.Delete(path, ReadBody(request));
                default:
                    return Refuse(405, "Method Not Allowed", request.HttpMethod + " is not offered");
            }
        }

        private static Reply Refuse(int status, string title, string detail)
            => new Reply(status, DocumentStore.Problem(status, title, detail), DateTime.UtcNow);

        /// <summary>The X-Date-Modified header as Unix milliseconds; values up to 1e12 are seconds.</summary>
        private static double? ModifiedMilliseconds(string header)
        {
            if (string.IsNullOrWhiteSpace(header)) return null;
            if (!double.TryParse(header.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException("unreadable X-Date-Modified: " + header);
            }
            return value > 1.0e12 ? value : value * 1000;
        }

        /// <summary>The request body: JSON when it reads as JSON, else kept as it came; empty gives neither.</summary>
        private static Document ReadBody(HttpListenerRequest request)
        {
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }
            var body = new Document { ContentType = request.ContentType, Modified = DateTime.UtcNow };
            var text = Encoding.UTF8.GetString(bytes);
            if (text.Trim().Length == 0) return body;
            var contentType = request.ContentType ?? "";
            if (contentType.Length == 0 || contentType.Contains("json") || contentType.StartsWith("text/"))
            {
                try
                {
                    body.Json = DocumentStore.ParseJson(text);
                    return body;
                }
                catch (JsonException) when (!contentType.Contains("json"))
                {
                }
            }
            body.Raw = bytes;
            return body;
        }

        private static void Write(HttpListenerResponse response, Reply reply)
        {
            try
            {
                response.StatusCode = reply.Status;
                response.Headers.Add("X-Date-Modified", DocumentStore.UnixMilliseconds(reply.Modified).ToString(CultureInfo.InvariantCulture));
                byte[] bytes = new byte[0];
                if (reply.Status != 304)
                {
                    if (reply.Raw != null)
                    {
                        response.ContentType = reply.Raw.ContentType;
                        bytes = reply.Raw.Raw;
                    }
                    else if (reply.Json != null)
                    {
                        response.ContentType = "application/json; charset=utf-8";
                        bytes = Encoding.UTF8.GetBytes(reply.Json.ToString(Formatting.None));
                    }
                }
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                response.Close();
            }
        }
    }
}
