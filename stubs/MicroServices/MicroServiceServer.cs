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
// holds the sign-in accounts and is never served (see SignInService).
//
// Every request but the sign-in service's (security/...), storage links and the shared spectral library
// needs "Authorization: Bearer <token from the sign-in>" (else 401); the new-password call takes the token
// that the one-time code was answered with.
// The shared spectral library (the start's SpectralLibraryUrl, <url>spectral-library/{sensor}_{fileType}.csv
// from data/spectral-library/) stands in for a public static-file host: a GET there needs no token.
// Storage: files below data/storage/ are reached without a token, through links signed by this server
// (as a storage service's pre-signed links are): "<url>storage/...?expires=<Unix seconds>&signature=..."
// for one method (GET or PUT), valid for an hour; anything else there is 403.
// - A GET of a document whose whole content is a JSON string naming a stored file ("storage/images/a.png",
//   relative to --data) answers, as text/plain, a GET link to that file (how image products are fetched).
// - A PUT to "jobmanager/v1/import/.../boreholejob/{job}/boxjob/{boxJob}/url" answers {"uploadUrl": a PUT
//   link to storage/uploads/{job}/{boxJob}.<type from the body's contentType>, "s3Key", "expiresInSeconds"};
//   the link takes the file's bytes (see ServiceRules.cs for what that does to the job).
// Answers are JSON (application/json) and carry X-Date-Modified (whole Unix seconds of the document's last
// change, as the program reads and sends it back); a GET whose X-Date-Modified (Unix seconds, or milliseconds
// above 1e12) is not older, to the second, gets 304 without a body.
// Failures answer 4xx/5xx with {"code", "status", "title", "detail"}, the shape of ProblemDetailsDTO.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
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
        private readonly byte[] _linkKey = Guid.NewGuid().ToByteArray();
        private Thread _loop;
        private static readonly TimeSpan LinkLifetime = TimeSpan.FromHours(1);
        private static readonly Regex UploadUrl = new Regex("^jobmanager/v1/import/.+/boreholejob/([^/]+)/boxjob/([^/]+)/url$", RegexOptions.IgnoreCase);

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
            if (path.StartsWith("security/", StringComparison.OrdinalIgnoreCase))
            {
                return AnswerSignIn(request, path);
            }
            if (path.StartsWith("storage/", StringComparison.OrdinalIgnoreCase))
            {
                return AnswerStorage(request, path);
            }
            if (path.StartsWith("spectral-library/", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "GET")
            {
                return _store.Get(path, null, null, null);
            }

            var user = _signIn.VerifyBearer(request.Headers["Authorization"]);
            if (user == null) return Refuse(401, "Unauthorized", "sign in first: no valid bearer token");

            switch (request.HttpMethod)
            {
                case "GET":
                    var reply = _store.Get(path, request.Url.Query, ModifiedSeconds(request.Headers["X-Date-Modified"]), user);
                    var file = (reply.Json as JValue)?.Value as string;
                    if (file == null || !_store.HoldsFile(file)) return reply;
                    return new Reply(200, null, reply.Modified) { Raw = new Document { ContentType = "text/plain; charset=utf-8", Raw = Encoding.UTF8.GetBytes(Link(request, file, "GET")) } };
                case "PUT":
                    var uploadUrl = UploadUrl.Match(path);
                    if (!uploadUrl.Success) return _store.Put(path, ReadBody(request), user);
                    var key = _store.UploadKey(uploadUrl.Groups[1].Value, uploadUrl.Groups[2].Value, (string)ReadBody(request).Json?["contentType"]);
                    return key == null
                        ? Refuse(404, "Not Found", "no such box job: " + path)
                        : new Reply(200, new JObject { ["uploadUrl"] = Link(request, key, "PUT"), ["s3Key"] = key, ["expiresInSeconds"] = (int)LinkLifetime.TotalSeconds }, DateTime.UtcNow);
                case "POST":
                    return _store.Post(path, ReadBody(request), user);
                case "DELETE":
                    return _store.Delete(path, ReadBody(request));
                default:
                    return Refuse(405, "Method Not Allowed", request.HttpMethod + " is not offered");
            }
        }

        private Reply AnswerSignIn(HttpListenerRequest request, string path)
        {
            if (request.HttpMethod != "POST") return Refuse(405, "Method Not Allowed", "the sign-in service takes POST");
            var body = ReadBody(request).Json;
            if (path.Equals(SignInService.SignInPath, StringComparison.OrdinalIgnoreCase))
            {
                return Answered(_signIn.SignIn(body), 401, "Unauthorized", "unknown username or wrong password");
            }
            if (path.Equals(SignInService.ResetRequestPath, StringComparison.OrdinalIgnoreCase))
            {
                return Answered(_signIn.RequestReset(body) ? new JObject() : null, 404, "Not Found", "no account has that e-mail");
            }
            if (path.Equals(SignInService.ResetCodePath, StringComparison.OrdinalIgnoreCase))
            {
                return Answered(_signIn.ConfirmCode(body), 401, "Unauthorized", "wrong or used one-time code");
            }
            if (path.Equals(SignInService.NewPasswordPath, StringComparison.OrdinalIgnoreCase))
            {
                var user = _signIn.VerifyBearer(request.Headers["Authorization"]);
                if (user == null) return Refuse(401, "Unauthorized", "confirm the one-time code first");
                return Answered(_signIn.SetPassword(user, body) ? new JObject() : null, 400, "Bad Request", "the new password is empty or not confirmed");
            }
            return Refuse(404, "Not Found", "the sign-in stand-in offers no " + path);
        }

        /// <summary>A storage file through a signed link: GET answers its bytes, PUT stores them.</summary>
        private Reply AnswerStorage(HttpListenerRequest request, string path)
        {
            var expires = request.QueryString["expires"] ?? "";
            if (!long.TryParse(expires, out var until) || until < DateTimeOffset.UtcNow.ToUnixTimeSeconds()
                || request.QueryString["signature"] != Signature(request.HttpMethod, path, expires))
            {
                return Refuse(403, "Forbidden", "not a valid signed link for " + request.HttpMethod);
            }
            if (request.HttpMethod == "GET") return _store.Get(path, null, null, null);
            var body = ReadBody(request, raw: true);
            body.ContentType = body.ContentType ?? DocumentStore.ContentTypeOf(path);
            return _store.Put(path, body, null);
        }

        /// <summary>A link on the address the caller used, signed for one method.</summary>
        private string Link(HttpListenerRequest request, string file, string method)
        {
            var expires = (DateTimeOffset.UtcNow + LinkLifetime).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            return request.Url.GetLeftPart(UriPartial.Authority) + _basePath + file
                + "?expires=" + expires + "&signature=" + Signature(method, DocumentStore.NormalizePath(file), expires);
        }

        private string Signature(string method, string path, string expires)
        {
            using (var hmac = new HMACSHA256(_linkKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + " " + path.ToLowerInvariant() + " " + expires)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>200 with the answer, or the refusal when there is none.</summary>
        private static Reply Answered(JToken answer, int status, string title, string detail)
            => answer != null ? new Reply(200, answer, DateTime.UtcNow) : Refuse(status, title, detail);

        private static Reply Refuse(int status, string title, string detail)
            => new Reply(status, DocumentStore.Problem(status, title, detail), DateTime.UtcNow);

        /// <summary>The X-Date-Modified header as Unix seconds; values above 1e12 are milliseconds.</summary>
        private static double? ModifiedSeconds(string header)
        {
            if (string.IsNullOrWhiteSpace(header)) return null;
            if (!double.TryParse(header.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException("unreadable X-Date-Modified: " + header);
            }
            return value > 1.0e12 ? value / 1000 : value;
        }

        /// <summary>The request body: JSON when it reads as JSON (unless raw), else kept as it came; empty gives neither.</summary>
        private static Document ReadBody(HttpListenerRequest request, bool raw = false)
        {
            byte[] bytes;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                bytes = buffer.ToArray();
            }
            var body = new Document { ContentType = request.ContentType, Modified = DateTime.UtcNow, Headers = request.Headers };
            var text = Encoding.UTF8.GetString(bytes);
            if (!raw && text.Trim().Length == 0) return body;
            var contentType = request.ContentType ?? "";
            if (!raw && (contentType.Length == 0 || contentType.Contains("json") || contentType.StartsWith("text/")))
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
                response.Headers.Add("X-Date-Modified", DocumentStore.UnixSeconds(reply.Modified).ToString(CultureInfo.InvariantCulture));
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
