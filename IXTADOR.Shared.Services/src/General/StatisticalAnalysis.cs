using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Maths;
using IXTADOR.Shared.Services.Report.Containers;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace IXTADOR.Shared.Services.General
{
    public static class StatisticalAnalysis
    {
        private const double IntervalPercentile = 0.8;

        public static double StandardDeviation(this IEnumerable<double> values, double? average = null)
        {
            var avg = average ?? values.Average();
            double sum = 0;
            var count = 0;
            foreach (var d in values)
            {
                sum += (d - avg)*(d - avg);
                count++;
            }

            //Do not want to divide by 0
            return count > 0 ? Math.Sqrt(sum/count) : 0;
        }

        public static List<KeyValuePair<double, double>> NormalizeValues(
            this IEnumerable<KeyValuePair<double, double>> list, SeriesRange range, double normalizeMultiplier = 1)
        {
            var outputList = new List<KeyValuePair<double, double>>();
            foreach (var kvp in list)
            {
                var output = NormalizeValue(kvp.Value, range.From, range.To, normalizeMultiplier);
                
                outputList.Add(new KeyValuePair<double, double>(kvp.Key, output));
            }
            return outputList;
        }
        
        /// <summary>
        /// Normalizes a value between a specified range (0 to 1 by default)
        /// </summary>
        /// <param name="value">Value to normalize</param>
        /// <param name="min">Minimum value to normalize to</param>
        /// <param name="max">Maximum value to normalize to</param>
        /// <param name="normalizeMultiplier">Normalized value between 0 and this value (ie 1 is default, 100 will normalize from 0 to 100)</param>
        /// <returns></returns>
        public static double NormalizeValue(this double value, double min, double max, double normalizeMultiplier = 1)
        {
            if (double.IsNaN(value))
            {
                return double.NaN;
            }
            
            if (min == max)
            {
                return 1; //return 1 as we cannot have a ratio with min and max at the same value
            }

            var result = ((value - min) / (max - min)) * normalizeMultiplier;
        
            if (result < 0) result = 0;
            if (result > normalizeMultiplier) result = normalizeMultiplier;

            return result;
        }
        
        public static List<KeyValuePair<double, double>> NormalizeValues(
            this IEnumerable<KeyValuePair<double, double>> list, double normalizeMultiplier = 1)
        {
            var values = list?.Where(x => !double.IsNaN(x.Value)).Select(x => x.Value).ToList();
            var min = values?.Count > 0 ? values.GetMinimum() : 0;
            var max = values?.Count > 0 ? values.GetMaximum() : 0;

            return list.NormalizeValues(new SeriesRange { From = min, To = max }, normalizeMultiplier);
        }

        public static double GetAverage(this IEnumerable<double> array)
        {
            var filteredList = array.Where(x => !double.IsNaN(x)).ToList();
            return filteredList.Average();
        }

        public static double GetMinimum(this IEnumerable<double> array)
        {
            var filteredList = array.Where(x => !double.IsNaN(x)).ToList();
            return filteredList.Min();
        }

        public static double GetMaximum(this IEnumerable<double> array)
        {
            var filteredList = array.Where(x => !double.IsNaN(x)).ToList();
            return filteredList.Max();
        }

        /// <summary>
        /// Generates a list of T-Score values for a given list
        /// </summary>
        /// <param name="list">Values</param>
        /// <param name="range">Range to be calculated against</param>
        /// <returns></returns>
        public static List<KeyValuePair<double, double>> TScoreValues(
            this IEnumerable<KeyValuePair<double, double>> list, SeriesRange range)
        {
            var values = list?.Where(y => y.Value >= range.From && y.Value <= range.To).Select(x => x.Value);
            var average = values != null && values.Any()
                ? values.GetAverage()
                : 0;

            double std = 0;
            if (list != null)
            {
                std = list.Where(y => y.Value >= range.From && y.Value <= range.To).Select(x => x.Value)
                    .StandardDeviation(average);
            }

            var resultList = new List<KeyValuePair<double, double>>();
            foreach (var kvp in list)
            {
                var value = 50d + 10d * ((kvp.Value - average)/std);
                resultList.Add(new KeyValuePair<double, double>(kvp.Key, value));
            }

            return resultList;
        }

        /// <summary>
        /// Generates a list of Z-Score values for a given list
        /// </summary>
        /// <param name="list">Values</param>
        /// <param name="range">Range to be calculated against</param>
        /// <returns></returns>
        public static List<KeyValuePair<double, double>> ZScoreValues(
            this IEnumerable<KeyValuePair<double, double>> list, SeriesRange range)
        {
            var values = list?.Where(y => y.Value >= range.From && y.Value <= range.To).Select(x => x.Value);
            var average = values != null && values.Any() ? values.GetAverage() : 0;
            double std = 0;
            if (list != null)
            {
                std = list.Where(y => y.Value >= range.From && y.Value <= range.To).Select(x => x.Value)
                    .StandardDeviation(average);
            }

            var resultList = new List<KeyValuePair<double, double>>();
            foreach (var kvp in list)
            {
                var value = (kvp.Value - average)/std;

                if(kvp.Value >= range.From && kvp.Value <= range.To)
                {
                    resultList.Add(new KeyValuePair<double, double>(kvp.Key, value));
                }
                else
                {
                    resultList.Add(new KeyValuePair<double, double>(kvp.Key, double.NaN));
                }
            }

            return resultList;
        }

        public static List<KeyValuePair<double, double>> SimpleMovingAverage(
            this IEnumerable<KeyValuePair<double, double>> list, double windowSize)
        {
            var xArray = list.Select(x => x.Key).ToList();
            var yArray = list.Select(y => y.Value).ToList();
            var dataSet = GraphStatistics.CalculateMovingMetrics(xArray, yArray, windowSize);
            var resultList = new List<KeyValuePair<double, double>>();
            for (var i = 0; i < dataSet.XValues.Count(); i++)
            {
                resultList.Add(new KeyValuePair<double, double>(dataSet.XValues[i], dataSet.MovingAverage[i]));
            }

            return resultList;
        }

        public static IEnumerable<double> Derivative(this IEnumerable<double> array)
        {
            var size = array.Count();

            if (size < 2)
            {
                return new double[0];
            }

            var result = new double[size - 1];
            double? previousValue = null;
            int i = 0;
            foreach (var d in array)
            {
                if (previousValue != null ) result[i++] = d - ((double)previousValue);
                previousValue = d;
            }

            return result;
        }

        public static double Median(this IEnumerable<double> array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            List<double> list = array.ToList();
            
            //Early Exit Tests
            int n = list.Count;
            if (n == 0) return double.NaN; //We have an empty list
            if (n == 1)
            {
                return list[0]; //We have a single item in our list, return that (there is no good way to return "the number itself" as NaN is not really a suitable answer
            }

            if (n % 2 != 0)
            {
                return Quickselect(list, 0, n - 1, n / 2); //list is odd
            }

            //n is even:
            // We need to calculate the mid value and half of that values from our mid value
            int midIndex = n / 2;
            
            //Calculate the mid value of the list
            double upperMedianResult = Quickselect(list, 0, n - 1,midIndex);

            // We need the greatest value of the lower half so we use MinValue as our numeric limit
            double lowerMedianResult = double.MinValue;
            for (int l = 0; l < midIndex; l++)
            {
                //Keep track of the greatest value seen so far
                if (list[l] > lowerMedianResult)
                {
                    lowerMedianResult = list[l];
                }
            }
            
            //Average our two values for our median result
            return (lowerMedianResult + upperMedianResult) / 2;
        }

        /// <summary>
        /// Quickselect by Hoare
        /// 
        /// Reference: https://www.baeldung.com/cs/quickselect-algorithm
        /// </summary>
        /// <param name="array"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        private static double Quickselect(List<double> array, int left, int right, int k)
        {
            var random = new Random();
            
            while (true)
            {
                if (left == right)
                {
                    return array[left];
                }

                //We need to get the pivot point, its like a midpoint of the array where the lower elements are less than it 
                //and all larger ones are higher than this point
                int pivotIndex = Partition(array, left, right, random);
                
                if (k == pivotIndex)
                {
                    return array[k];
                }

                if (k < pivotIndex)
                {
                    //Swap our boundaries to pivot then get the subarray for recursion
                    right = pivotIndex - 1;
                }
                else
                {
                    //Else, swap our boundaries to the pivot +1
                    left = pivotIndex + 1;
                }
            }
        }

        private static int Partition(List<double> array, int left, int right, Random rand)
        {
            int pivotIndex = rand.Next(left, right + 1);
            Swap(array, pivotIndex, right);
            double pivotValue = array[right];
            int store = left;
            
            for (int i = left; i < right; i++)
            {
                if (array[i] <= pivotValue)
                {
                    Swap(array, store, i);
                    store++;
                }
            }

            Swap(array, store, right);
            return store;
        }

        private static void Swap(List<double> array, int i, int j)
        {
            var temp = array[i];
            array[i] = array[j];
            array[j] = temp;
        }

        /// <summary>
        /// Generates sorted intervals represented as numbers
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static double[] GetSortedIntervals(this IEnumerable<RangeReportPoint> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return GetSortedIntervals(items.Select(kvp => kvp.Depth));
        }
        
        /// <summary>
        /// Generates sorted intervals represented as numbers
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static double[] GetSortedIntervals(this IEnumerable<KeyValuePair<double, double>> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return GetSortedIntervals(items.Select(kvp => kvp.Key));
        }
        
        /// <summary>
        /// Generates sorted intervals represented as numbers
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        private static double[] GetSortedIntervals(this IEnumerable<double> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }
            
            var index = 0;
            var result = new double[Math.Max(keys.Count() - 1, 0)];
            using (var itor = keys.GetEnumerator())
            {
                if (!itor.MoveNext())
                {
                    return new double[0];
                }
                var prev = itor.Current;
                
                while (itor.MoveNext())
                {
                    result[index] = itor.Current - prev;
                    index++;
                    prev = itor.Current;
                }
                
                //Sort out intervals, so that we can pick the required percentile
                Array.Sort(result);
                return result;
            }
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetInterval(this IEnumerable<double> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            return Percentile(array.GetSortedIntervals(), IntervalPercentile);
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// If the values are not uniform, then zero is returned
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetUniformInterval(this IEnumerable<double> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            var sortedIntervals = array.GetSortedIntervals();

            if (sortedIntervals.IsIntervalsUniform())
            {
                return Percentile(sortedIntervals, IntervalPercentile);
            }

            return 0;
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// If the values are not uniform, then zero is returned
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetUniformInterval(this IEnumerable<KeyValuePair<double, double>> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            try
            {
                var sortedIntervals = array.GetSortedIntervals();

                if (sortedIntervals.IsIntervalsUniform())
                {
                    return Percentile(sortedIntervals, IntervalPercentile);
                }

                return 0;
            }
            catch (Exception)
            {
                //This exception can happen when the array is is de-synced making the iterator not equal start and end (causing an infinite loop exception)
                return 0;
            }
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetInterval(this IEnumerable<KeyValuePair<double, double>> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            return Percentile(array.GetSortedIntervals(), IntervalPercentile);
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// If the values are not uniform, then zero is returned
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetUniformInterval(this IEnumerable<RangeReportPoint> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            try
            {
                var sortedIntervals = array.GetSortedIntervals();

                if (sortedIntervals.IsIntervalsUniform())
                {
                    return Percentile(sortedIntervals, IntervalPercentile);
                }

                return 0;
            }
            catch (Exception)
            {
                //This exception can happen when the array is is de-synced making the iterator not equal start and end (causing an infinite loop exception)
                return 0;
            }
        }
        
        /// <summary>
        /// Calculate interval by calculating in each value and picking required percentile
        /// </summary>
        /// <param name="array">Array, if null or less than 3 elements then 0 is returned</param>
        /// <returns>Detected interval</returns>
        public static double GetInterval(this IEnumerable<RangeReportPoint> array)
        {
            if (array == null || array.Count() < 3)
            {
                return 0; //We need at least two to determine an interval
            }

            return Percentile(array.GetSortedIntervals(), IntervalPercentile);
        }

        /// <summary>
        /// Returns a boolean that specifies if the intervals are uniform, typically indicating that a fixed sampling rate
        /// was used.
        /// </summary>
        /// <param name="sortedIntervals">Sorted list of positive intervals</param>
        /// <returns>true if intervals are uniform, false if empty or if variances were detected</returns>
        public static bool IsIntervalsUniform(this double[] sortedIntervals)
        {
            if(sortedIntervals == null)
            {
                throw new ArgumentNullException(nameof(sortedIntervals));
            }

            if(sortedIntervals.Length == 0)
            {
                return false;
            }

            //Grab 3 values, the 50th percentile and the 30th and 70th for detecting small changes, if the 30th and 70th values
            //are within 10% of that 50th percentile, then the intervals are uniform
            var percentile50 = Percentile(sortedIntervals, 0.5);
            var percentile30 = Percentile(sortedIntervals, 0.3);
            var percentile70 = Percentile(sortedIntervals, 0.7);

            //Calculate the 10 percent
            var percentile10 = percentile50 * 0.1;

            //Figure if our values are in range
            return Math.Abs(percentile30 - percentile50) < percentile10 && Math.Abs(percentile70 - percentile50) < percentile10;
        }
        
        private static double Percentile(double[] sorted, double percentile)
        {
            if (sorted.Length == 0) return 0;
            var n = (sorted.Length - 1) * percentile;
            var k = (int)Math.Floor(n);
            var c = (int)Math.Ceiling(n);

            if (k == c) return sorted[k];
            return sorted[k] + (sorted[c] - sorted[k]) * (n - k);
        }
        
    }
}
