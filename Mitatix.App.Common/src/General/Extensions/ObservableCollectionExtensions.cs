/*
 * Reorders or refills an ObservableCollection in place through Move, Insert, RemoveAt, Clear and
 * Add, so observers see item-level change events instead of a new collection. Positions are found
 * with IndexOf, which relies on each item's Equals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.General.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            // Sorting a copy and then moving each item to its index gives the target order: for
            // [c,a,b], the moves are 1→0, giving [a,c,b], then 2→1, giving [a,b,c].
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }

        public static void Sort<T>(this ObservableCollection<T> collection, IComparer<T> comparer)
        {
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparer);

            for (int i = 0; i < sortableList.Count; i++)
            {
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }

        /// <summary>
        /// Modifies the observable collection passed in so that newOrder list is matched.
        /// </summary>
        /// <typeparam name="T">type of the list</typeparam>
        /// <param name="collection">collection to update</param>
        /// <param name="newOrder">new order of the list</param>
        public static void UpdateOrder<T>(this ObservableCollection<T> collection, IEnumerable<T> newOrder)
        {
            var newList = new List<T>(newOrder);

            // With distinct items, the first i+1 positions match newOrder after step i, because
            // missing items are inserted and present ones are moved. For [a,b,c] to [c,d,a]: c
            // moves to 0, d is inserted at 1 and a is already at 2, leaving [c,d,a,b].
            for (int i = 0; i < newList.Count; i++)
            {
                if (collection.IndexOf(newList[i]) < 0)
                {
                    collection.Insert(i, newList[i]);
                }
                else if (collection.IndexOf(newList[i]) != i)
                {
                    collection.Move(collection.IndexOf(newList[i]), i);
                }
            }

            // Walking backwards keeps the indexes of unvisited items valid during removal; in the
            // example, b is dropped here.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (!newList.Contains(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }

        public static bool ShouldUpdateOrder<T>(this ObservableCollection<T> collection, IEnumerable<T> newOrder)
        {
            // True on a count difference or at the first position whose items are not Equal; false
            // only when both hold equal items in the same order.
            if (collection.Count != newOrder.Count())
            {
                return true;
            }

            for (int i = 0; i < collection.Count; i++)
            {
                if (!collection[i].Equals(newOrder.ElementAt(i)))
                {
                    return true;
                }
            }

            return false;
        }

        public static void CleanAndAddRange<T>(
            this ObservableCollection<T> collection, IEnumerable<T> newItems)
        {
            // Clear raises one Reset notification, and then each Add raises its own.
            collection.Clear();
            foreach (T item in newItems)
            {
                collection.Add(item);
            }
        }
    }
}
