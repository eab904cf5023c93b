using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Mitatix.App.Common.General
{
    /// <summary>
    /// A dictionary implementation that provides thread-safety.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class SafeDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
        /// <summary>
        /// Constructs a thread-safe dictionary.
        /// </summary>
        public SafeDictionary() : base()
        { }

        /// <summary>
        /// Constructs a thread-safe dictionary holding a copy of the given entries.
        /// </summary>
        public SafeDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection) : base(collection)
        { }

        /// <summary>
        /// Thread-safe addition to a dictionary.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public new void Add(TKey key, TValue value)
        {
            // Hides the base Add so a duplicate key throws, matching Dictionary.Add, rather than
            // being silently ignored as TryAdd would allow.
            if (!TryAdd(key, value))
            {
                // The check and insert are one atomic TryAdd, so two threads adding the same key
                // cannot both succeed.
                throw new ArgumentException("An element with the same key already exists.");
            }
        }

        /// <summary>
        /// Thread-safe removal from a dictionary.
        /// </summary>
        /// <param name="key"></param>
        public new bool Remove(TKey key)
        {
            // The removed value is discarded; the result is false when the key was absent.
            return TryRemove(key, out var value);
        }

        /// <summary>
        /// The value held for the key, or the type's default when the key is absent or null.
        /// </summary>
        public TValue SafeValue(TKey key)
        {
            return key != null && TryGetValue(key, out var value) ? value : default(TValue);
        }
    }
}
