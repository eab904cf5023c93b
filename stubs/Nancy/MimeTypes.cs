// Stand-in for Nancy's MimeTypes, written from its callers in Mitatix.App.SPA.Host (and the static
// content it serves): the MIME type of a file name by its extension; unknown extensions give
// application/octet-stream.
using System;
using System.Collections.Generic;
using System.IO;

namespace Nancy
{
    public static class MimeTypes
    {
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html" }, { ".htm", "text/html" }, { ".css", "text/css" },
            { ".js", "application/javascript" }, { ".mjs", "application/javascript" },
            { ".json", "application/json" }, { ".map", "application/json" }, { ".xml", "application/xml" },
            { ".txt", "text/plain" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" }, { ".bmp", "image/bmp" }, { ".svg", "image/svg+xml" }, { ".ico", "image/x-icon" },
            { ".tif", "image/tiff" }, { ".tiff", "image/tiff" }, { ".webp", "image/webp" },
            { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/ttf" }, { ".otf", "font/otf" },
            { ".eot", "application/vnd.ms-fontobject" }, { ".wasm", "application/wasm" }, { ".pdf", "application/pdf" }
        };

        public static string GetMimeType(string fileName)
        {
            return Types.TryGetValue(Path.GetExtension(fileName) ?? string.Empty, out var type) ? type : "application/octet-stream";
        }
    }
}
