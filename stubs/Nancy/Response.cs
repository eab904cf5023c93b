// Stand-in for Nancy's Response, written from its callers in Mitatix.App.SPA.Host: a status code, a
// content type, headers and a body written to the output stream; a string converts to an HTML
// response carrying that text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nancy
{
    public class Response
    {
        public Response()
        {
            StatusCode = HttpStatusCode.OK;
            ContentType = "text/html";
            Contents = stream => { };
        }

        public HttpStatusCode StatusCode { get; set; }

        public string ContentType { get; set; }

        /// <summary>Writes the body to the output stream.</summary>
        public Action<Stream> Contents { get; set; }

        internal IDictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static implicit operator Response(string contents)
        {
            var bytes = Encoding.UTF8.GetBytes(contents ?? string.Empty);
            return new Response { Contents = stream => stream.Write(bytes, 0, bytes.Length) };
        }
    }
}
