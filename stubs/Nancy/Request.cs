// Stand-in for Nancy's Request, written from its callers in Mitatix.App.SPA.Host: the address and
// headers it came with, the form fields (dynamic, by name) and the files of the body. A urlencoded
// body gives fields; a multipart body gives a file for each part that names a filename and a field
// for each other part. Repeated fields join with commas.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Nancy
{
    public class Request
    {
        private readonly DynamicDictionary _form = new DynamicDictionary();
        private readonly List<HttpFile> _files = new List<HttpFile>();

        internal Request(string method, string path, string contentType, byte[] body, Url url, ILookup<string, string> headers)
        {
            Method = method.ToUpperInvariant();
            Path = path;
            Url = url;
            Headers = headers;
            ContentType = contentType ?? string.Empty;
            Body = body;

            if (ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                ReadUrlEncoded(Encoding.UTF8.GetString(body));
            }
            else if (ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                ReadMultipart();
            }
        }

        internal string Method { get; }

        /// <summary>The path below the host's base address, starting with "/".</summary>
        internal string Path { get; }

        internal string ContentType { get; }

        internal byte[] Body { get; }

        public Url Url { get; }

        /// <summary>Each header's values by its name, in any case; a header not sent has none.</summary>
        public ILookup<string, string> Headers { get; }

        public dynamic Form => _form;

        public IEnumerable<HttpFile> Files => _files;

        internal DynamicDictionary FormFields => _form;

        private void ReadUrlEncoded(string text)
        {
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var name = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                _form.Add(Decode(name), Decode(value));
            }
        }

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        private void ReadMultipart()
        {
            var boundary = HeaderParameter(ContentType, "boundary");
            if (string.IsNullOrEmpty(boundary))
            {
                return;
            }

            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var position = IndexOf(Body, delimiter, 0);
            while (position >= 0)
            {
                var partStart = position + delimiter.Length;
                // "--" after a delimiter closes the body.
                if (partStart + 1 < Body.Length && Body[partStart] == '-' && Body[partStart + 1] == '-')
                {
                    return;
                }

                var headersEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                var next = IndexOf(Body, delimiter, partStart);
                if (headersEnd < 0 || next < 0 || headersEnd > next)
                {
                    return;
                }

                // The CRLF before the next delimiter belongs to the delimiter, not to the content.
                var contentStart = headersEnd + 4;
                var contentEnd = next >= 2 && Body[next - 2] == '\r' && Body[next - 1] == '\n' ? next - 2 : next;
                ReadPart(Encoding.UTF8.GetString(Body, partStart, headersEnd - partStart), contentStart, Math.Max(contentEnd, contentStart));
                position = next;
            }
        }

        private void ReadPart(string headers, int start, int end)
        {
            string disposition = null;
            foreach (var line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                {
                    disposition = line.Substring("Content-Disposition:".Length);
                }
            }

            var name = HeaderParameter(disposition, "name");
            if (name == null)
            {
                return;
            }

            var content = new byte[end - start];
            Array.Copy(Body, start, content, 0, content.Length);
            if (HeaderParameter(disposition, "filename") != null)
            {
                _files.Add(new HttpFile(name, new MemoryStream(content, false)));
            }
            else
            {
                _form.Add(name, Encoding.UTF8.GetString(content));
            }
        }

        /// <summary>The value of "name=value" (quoted or not) among the ";"-separated parts of a header.</summary>
        private static string HeaderParameter(string header, string name)
        {
            if (header == null)
            {
                return null;
            }

            foreach (var part in header.Split(';'))
            {
                var equals = part.IndexOf('=');
                if (equals > 0 && string.Equals(part.Substring(0, equals).Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(equals + 1).Trim().Trim('"');
                }
            }

            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
