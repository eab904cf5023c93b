using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace Mitatix.App
{
    /// <summary>
    /// Appends one tab-separated line (time, then the fields) to a file; a dictionary field is
    /// written as key=value pairs.
    /// </summary>
    internal static class LocalLog
    {
        private static readonly object Lock = new object();

        public static void Append(string path, params object[] fields)
        {
            var line = string.Join("\t", new object[] { DateTime.Now.ToString("o") }.Concat(fields).Select(Text));
            lock (Lock)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        private static string Text(object field)
        {
            if (field is IDictionary dictionary)
            {
                return string.Join(";", dictionary.Keys.Cast<object>().Select(k => $"{k}={dictionary[k]}"));
            }
            return field?.ToString().Replace(Environment.NewLine, " ") ?? "";
        }
    }
}
