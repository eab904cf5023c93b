/*
 * Provides the same two-level lookup, insert and search helpers as DictionaryExtensions for a
 * SafeDictionary outer map whose inner layer is either a ConcurrentDictionary or a plain
 * Dictionary, mostly with one overload per inner type. The outer map is used only through
 * TryGetValue, GetOrAdd and Values, and a pair sequence can be copied into a new
 * ConcurrentDictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Mitatix.App.Common.General.Extensions
{
    public static class SafeDictionaryExtensions
    {
        /// <summary>
        /// A null sequence gives an empty result. TryAdd ignores a repeated key, so the first value
        /// wins: [(k,1),(k,2)] yields k=1, whereas ToDictionary in DictionaryExtensions throws.
        /// </summary>
        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> original)
        {
            var result = new ConcurrentDictionary<TKey, TValue>();

            if (original == null)
            {
                return result;
            }

            foreach (var kvp in original)
            {
                result.TryAdd(kvp.Key, kvp.Value);
            }

            return result;
        }

        /// <summary>
        /// Only the ConcurrentDictionary inner layer has this overload; a miss at either level
        /// returns default.
        /// </summary>
        public static TValue GetValueOrDefault<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, ConcurrentDictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2)
        {
            TValue value;
            if (dict.TryGetValue(key1, out ConcurrentDictionary<TKey2, TValue> secondLayer) &&
                secondLayer.TryGetValue(key2, out value))
            {
                return value;
            }

            return default(TValue);
        }

        /// <summary>
        /// On false, value is set to default, even when the outer lookup succeeded.
        /// </summary>
        public static bool TryGetValue<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, ConcurrentDictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2,
            out TValue value)
        {
            if (dict.TryGetValue(key1, out ConcurrentDictionary<TKey2, TValue> secondLayer) &&
                secondLayer.TryGetValue(key2, out value))
            {
                return true;
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Overload for plain Dictionary inner layers, with the same miss rules as the one above.
        /// </summary>
        public static bool TryGetValue<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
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

        public static void Add<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, ConcurrentDictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2,
            TValue value)
        {
            // GetOrAdd creates the inner map on the first use of key1, and the indexer then adds
            // or overwrites, so the latest value for a key pair wins.
            var secondLayer = dict.GetOrAdd(key1, _ => new ConcurrentDictionary<TKey2, TValue>());
            secondLayer[key2] = value;
        }

        public static void Add<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            TKey2 key2,
            TValue value)
        {
            // Same behaviour with a plain Dictionary as the inner layer, written through its
            // indexer.
            var secondLayer = dict.GetOrAdd(key1, _ => new Dictionary<TKey2, TValue>());
            secondLayer[key2] = value;
        }

        public static bool TryGetAllValues<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, ConcurrentDictionary<TKey2, TValue>> dict,
            TKey1 key1,
            out IEnumerable<TValue> values)
        {
            if (dict.TryGetValue(key1, out ConcurrentDictionary<TKey2, TValue> secondLayer))
            {
                // ConcurrentDictionary.Values returns a snapshot copy, so later writes to the
                // inner map do not show up in values.
                values = secondLayer.Values;
                return true;
            }

            values = null;
            return false;
        }

        public static bool TryGetAllValues<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
            TKey1 key1,
            out IEnumerable<TValue> values)
        {
            if (dict.TryGetValue(key1, out Dictionary<TKey2, TValue> secondLayer))
            {
                // Dictionary.Values, by contrast, is a live view that follows later changes to the
                // inner map.
                values = secondLayer.Values;
                return true;
            }

            values = null;
            return false;
        }

        /// <summary>
        /// Returns the first inner value the predicate accepts, in the enumeration order of both
        /// layers, or default when none matches.
        /// </summary>
        public static TValue FirstOrDefaultInnerValue<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, ConcurrentDictionary<TKey2, TValue>> dict,
            Func<TValue, bool> predicate)
        {
            foreach (ConcurrentDictionary<TKey2, TValue> innerDict in dict.Values)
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

        /// <summary>
        /// Same search over plain Dictionary inner layers.
        /// </summary>
        public static TValue FirstOrDefaultInnerValue<TKey1, TKey2, TValue>(
            this SafeDictionary<TKey1, Dictionary<TKey2, TValue>> dict,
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
