/*
 * Turns typed objects or rows of strings into CSV text. SerializeObjects and SerializeArray build
 * the whole text by appending, with CRLF breaks, the lines lazily yielded by SerializePerObject
 * and SerializePerLine. Object rows come from reflection over the properties declared on T,
 * ordered and named through CsvOption. Every field goes through ToRfc4180, which formats with
 * CsvFormatProvider and quotes fields that hold quotes, line breaks or the separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IXTADOR.Shared.Services.Files
{
    public static class CsvConverter
    {
        /// <summary>
        /// Default only; every public method takes its own separator, and ToRfc4180 quotes fields
        /// containing whichever one is in use.
        /// </summary>
        public const char Separator = ',';
        /// <summary>
        /// CRLF, the record terminator RFC 4180 uses.
        /// </summary>
        public const string LineBreak = "\r\n";

        /// <summary>
        /// Each inner sequence becomes one record; nothing pads them, so records may hold different
        /// numbers of fields.
        /// </summary>
        public static string SerializeArray(IEnumerable<IEnumerable<string>> objects, char separator = Separator)
        {
            // A starting guess of ten characters per record; the builder grows past it as needed.
            var builder = new StringBuilder(objects.Count() * 10);

            var linesCount = objects.Count();
            int i = 0;

            foreach (var row in SerializePerLine(objects, separator))
            {
                builder.Append(row);
                i++;

                if (i <= linesCount)
                {
                    builder.Append(LineBreak);
                }
            }

            return builder.ToString();
        }

        public static string SerializeObjects<T>(IEnumerable<T> objects, char separator = Separator, bool header = true)
        {
            var builder = new StringBuilder((objects.Count() * 10) + (header ? 10 : 0));

            var linesCount = objects.Count();
            int i = 0;

            foreach (var row in SerializePerObject(objects, separator, header))
            {
                builder.Append(row);
                i++;

                if (i <= linesCount)
                {
                    builder.Append(LineBreak);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Lazy: the reflection and the header run only when the result is first enumerated, and
        /// each object is read as the caller advances.
        /// </summary>
        public static IEnumerable<string> SerializePerObject<T>(IEnumerable<T> objectlist, char separator = Separator, bool header = true)
        {
            var typeInfo = typeof(T).GetTypeInfo();
            // DeclaredProperties lists every property declared on T itself but none inherited.
            // GetOrder gives -1 to properties without CsvOption, so they sort before orders of 0
            // or more, and the stable OrderBy keeps reflection's order among equal values.
            var propertyInfos = typeInfo.DeclaredProperties.OrderBy(x => x.GetOrder()).ToArray();

            if (header)
            {
                var headers = string.Join(separator.ToString(), propertyInfos.Select(p => p.GetName()).ToArray());
                yield return headers;
            }

            foreach (var o in objectlist)
            {
                // ToRfc4180 is an extension method, so a null property value reaches its null
                // check and becomes an empty field instead of throwing.
                var values = string.Join(separator.ToString(), propertyInfos.Select(p => p.GetValue(o, null).ToRfc4180(separator)).ToArray());
                yield return values;
            }
        }

        public static IEnumerable<string> SerializePerLine(IEnumerable<IEnumerable<string>> objectlist, char separator = Separator)
        {
            foreach (var o in objectlist)
            {
                var values = string.Join(separator.ToString(), o.Select(p => p.ToRfc4180(separator)).ToArray());
                yield return values;
            }
        }

        /// <summary>
        /// Example with separator ',': the text a"b contains a quote, so it is written as "a""b"
        /// with the inner quote doubled and the whole field wrapped.
        /// </summary>
        private static string ToRfc4180(this object obj, char separator)
        {
            if (obj == null)
            {
                return "";
            }

            // CsvFormatProvider makes numbers use '.' as decimal point whatever the current
            // culture, so 1.5 stays 1.5; with '.' as separator that field is then quoted.
            var value = Convert.ToString(obj, CsvFormatProvider.Instance);

            bool mustQuote = value.IndexOfAny(new[]
            {
                '\n',
                '\r',
                '"',
                separator
            }) >= 0;

            if (mustQuote)
            {
                value = value.Replace("\"", "\"\"");

                return "\"" + value + "\"";
            }

            return value;
        }

        /// <summary>
        /// Only a CsvOption placed directly on the property counts; a null Name falls back to the
        /// property's own name.
        /// </summary>
        private static string GetName(this PropertyInfo propertyInfo)
        {
            var attr = propertyInfo.GetCustomAttributes(typeof(CsvOption), false).FirstOrDefault() as CsvOption;

            if (attr == null
            || attr.Name == null)
            {
                return propertyInfo.Name;
            }

            return attr.Name;
        }

        /// <summary>
        /// A missing attribute gives -1, the same as CsvOption's default, so an attribute that sets
        /// only Name sorts with unattributed properties.
        /// </summary>
        private static int GetOrder(this PropertyInfo propertyInfo)
        {
            var attr = propertyInfo.GetCustomAttributes(typeof(CsvOption), false).FirstOrDefault() as CsvOption;

            if (attr == null)
            {
                return -1;
            }

            return attr.Order;
        }
    }
}
