/*
 * Provides ordered list equality, using object.Equals at each position, and an upsert that finds
 * an entry by hash code and stores JSON clones.
 */
using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class ListExtensions
    {
        public static bool AreEqual<T>(this IList<T> values, IList<T> other)
        {
            if (values == null && other == null)
            {
                return true;
            }

            // Lists of different lengths differ. Lists of equal length are then compared index by
            // index, so [1,2] and [2,1] are unequal.
            if ((values == null && other != null) || (values != null && other == null) || (values.Count != other.Count))
            {
                return false;
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (!Equals(values[i], other[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public static bool AddOrReplace<T>(this IList<T> list, T item) where T : new()
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Only the first hash match is considered. An equal entry leaves the list
                // unchanged and returns false; an unequal one is replaced by a clone.
                if (list[i].GetHashCode() == item.GetHashCode())
                {
                    if (!list[i].Equals(item))
                    {
                        list[i] = item.CloneJson();
                        return true;
                    }
                    return false;
                }
            }

            // A clone is stored, so later changes to item do not reach the list.
            list.Add(item.CloneJson());
            return true;
        }
    }
}
