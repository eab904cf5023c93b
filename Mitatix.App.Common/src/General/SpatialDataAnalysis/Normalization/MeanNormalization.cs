namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that normalizes data using mean normalization.
    /// </summary>
    class MeanNormalization : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "Mean Normalization";
        
        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "Scale the components of a feature vector such that the mean of the components is zero and is scaled the range in [-1, 1].";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            return MeanNormalize(items);
        }
        
        /// <summary>
        /// Perform mean normalization
        /// </summary>
        /// <param name="vectors"></param>
        /// <returns></returns>
        public static double[][] MeanNormalize(double[][] vectors)
        {
            double[][] scaledVectors = new double[vectors.Length][];

            // Requires at least one row of equal-length vectors; an empty input throws here.
            int nComponents = vectors[0].Length;

            double[] minVector = new double[nComponents];
            double[] maxVector = new double[nComponents];
            double[] sumVector = new double[nComponents];

            for (int i = 0; i < vectors.Length; i++)
            {
                double[] vector = vectors[i];

                for (int j = 0; j < nComponents; j++)
                {
                    double comp = vector[j];
                    if (i == 0)
                    {
                        minVector[j] = comp;
                        maxVector[j] = comp;
                        sumVector[j] = comp;
                    }
                    else
                    {
                        if (comp < minVector[j]) { minVector[j] = comp; }
                        if (comp > maxVector[j]) { maxVector[j] = comp; }
                        sumVector[j] += comp;
                    }
                }
            }

            double[] meanVector = new double[nComponents];
            for (int i = 0; i < nComponents; i++)
            {
                // The mean is taken per component across all rows.
                meanVector[i] = sumVector[i] / vectors.Length;
            }

            for (int i = 0; i < vectors.Length; i++)
            {
                double[] vector = vectors[i];
                scaledVectors[i] = new double[nComponents];

                for (int j = 0; j < nComponents; j++)
                {
                    double comp = vector[j];
                    double min = minVector[j];
                    double max = maxVector[j];
                    double mean = meanVector[j];

                    // With rows 2, 4 and 9 in a column, mean 5 and range 7 give (2 - 5) / 7 ≈
                    // -0.43; a constant column has zero range and is scaled to 0.
                    double range = max - min;
                    double scaledComp = range == 0 ? 0.0 : (comp - mean) / range;

                    scaledVectors[i][j] = scaledComp;
                }
            }

            return scaledVectors;
        }
    }
}
