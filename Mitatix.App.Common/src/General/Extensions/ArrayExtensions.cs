/*
 * Static extension helpers that copy part of an array, join two arrays into a new one, and search
 * with a predicate that also gets each element's index; each builds a new array element by element
 * and leaves the input untouched.
 */
using System;

namespace Mitatix.App.Common.General.Extensions
{
    public static class ArrayExtensions
    {
        public static T[] GetRange<T>(this T[] array, int index, int count)
        {
            // There is no bounds check, so an index + count past the end throws
            // IndexOutOfRangeException on the first read beyond it.
            T[] result = new T[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = array[index + i];
            }
            return result;
        }

        public static T[] GetRange<T>(this T[] array, int index)
        {
            // Copies from index to the end; e.g. length 5 and index 2 give count 3, elements 2 to
            // 4, while index equal to Length gives an empty array.
            int length = array.Length - index;
            return GetRange(array, index, length);
        }

        public static T[] Concat<T>(this T[] array, T[] rest)
        {
            T[] newArray = new T[array.Length + rest.Length];
            for (var i = 0; i < array.Length; i++)
            {
                newArray[i] = array[i];
            }
            for (var i = 0; i < rest.Length; i++)
            {
                // Elements of rest are shifted by array.Length so they land after the first
                // array's elements.
                newArray[i + array.Length] = rest[i];
            }
            return newArray;
        }

        public static int FindIndex<T>(this T[] array, Func<T, int, bool> match)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (match(array[i], i))
                {
                    return i;
                }
            }
            // -1 means no element matched, which is also the result for an empty array.
            return -1;
        }
    }
}
