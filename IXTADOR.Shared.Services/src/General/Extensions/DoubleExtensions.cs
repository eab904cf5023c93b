using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Verifies whether the value is equal to the other value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="other">The other value.</param>
        /// <returns>
        /// Whether the two values are equal.
        /// </returns>
        public static bool IsEqual(this double value, double other)
        {
            // Values closer than 1e-7 count as equal, so 0.1 + 0.2 matches 0.3 even though the
            // exact doubles differ.
            const double epsilon = 0.0000001;
            return Math.Abs(value - other) < epsilon;
        }

        /// <summary>
        /// Verifies whether the value is equal to the other value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="other">The other value.</param>
        /// <returns>
        /// Whether the two values are equal.
        /// </returns>
        public static bool IsEqual(this double? value, double? other)
        {
            const double epsilon = 0.0000001;

            // Two nulls are equal; one null and one value are never equal, whatever the value.
            if (!value.HasValue && !other.HasValue)
            {
                return true;
            }

            if ((!value.HasValue && other.HasValue) || (value.HasValue && !other.HasValue))
            {
                return false;
            }

            return Math.Abs(value.Value - other.Value) < epsilon;
        }

        /// <summary>
        /// Returns the count of decimal places for the given value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static int DecimalPlaces(this double value)
        {
            // The format keeps at most ten decimals and drops trailing zeros, so 2.50 gives one
            // place and 1e-12 gives zero. The invariant culture is used so the decimal separator
            // is always a dot for the split on '.'.
            var parts = value.ToString("0.##########", CultureInfo.InvariantCulture).Split('.');
            return parts.Length > 1 ? parts[1].Length : 0;
        }

        /// <summary>
        /// Returns the index of the closest number on an vector of integers.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="number"></param>
        /// <returns></returns>
        public static int GetClosestIndex(this IEnumerable<double> array, double number)
        {
            // Returns -1 for an empty sequence. On ties the first of the equally close entries
            // wins, because only a strictly smaller difference replaces it.
            var minimumDiff = double.MaxValue;
            int closestIndexPosition = -1;
            int currentPosition = 0;
            foreach (var value in array)
            {
                var diff = Math.Abs(number - value);
                if (minimumDiff > diff)
                {
                    minimumDiff = diff;
                    closestIndexPosition = currentPosition;
                }
                currentPosition++;
            }
            return closestIndexPosition;
        }

        /// <summary>
        /// Returns the smallest interval on an vector of doubles.
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static double GetSmallestInterval(this IEnumerable<double> array)
        {
            // NaN entries are dropped first, so fewer than two real numbers give NaN back.
            var list = array.Where(x => !double.IsNaN(x)).ToList();
            if (list.Count < 2)
            {
                return double.NaN;
            }

            var minDiff = double.MaxValue;
            // Only neighbouring entries are compared, so the result is the smallest step only when
            // the input is sorted ascending; for {1, 5, 2} it is -3.
            for (var i = 0; i < list.Count - 1; i++)
            {
                minDiff = Math.Min(minDiff, list[i + 1] - list[i]);
            }

            return minDiff;
        }

        /// <summary>
        /// Prettys the format number.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        public static string PrettyFormatNumber(this double number)
        {
            // Values from 100 up lose their fraction (123.7 gives "123"); from 10 up one decimal
            // is kept, below 10 two, so 5.678 gives "5.68".
            return number >= 100 ? Math.Floor(number).ToString() : number.ToString(number >= 10 ? "00.#" : "0.##");
        }

        /// <summary>
        /// Formats the number to significant figures.
        /// </summary>
        /// <param name="number">The number.</param>
        /// <returns></returns>
        public static string ToSignificantFigures(this double number)
        {
            // Negative numbers always take this first branch. From 100000 up the value is shown in
            // thousands, so 250000 gives "250K", while 99999 is printed in full.
            if (number < 1) return number.ToString("0.###");
            if (number < 10) return number.ToString("0.##");
            if (number < 100) return number.ToString("0.#");
            if (number >= 1000000000) return (number / 1000000000).ToString("0.##") + "G";
            if (number >= 1000000) return (number / 1000000).ToString("0.##") + "M";
            if (number >= 100000) return (number / 1000).ToString("0.##") + "K";
            return number.ToString("0");
        }

        public static List<KeyValuePair<double, double>> ExaggerateValues(
            this IEnumerable<KeyValuePair<double, double>> list)
        {
            // The null checks here do not protect the loop below, which still enumerates the list
            // and throws on null. The list is enumerated four times in all.
            var avgValue = list?.Select(x => x.Value).GetAverage() ?? 0;
            var minValue = list?.Select(x => x.Value).GetMinimum() ?? 0;
            var maxValue = list?.Select(x => x.Value).GetMaximum() ?? 0;
            var exaggeratedValues = new List<KeyValuePair<double, double>>();
            foreach (var item in list)
            {
                var exaggeratedValue = ExaggerateValue(item.Value, avgValue, minValue, maxValue);
                exaggeratedValues.Add(new KeyValuePair<double, double>(item.Key, exaggeratedValue));
            }

            return exaggeratedValues;
        }

        public static double ExaggerateValue(this double value, double avgValue, double minValue,
            double maxValue)
        {
            if (double.IsNaN(value))
            {
                return double.NaN;
            }

            var exaggeratedValue = 0.0;
            const double SigmoideK = 0.5;
            // Values below the average map linearly onto 0..0.5 and values at or above it onto
            // 0.5..1. With min 0, avg 10, max 30: 5 gives 0.25 and 20 gives 0.75.
            if (value < avgValue)
            {
                exaggeratedValue = ((value - minValue) / (avgValue - minValue)) * SigmoideK;
            }
            else
            {
                // When max equals avg, a value equal to both gives 0/0, so NaN is returned and the
                // clamps below leave it unchanged.
                exaggeratedValue = SigmoideK + ((value - avgValue) / (maxValue - avgValue)) * SigmoideK;
            }

            // Values outside min..max are clamped to 0..1.
            if (exaggeratedValue < 0)
            {
                exaggeratedValue = 0;
            }

            if (exaggeratedValue > 1)
            {
                exaggeratedValue = 1;
            }

            return exaggeratedValue;
        }

        public static List<double> GetDuplicates(
            this IEnumerable<double> source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            var count = new Dictionary<double, int>();
            var result = new HashSet<double>();

            // Counting keeps each duplicate once: it is added to the result on its second
            // occurrence and never again. The list follows the hash set's order, not the input
            // order.
            foreach (var item in source)
            {
                var c = 0;
                if (count.TryGetValue(item, out c))
                {
                    if (c == 1)
                    {
                        result.Add(item);
                    }

                    count[item] = c + 1;
                }
                else
                {
                    count[item] = 1;
                }
            }

            return result.ToList();
        }

        public static Dictionary<string, List<double>> GetDuplicates(
            this Dictionary<string, double[]> source)
        {
            // Check for null input and throw ArgumentNullException if it is null
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Initialize the result dictionary
            var retDic = new Dictionary<string, List<double>>();

            // Iterate over each key in the dictionary
            foreach (var key in source.Keys)
            {
                // Get the duplicates for the current array of doubles using the existing GetDuplicates method
                var duplicates = GetDuplicates(source[key]);

                // If there are duplicates, add them to the result dictionary with the current key
                if (duplicates.Count > 0)
                {
                    retDic[key] = duplicates;
                }
            }

            // Return the result dictionary containing duplicates
            return retDic;
        }

        /// <summary>
        /// This version is lazy, so nothing, not even the null check, runs until enumeration
        /// starts. Each duplicate is yielded when its second occurrence is read.
        /// </summary>
        public static IEnumerable<double> GetDuplicatesStreaming(
            this IEnumerable<double> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var count = new HashSet<double>();  // Tracks numbers that appear at least once
            var duplicates = new HashSet<double>();  // Tracks duplicate numbers
            
            foreach (var item in source)
            {
                // If the item is already in the count set, it is a duplicate
                if (count.Contains(item))
                {
                    // If it's a new duplicate, yield it
                    if (duplicates.Add(item))
                    {
                        yield return item; // Yield this duplicate number as soon as we encounter it
                    }
                }
                else
                {
                    // First occurrence of this item, mark it as seen
                    count.Add(item);
                }
            }
        }
    }
}
