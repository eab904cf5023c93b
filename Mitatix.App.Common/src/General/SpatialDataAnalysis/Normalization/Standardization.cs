/*
 * Standardizes each column to a z-score: first mean and population standard deviation are computed
 * per column, then every value becomes (value − mean) / deviation, written into newly allocated
 * rows so the input arrays are left unchanged.
 */
using System;

namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that normalizes data using standardization.
    /// </summary>
    class Standardization : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "Standardization (Z-score Normalization)";
        
        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "Standardization is a transformation that centers the data by removing the mean value of each feature and then scale it by dividing (non-constant) features by their standard deviation. After standardizing data the mean will be zero and the standard deviation one.";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            return Standardize(items);
        }

        /// <summary>
        /// Performs standardization
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static double[][] Standardize(double[][] items)
        {
            // The first row's length sets the column count and is used for every row, so an empty
            // input throws when items[0] is read.
            var numberOfComps = items[0].Length;
            var averages = new double[numberOfComps];
            var standardDeviations = new double[numberOfComps];
            var count = items.Length;

            for (var j = 0; j < numberOfComps; j++)
            {
                double summation = 0.0;
                foreach (var vector in items)
                {
                    summation += vector[j];
                }

                var average = summation / count;

                double diffSummation = 0.0;
                foreach (var vector in items)
                {
                    diffSummation += Math.Pow(vector[j] - average, 2);
                }
                // Divides by count rather than count − 1, giving the population deviation; for a
                // column 2, 4, 6 the mean is 4, squared differences sum to 8, and sqrt(8 / 3) ≈
                // 1.633.
                var std = Math.Sqrt(diffSummation / count);

                standardDeviations[j] = std;
                averages[j] = average;
            }

            var standardized = new double[items.Length][];
            for (var i = 0; i < items.Length; i++)
            {
                var vector = items[i];
                standardized[i] = new double[numberOfComps];

                for (var j = 0; j < numberOfComps; j++)
                {
                    var centered = vector[j] - averages[j];
                    // A zero deviation means every value in the column equals its mean, so the
                    // centered value (0) is kept instead of dividing by zero; otherwise 2 in the
                    // example column becomes (2 − 4) / 1.633 ≈ −1.22.
                    standardized[i][j] = standardDeviations[j] == 0 ? centered : centered / standardDeviations[j];
                }
            }

            return standardized;
        }
    }
}
