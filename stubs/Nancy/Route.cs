// Part of the stand-in for Nancy (written from the callers in Mitatix.App.SPA.Host): one route and
// its path matching. A path matches when it has as many segments as the pattern (empty segments,
// such as a trailing slash, do not count) and every literal segment equals the request's, ignoring
// case; a "{name}" segment takes any one segment, URL-decoded, as the parameter "name".
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    internal sealed class Route
    {
        private readonly string[] _segments;

        internal Route(string method, string path, Func<object, CancellationToken, Task<object>> handler)
        {
            Method = method;
            Path = path;
            Handler = handler;
            _segments = Split(path);
        }

        internal string Method { get; }

        internal string Path { get; }

        internal Func<object, CancellationToken, Task<object>> Handler { get; }

        /// <summary>Literal segments: where several routes match, the one with most of them wins.</summary>
        internal int Score => _segments.Count(s => !IsParameter(s));

        internal static string[] Split(string path) =>
            path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

        /// <summary>The parameters when the request's segments match, otherwise null.</summary>
        internal DynamicDictionary Match(string[] requestSegments)
        {
            if (requestSegments.Length != _segments.Length)
            {
                return null;
            }

            var parameters = new DynamicDictionary();
            for (var i = 0; i < _segments.Length; i++)
            {
                if (IsParameter(_segments[i]))
                {
                    parameters.Add(_segments[i].Substring(1, _segments[i].Length - 2), requestSegments[i]);
                }
                else if (!string.Equals(_segments[i], requestSegments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return parameters;
        }

        private static bool IsParameter(string segment) => segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}';
    }
}
