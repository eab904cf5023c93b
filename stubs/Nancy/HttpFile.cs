// Stand-in for Nancy's HttpFile, written from its callers in Mitatix.App.SPA.Host: one file part of a
// multipart/form-data body, its field name (Key) and its content (Value).
using System.IO;

namespace Nancy
{
    public class HttpFile
    {
        internal HttpFile(string key, Stream value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public Stream Value { get; }
    }
}
