using System.Collections.Generic;

namespace Mitatix.App.Common.General.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Simulates javascript splice method to remove and/or add item(s)
        /// to a list
        /// </summary>
        /// <param name="start">The index to start changing the array</param>
        /// <param name="deleteCount">Number of indexes to remove</param>
        /// <param name="item1">Items to add to the list</param>
        /// <typeparam name="T">Any object</typeparam>
        /// <returns>Items that were removed or an empty list if nothing was removed</returns>
        public static List<T> Splice<T>(
            this List<T> source, int start = 0, int? deleteCount = null, IEnumerable<T> item1 = null)
        {
            // A negative start counts from the end: with 5 items, start -2 gives index 3.
            int idx = start >= 0
                ? start
                : source.Count + start;

            // A negative deleteCount counts as 0; without one, everything from idx to the end is
            // removed.
            int count = deleteCount != null
                ? deleteCount.Value >= 0 ? deleteCount.Value : 0
                : source.Count - idx;

            // GetRange throws if idx + count exceeds the list size.
            List<T> removedItems = source.GetRange(idx, count);
            source.RemoveRange(idx, count);
            if (item1 != null)
            {
                source.InsertRange(idx, item1);
            }

            return removedItems;
        }

        /// <summary>
        /// A negative end is treated as 0, not counted from the end, and a negative start is not
        /// adjusted.
        /// </summary>
        public static List<T> Slice<T>(this List<T> source, int start = 0, int? end = null)
        {
            // inclusive start - exclusive end
            int last = end != null ? (end.Value >= 0 ? end.Value : 0) : source.Count;

            // When end is at or before start the result is empty: start 3, end 2 gives count 0.
            int count = last > start ? last - start : 0;

            return source.GetRange(start, count);
        }
    }
}
