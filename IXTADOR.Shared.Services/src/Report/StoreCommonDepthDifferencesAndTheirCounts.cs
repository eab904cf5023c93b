/*
 * Tallies how often each depth difference occurs and derives a representative depth interval from
 * those tallies. CalculateDepthInterval scores each distinct difference by its distance from the
 * mean of the distinct values, ignoring counts. It favours the most frequent difference when that
 * lies within one standard deviation; otherwise it returns the most frequent difference, or the
 * largest one when the most frequent is too rare.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.Report
{
    public class StoreCommonDepthDifferencesAndTheirCounts
    {
        private readonly List<KeyValuePair<double, int>> _depthDifferences = new List<KeyValuePair<double, int>>();

        public void AddDepthDifference(double depth)
        {
            // Matching uses exact double equality, so values differing only by rounding are
            // counted separately; a match is replaced by a new pair holding its count plus one,
            // which moves it to the end of the list.
            var exisitingDepth = _depthDifferences.Where(d => d.Key == depth);
            var count = 1;
            if (exisitingDepth.Count() != 0)
            {
                count += exisitingDepth.First().Value;
                _depthDifferences.Remove(exisitingDepth.First());
            }
            var kvp = new KeyValuePair<double, int>(depth, count);
            _depthDifferences.Add(kvp);
        }

        public static double CalculateStandardDeviationOfKey(List<KeyValuePair<double, int>> keyValuePairs, out double mean)
        {
            var keys = keyValuePairs.Select(kvp => kvp.Key).ToList();
            mean = keys.Average();
            var _mean = keys.Average();
            // Population standard deviation of the distinct keys, with counts ignored; an empty
            // list makes Average throw.
            var standardDeviation = Math.Sqrt(keys.Select(key => (key - _mean) * (key - _mean)).Sum() / keys.Count);
            return standardDeviation;
        }

        public static List<KeyValuePair<double, double>> CalculateTScores(List<KeyValuePair<double, int>> keyValuePairs)
        {
            double mean;
            var standardDeviation = CalculateStandardDeviationOfKey(keyValuePairs, out mean);
            // If the deviation is 0, each score becomes 0/0, which is NaN.
            return keyValuePairs.Select(kvp => new KeyValuePair<double, double>(kvp.Key, (kvp.Key - mean)/standardDeviation)).ToList();
        }

        public double CalculateDepthInterval(double minimumPercentageOfRows = 0)
        {
            // A single distinct difference is returned directly; an empty store reaches Average
            // and throws.
            if (_depthDifferences.Count() == 1)
                return _depthDifferences.First().Key;
            var tScores = CalculateTScores(_depthDifferences);
            var mostFrequentDifferenceCount = _depthDifferences.Max(x => x.Value);
            var mostFrequentDifference = _depthDifferences.FirstOrDefault(x => x.Value == mostFrequentDifferenceCount).Key;
            // Example: differences 1 (count 8), 2 (count 1) and 10 (count 1) have mean 4.33 and
            // deviation ≈ 4.03, giving scores −0.83, −0.58 and 1.41. The keys within one deviation
            // average to 1.5, and since 1 is also within, the result is min(10, max(1.5, 1)) =
            // 1.5.
            var tScoresKeyAverage = tScores.Where(kvp => Math.Abs(kvp.Value) <= 1).Select(kvp => kvp.Key).Average();
            if (Math.Abs(tScores.Where(kvp => kvp.Key == mostFrequentDifference).FirstOrDefault().Value) <= 1)
            {
                var maxDepth = _depthDifferences.Max(x => x.Key);
                var maxAvgFre = Math.Max(tScoresKeyAverage, mostFrequentDifference);
                return maxDepth < maxAvgFre ? maxDepth : maxAvgFre;
            }
            var diffCount = _depthDifferences.Sum(x => x.Value);
            // minimumPercentageOfRows is a fraction: with 0.3, a most frequent difference seen in
            // 2 of 10 rows (0.2) yields the largest difference. The default of 0 never takes this
            // branch.
            if (mostFrequentDifferenceCount * 1.0/diffCount < minimumPercentageOfRows)
                return _depthDifferences.Max(x => x.Key);
            // On a tie in count, the pair earliest in the list wins.
            return _depthDifferences.FirstOrDefault(x => x.Value == mostFrequentDifferenceCount).Key;
        }
    }
}
