/*
 * Supplies LINQ-style helpers over sequences. ForEach runs an action on each element. MinBy and
 * MaxBy scan once using the key type's default comparer and return the element with the smallest
 * or largest key. A null or empty source gives the type's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<TValue>(this IEnumerable<TValue> list, Action<TValue> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }

        public static TSource MinBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> selector)
        {
            // Any() starts one enumeration and the loop below starts another, so the source is
            // read twice.
            if (source == null || !source.Any())
            {
                return default(TSource);
            }

            TSource minValue = default(TSource);
            TKey minKey = default(TKey);
            bool first = false;
            foreach (TSource item in source)
            {
                if (!first)
                {
                    minValue = item;
                    minKey = selector(item);
                    first = true;
                }
                else
                {
                    var keyItem = selector(item);
                    // Strict less-than keeps the earliest element among equal keys; for keys 3, 1,
                    // 1 the second element is returned.
                    if (Comparer<TKey>.Default.Compare(keyItem, minKey) < 0)
                    {
                        minValue = item;
                        minKey = keyItem;
                    }
                }
            }

            return minValue;
        }


        public static TSource MaxBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> selector)
        {
            if (source == null  || !source.Any())
            {
                return default(TSource);
            }
            // The selector also runs on the first element here; the loop's first pass then sets
            // that same element and key again.
            var maxValue = source.FirstOrDefault();
            TKey maxKey = selector(maxValue);
            bool first = false;
            foreach (TSource item in source)
            {
                if (!first)
                {
                    maxValue = item;
                    maxKey = selector(item);
                    first = true;
                }
                else
                {
                    var keyItem = selector(item);
                    // Strict greater-than keeps the earliest of tied maxima.
                    if (Comparer<TKey>.Default.Compare(keyItem, maxKey) > 0)
                    {
                        maxValue = item;
                        maxKey = keyItem;
                    }
                }
            }

            return maxValue;
        }
    }
}
