// Stand-in for Nancy's AddDirectory convention, written from its caller in Mitatix.App.SPA.Host
// (AddDirectory("/", "/wwwroot/")): a GET or HEAD whose path lies below requestedPath is answered
// with the file at the rest of the path below contentPath in the application's root folder, when
// that file exists there; otherwise the convention does not answer and the routes are tried.
using System;
using System.Collections.Generic;
using System.IO;
using Nancy.Responses;

namespace Nancy.Conventions
{
    public static class StaticContentsConventionsExtensions
    {
        public static void AddDirectory(this IList<Func<NancyContext, string, Response>> conventions, string requestedPath, string contentPath)
        {
            var prefix = "/" + requestedPath.Trim('/');
            prefix = prefix.Length > 1 ? prefix + "/" : prefix;

            conventions.Add((context, rootPath) =>
            {
                var request = context.Request;
                var path = request.Path.TrimEnd('/') + "/";
                if ((request.Method != "GET" && request.Method != "HEAD") || !path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                var directory = Path.GetFullPath(Path.Combine(rootPath, contentPath.Trim('/')));
                var file = Path.GetFullPath(Path.Combine(directory, Uri.UnescapeDataString(path.Substring(prefix.Length).TrimEnd('/'))));
                if (!file.StartsWith(directory + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                {
                    return null;
                }

                return new StreamResponse(() => File.OpenRead(file), MimeTypes.GetMimeType(file));
            });
        }
    }
}
