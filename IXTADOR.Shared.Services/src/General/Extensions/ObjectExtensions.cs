/*
 * Adds a helper that reads a named property as a reference type, and helpers that filter a
 * sequence down to the first element for each key.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class ObjectExtensions
    {
        public static T GetPropertyValue<T>(this object obj, string name) where T : class
        {
            var prop = obj.GetType().GetProperty(name);
            if (prop != null && prop.CanRead)
            {
                // Returns null both when the value is null and when it is not a T.
                return prop.GetValue(obj, null) as T;
            }

            return null;
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // Add returns false for a key already seen, so only the first element per key is
                // yielded, lazily and in source order.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            var seenKeys = new HashSet<TKey>(comparer);
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

    }
}
