/*
 * General sequence helpers. Most of them stop at the first decisive element or are evaluated
 * lazily, while AreEqual and CompareLists may enumerate their inputs more than once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.General.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Both null, or the same reference, counts as equal, and one null does not. Elements are
        /// compared in order by their projected keys with Equals, so [1,2] and [2,1] differ even
        /// when the keys are unique.
        /// </summary>
        public static bool AreEqual<T, TC>(this IEnumerable<T> values1, IEnumerable<T> values2, Func<T, TC> compare)
        {
            if (values1 == values2)
            {
                return true;
            }

            if (values1 == null || values2 == null)
            {
                return false;
            }

            if (values1.Count() != values2.Count())
            {
                return false;
            }

            // Count and ElementAt are called inside the loop, so a sequence without indexing is
            // walked again on each pass.
            for (int i = 0; i < values1.Count(); i++)
            {
                if (!compare(values1.ElementAt(i)).Equals(compare(values2.ElementAt(i))))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rules as the projecting overload, but each element is compared with its own Equals.
        /// </summary>
        public static bool AreEqual<T>(this IEnumerable<T> values1, IEnumerable<T> values2)
        {
            if (values1 == values2)
            {
                return true;
            }

            if (values1 == null || values2 == null)
            {
                return false;
            }

            if (values1.Count() != values2.Count())
            {
                return false;
            }

            for (int i = 0; i < values1.Count(); i++)
            {
                if (!values1.ElementAt(i).Equals(values2.ElementAt(i)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns a sequence that contains no duplicated 
        /// elements according to the passed key selector.
        /// </summary>
        /// <typeparam name="TSource">an IEnumerable type</typeparam>
        /// <typeparam name="TKey">key to distinct by</typeparam>
        /// <param name="source">Original sequence</param>
        /// <param name="keySelector">Key selector</param>
        /// <returns>Sequence containing no duplicates</returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(
            this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // Null elements are dropped rather than keyed, and only the first element for each
                // key is yielded: keyed by string length, ["a", "bb", "c"] gives "a", "bb".
                if (element != null && seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Stops at the first element the predicate accepts; an empty sequence gives false.
        /// </summary>
        public static bool Contains<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            foreach (var item in source)
            {
                if (predicate(item))
                {
                    return true;
                }
            }

            return false;
        }

        public static Tuple<IEnumerable<T1>, IEnumerable<T2>> CompareLists<T1, T2>(
            this IEnumerable<T1> list1, IEnumerable<T2> list2, Func<T1, T2, bool> predicate)
        {
            // Both results are deferred queries that rerun on every enumeration. With equality as
            // the predicate, [1,2,3] and [2,4] give [1,3] and [4].
            var listOnlyOne = list1.Where(x => !list2.Any(y => predicate(x, y)));
            var listOnlyTwo = list2.Where(x => !list1.Any(y => predicate(y, x)));

            return new Tuple<IEnumerable<T1>, IEnumerable<T2>>(listOnlyOne, listOnlyTwo);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
            {
                // Unlike ToDictionary, which returns an empty result for null, this method rejects
                // a null source.
                throw new ArgumentNullException(nameof(source));
            }

            ObservableCollection<T> collection = new ObservableCollection<T>();
            foreach (T item in source)
            {
                collection.Add(item);
            }

            return collection;
        }

        /// <summary>
        /// Advances at most one element, so a lazy source is not fully evaluated; null gives false.
        /// </summary>
        public static bool HasItems<T>(this IEnumerable<T> enumerable) =>
            enumerable != null && enumerable.GetEnumerator().MoveNext();
    }
}
