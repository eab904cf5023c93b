// Stand-in for the program's REST micro-services: the documents they hold, kept in memory by path.
// The rules (a path is the request path below the server's address, compared ignoring case; the rules of
// particular services are in ServiceRules.cs):
// - A path holds one document. A document that is a JSON array is a collection: its elements are items,
//   addressed as "<collection path>/<their _id>" (also when the collection is itself an item's field).
// - GET answers the document at the path, or the item of the collection one level up. On a collection,
//   "$filter=eq(a.b,value)" (also ne, and, or, not) and plain "name=value" parameters pick the items
//   (a plain parameter only tests items that have that field). 304 when the caller's X-Date-Modified
//   (Unix seconds) is not older than the document's last change in whole seconds.
// - POST to a collection adds the body as an item (given a new _id when it has none; merged into the item
//   with its _id when there is one) and answers it; POST or PUT to an item merges the body's fields into
//   it; to a path holding nothing stores the body there (as an item of the collection one level up when
//   there is one). An empty POST (start a job, generate a product) stores nothing and answers [] (the
//   spectral-classification product generations are answered by ServiceRules.cs).
// - POST or PUT to ".../lock" takes the lock for the caller (lockedBy, lockExpires in Unix seconds, an
//   hour ahead): 201, or 403 with the lock while another user holds it; POST ".../lock/release" drops it.
// - DELETE removes the document or the item; with a JSON body on a collection it removes the items that
//   match the body (by _id, else by every field given). It answers what remains one level up.
// - A body that is not JSON is kept as it came and answered with its content type.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MicroServices
{
    public class Document
    {
        public JToken Json;
        public byte[] Raw;
        public string ContentType;
        public DateTime Modified;
        public NameValueCollection Headers;   // a request body's: the request's headers
    }

    public class Reply
    {
        public int Status;
        public JToken Json;
        public Document Raw;
        public DateTime Modified;

        public Reply(int status, JToken json, DateTime modified)
        {
            Status = status;
            Json = json;
            Modified = modified;
        }
    }

    public partial class DocumentStore
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly TimeSpan LockLifetime = TimeSpan.FromHours(1);
        private static readonly JsonMergeSettings MergeSettings = new JsonMergeSettings
        {
            MergeArrayHandling = MergeArrayHandling.Replace,
            MergeNullValueHandling = MergeNullValueHandling.Ignore,
            PropertyNameComparison = StringComparison.OrdinalIgnoreCase,
        };

        private readonly Dictionary<string, Document> _documents = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
        private readonly object _gate = new object();
        private long _nextId;

        public int Count => _documents.Count;

        /// <summary>
        /// Loads every file below the folder: "a/b/c.json" is the document at path "a/b/c"; any other
        /// file is served as it is under its own name. The sign-in service's folder "security" is left out.
        /// </summary>
        public static DocumentStore Load(string folder)
        {
            var store = new DocumentStore();
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                var relative = file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                if (relative.StartsWith("security/", StringComparison.OrdinalIgnoreCase)) continue;
                var document = new Document { Modified = File.GetLastWriteTimeUtc(file) };
                if (relative.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                {
                    relative = relative.Substring(0, relative.Length - ".json".Length);
                    document.Json = ParseJson(File.ReadAllText(file));
                }
                else
                {
                    document.Raw = File.ReadAllBytes(file);
                    document.ContentType = ContentTypeOf(file);
                }
                store._documents[NormalizePath(relative)] = document;
            }
            return store;
        }

        public static string NormalizePath(string path)
            => string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString));

        /// <summary>Parses JSON keeping date-like strings as strings.</summary>
        public static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                var token = JToken.Load(reader);
                if (reader.Read()) throw new JsonReaderException("unexpected text after the JSON value");
                return token;
            }
        }

        public static long UnixSeconds(DateTime utc) => (long)(utc - Epoch).TotalSeconds;

        public Reply Get(string path, string query, double? callerModified, JObject user)
        {
            lock (_gate)
            {
                var byRule = GetByRule(path, DateTime.UtcNow) ?? StatusWithChanges(path, query);
                if (byRule != null) return byRule;
                var found = Find(path);
                if (found == null) return NotFound(path);
                if (callerModified.HasValue && callerModified.Value >= UnixSeconds(found.Document.Modified))
                {
                    return new Reply(304, null, found.Document.Modified);
                }
                if (found.Document.Raw != null) return new Reply(200, null, found.Document.Modified) { Raw = found.Document };
                return new Reply(200, View(Select(found.Item, query), user), found.Document.Modified);
            }
        }

        /// <summary>Whether the path holds a file that is not JSON (e.g. an image below storage/).</summary>
        public bool HoldsFile(string path)
        {
            lock (_gate)
            {
                return _documents.TryGetValue(NormalizePath(path), out var document) && document.Raw != null;
            }
        }

        public Reply Put(string path, Document body, JObject user) => Save(path, body, user, isPost: false);

        public Reply Post(string path, Document body, JObject user) => Save(path, body, user, isPost: true);

        private Reply Save(string path, Document body, JObject user, bool isPost)
        {
            lock (_gate)
            {
                var now = DateTime.UtcNow;
                var byRule = SaveByRule(path, body, user, isPost, now);
                if (byRule != null) return byRule;
                var segments = path.Split('/');
                var last = segments[segments.Length - 1];

                if (isPost && segments.Length > 1 && last.Equals("release", StringComparison.OrdinalIgnoreCase)
                    && segments[segments.Length - 2].Equals("lock", StringComparison.OrdinalIgnoreCase))
                {
                    var lockPath = path.Substring(0, path.Length - "/release".Length);
                    var held = Find(lockPath);
                    if (held != null) Remove(held, now);
                    return new Reply(200, held?.Item ?? new JObject(), now);
                }

                if (last.Equals("lock", StringComparison.OrdinalIgnoreCase))
                {
                    return TakeLock(path, body, (string)user["username"], now, isPost);
                }

                if (body.Raw != null)
                {
                    _documents[path] = new Document { Raw = body.Raw, ContentType = body.ContentType, Modified = now };
                    Uploaded(path, now);
                    return new Reply(200, new JObject(), now);
                }

                var found = Find(path);
                if (body.Json == null)
                {
                    // An empty POST (start a job, generate a product) stores nothing.
                    return new Reply(200, new JArray(), now);
                }

                if (isPost && found != null && found.Collection == null && found.Item is JArray collection)
                {
                    var added = new JArray();
                    foreach (var item in body.Json is JArray many ? many.ToList() : new List<JToken> { body.Json })
                    {
                        added.Add(Add(path, collection, item, user));
                    }
                    found.Document.Modified = now;
                    return new Reply(200, body.Json is JArray || AnswersList(path) ? added.DeepClone() : added[0].DeepClone(), now);
                }

                return new Reply(200, Store(path, found, body.Json, now).DeepClone(), now);
            }
        }

        private Reply TakeLock(string path, Document body, string user, DateTime now, bool isPost)
        {
            var found = Find(path);
            var current = found?.Item as JObject;
            var lockedBy = (string)current?.GetValue("lockedBy", StringComparison.OrdinalIgnoreCase);
            var expires = (double?)current?.GetValue("lockExpires", StringComparison.OrdinalIgnoreCase) ?? 0;
            if (lockedBy != null && !lockedBy.Equals(user, StringComparison.OrdinalIgnoreCase) && expires > (now - Epoch).TotalSeconds)
            {
                return new Reply(403, current.DeepClone(), found.Document.Modified);
            }
            var update = body.Json as JObject ?? new JObject();
            update = (JObject)update.DeepClone();
            SetField(update, "lockedBy", user);
            SetField(update, "lockExpires", (long)(now + LockLifetime - Epoch).TotalSeconds);
            IdsOf(path, update);
            return new Reply(isPost ? 201 : 200, Store(path, found, update, now).DeepClone(), now);
        }

        public Reply Delete(string path, Document body)
        {
            lock (_gate)
            {
                var now = DateTime.UtcNow;
                var byRule = DeleteByRule(path, body, now);
                if (byRule != null) return byRule;
                var found = Find(path);
                if (found == null) return NotFound(path);

                if (body.Json is JObject pattern && found.Collection == null && found.Item is JArray collection)
                {
                    foreach (var item in collection.Where(i => Matches(i, pattern)).ToList()) item.Remove();
                    found.Document.Modified = now;
                    return new Reply(200, collection.DeepClone(), now);
                }

                Remove(found, now);
                if (found.Collection != null) return new Reply(200, found.Collection.DeepClone(), now);
                var cut = path.LastIndexOf('/');
                var parent = cut > 0 ? Find(path.Substring(0, cut)) : null;
                return new Reply(200, (parent?.Item ?? found.Item ?? new JObject()).DeepClone(), now);
            }
        }

        private class Found
        {
            public string Key;          // the path
            public Document Document;   // the document at the path, or the collection holding the item
            public JArray Collection;   // set when the path names an item of a collection
            public JToken Item;         // what the path names
        }

        private Found Find(string path)
        {
            if (_documents.TryGetValue(path, out var document))
            {
                return new Found { Key = path, Document = document, Item = document.Json };
            }
            var cut = path.LastIndexOf('/');
            var parent = cut > 0 ? Find(path.Substring(0, cut)) : null;
            var field = parent?.Item is JObject owner ? FieldOfPath(owner, path.Substring(cut + 1)) : null;
            if (field != null) return new Found { Key = path, Document = parent.Document, Item = field };
            if (parent?.Item is JArray collection)
            {
                var id = path.Substring(cut + 1);
                var item = collection.FirstOrDefault(i => i is JObject o && string.Equals((string)o["_id"], id, StringComparison.OrdinalIgnoreCase));
                if (item != null) return new Found { Key = path, Document = parent.Document, Collection = collection, Item = item };
            }
            return null;
        }

        /// <summary>Adds an item to a collection (or merges it into the item with its _id); returns what is held.</summary>
        private JToken Add(string path, JArray collection, JToken item, JObject user)
        {
            var copy = item.DeepClone();
            if (!(copy is JObject o))
            {
                collection.Add(copy);
                return copy;
            }
            var id = (string)o["_id"];
            if (collection.FirstOrDefault(i => i is JObject e && !string.IsNullOrEmpty(id) && string.Equals((string)e["_id"], id, StringComparison.OrdinalIgnoreCase)) is JObject existing)
            {
                Identify(o);
                existing.Merge(o, MergeSettings);
                return existing;
            }
            Complete(path, o, user);
            if (string.IsNullOrEmpty((string)o["_id"])) o["_id"] = NewId();
            collection.Add(o);
            return o;
        }

        /// <summary>Merges into what the path names, or stores the body there; returns what is stored.</summary>
        private JToken Store(string path, Found found, JToken body, DateTime now)
        {
            body = body.DeepClone();
            if (body is JObject identified) Identify(identified);
            if (found != null && found.Item is JObject existing && body is JObject fields)
            {
                existing.Merge(fields, MergeSettings);
                found.Document.Modified = now;
                return existing;
            }
            if (found?.Collection != null)
            {
                found.Item.Replace(body);
                found.Document.Modified = now;
                return body;
            }
            var cut = path.LastIndexOf('/');
            if (cut > 0 && _documents.TryGetValue(path.Substring(0, cut), out var parent) && parent.Json is JArray collection && body is JObject item)
            {
                if (string.IsNullOrEmpty((string)item["_id"])) item["_id"] = path.Substring(cut + 1);
                collection.Add(item);
                parent.Modified = now;
                return item;
            }
            _documents[path] = new Document { Json = body, Modified = now };
            return body;
        }

        private void Remove(Found found, DateTime now)
        {
            if (found.Collection != null)
            {
                found.Item.Remove();
                found.Document.Modified = now;
                return;
            }
            _documents.Remove(found.Key);
        }

        private static void SetField(JObject item, string name, JToken value)
        {
            var existing = item.Properties().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existing != null) existing.Value = value;
            else item[name] = value;
        }

        private string NewId()
        {
            // 24 hex digits like the services' own ids: the time in seconds, then a counter.
            var seconds = (long)(DateTime.UtcNow - Epoch).TotalSeconds;
            return seconds.ToString("x8") + (++_nextId).ToString("x16");
        }

        private static Reply NotFound(string path)
            => new Reply(404, Problem(404, "Not Found", "nothing is held at " + path), DateTime.UtcNow);

        public static JObject Problem(int status, string title, string detail)
            => new JObject { ["code"] = status.ToString(CultureInfo.InvariantCulture), ["status"] = status, ["title"] = title, ["detail"] = detail };

        private static bool Matches(JToken item, JObject pattern)
        {
            var id = (string)pattern["_id"];
            if (!string.IsNullOrEmpty(id)) return string.Equals((string)item["_id"], id, StringComparison.OrdinalIgnoreCase);
            return item is JObject o && pattern.Properties().Where(p => p.Value.Type != JTokenType.Null)
                .All(p => JToken.DeepEquals(o.GetValue(p.Name, StringComparison.OrdinalIgnoreCase), p.Value));
        }

        #region Query

        /// <summary>The items of a collection that the query's filters pick; anything else as it is.</summary>
        private static JToken Select(JToken json, string query)
        {
            if (!(json is JArray collection) || string.IsNullOrEmpty(query) || query == "?")
            {
                return json?.DeepClone();
            }
            var tests = new List<Func<JToken, bool>>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                var name = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                if (name == "$filter")
                {
                    tests.Add(item => Evaluate(value, item));
                }
                else if (!name.StartsWith("$"))
                {
                    tests.Add(item => !(FieldOf(item, name) is JValue field) || Text(field) == null
                        || string.Equals(Text(field), value, StringComparison.OrdinalIgnoreCase));
                }
            }
            return new JArray(collection.Where(item => tests.All(test => test(item))).Select(item => item.DeepClone()));
        }

        /// <summary>Evaluates eq(field,value), ne(field,value), and(...), or(...), not(...).</summary>
        private static bool Evaluate(string expression, JToken item)
        {
            expression = expression.Trim();
            var open = expression.IndexOf('(');
            if (open <= 0 || !expression.EndsWith(")")) throw new FormatException("unreadable $filter: " + expression);
            var op = expression.Substring(0, open).Trim().ToLowerInvariant();
            var args = SplitArguments(expression.Substring(open + 1, expression.Length - open - 2));
            switch (op)
            {
                case "and": return args.All(a => Evaluate(a, item));
                case "or": return args.Any(a => Evaluate(a, item));
                case "not": return !Evaluate(args.Single(), item);
                case "eq":
                case "ne":
                    if (args.Count != 2) throw new FormatException("unreadable $filter: " + expression);
                    var field = FieldOf(item, args[0].Trim()) as JValue;
                    var equal = string.Equals(field == null ? null : Text(field), Unquote(args[1].Trim()), StringComparison.OrdinalIgnoreCase);
                    return op == "eq" ? equal : !equal;
                default:
                    throw new FormatException("unknown $filter operator: " + op);
            }
        }

        private static List<string> SplitArguments(string text)
        {
            var args = new List<string>();
            int depth = 0, start = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0)
                {
                    args.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            args.Add(text.Substring(start));
            return args;
        }

        private static JToken FieldOf(JToken item, string dottedName)
        {
            foreach (var name in dottedName.Split('.'))
            {
                item = (item as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
                if (item == null) return null;
            }
            return item;
        }

        private static string Text(JValue value)
        {
            if (value.Type == JTokenType.Null) return null;
            if (value.Type == JTokenType.Boolean) return (bool)value ? "true" : "false";
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static string Unquote(string value)
            => value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0]
                ? value.Substring(1, value.Length - 2)
                : value;

        #endregion

        public static string ContentTypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".tif":
                case ".tiff": return "image/tiff";
                case ".csv": return "text/csv";
                case ".txt": return "text/plain; charset=utf-8";
                default: return "application/octet-stream";
            }
        }
    }
}
