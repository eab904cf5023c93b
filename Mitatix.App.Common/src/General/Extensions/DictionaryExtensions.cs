/*
 * Helpers for two-level maps, in which an outer dictionary keyed by one key holds inner
 * dictionaries keyed by a second. Lookups report a miss at either level as default or false, Add
 * creates the inner level on first use, and a sequence of pairs can be copied into a new
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.General.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A null sequence gives an empty dictionary, and a repeated key makes Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> original)
        {
            var result = new Dictionary<TKey, TValue>();

            if (original == null)
            {
                return result;
            }

            foreach (var kvp in original)
            {
                result.Add(kvp.Key, kvp.Value);
            }

            return result;
        }

        /// <summary>
        /// A missing outer key and a missing inner key both return default, so a stored default
        /// value cannot be told apart from a miss; use TryGetValue for that.
        /// </summary>
        public static TValue GetValueOrDefault<TKey1, TKey2, TValue>(
            this Dictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2)
        {
            if (dict.TryGetValue(key1, out Dictionary<TKey2, TValue> secondLayer) &&
                secondLayer.TryGetValue(key2, out TValue value))
            {
                return value;
            }

            return default(TValue);
        }

        public static bool TryGetValue<TKey1, TKey2, TValue>(
            this IDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2,
            out TValue value)
        {
            if (dict.TryGetValue(key1, out Dictionary<TKey2, TValue> secondLayer) &&
                secondLayer.TryGetValue(key2, out value))
            {
                return true;
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// The indexer overwrites, so Add("a", 1, x) followed by Add("a", 1, y) leaves y, and no
        /// duplicate-key error is raised.
        /// </summary>
        public static void Add<TKey1, TKey2, TValue>(
            this IDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2,
            TValue value)
        {
            if (!dict.TryGetValue(key1, out Dictionary<TKey2, TValue> secondLayer))
            {
                secondLayer = new Dictionary<TKey2, TValue>();
                dict[key1] = secondLayer;
            }

            secondLayer[key2] = value;
        }

        public static bool TryGetAllValues<TKey1, TKey2, TValue>(
            this IDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            out IEnumerable<TValue> values)
        {
            if (dict.TryGetValue(key1, out Dictionary<TKey2, TValue> secondLayer))
            {
                // Values is a live view of the inner dictionary, not a copy, so later changes to
                // that layer show through.
                values = secondLayer.Values;
                return true;
            }

            values = null;
            return false;
        }

        /// <summary>
        /// Scans inner values in dictionary enumeration order, which is not defined, and returns
        /// the first match, or default when none matches.
        /// </summary>
        public static TValue FirstOrDefaultInnerValue<TKey1, TKey2, TValue>(
            this Dictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            Func<TValue, bool> predicate)
        {
            foreach (var innerDict in dict.Values)
            {
                foreach (TValue value in innerDict.Values)
                {
                    if (predicate(value))
                    {
                        return value;
                    }
                }
            }

            return default(TValue);
        }
    }
}
