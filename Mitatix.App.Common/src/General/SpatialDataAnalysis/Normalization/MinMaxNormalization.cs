namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that normalizes data using min-max normalization.
    /// </summary>
    public class MinMaxNormalization : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "Rescaling (min-max normalization)";

        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "Also known as min-max scaling or min-max normalization, this rescaling is the simplest method and consists in rescaling the range of features to scale the range in [0, 1]";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            return Rescale(items);
        }

        /// <summary>
        /// Normalizes using min-max normalization
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static double[][] Rescale(double[][] items)
        {
            double[][] scaledVectors = new double[items.Length][];

            // An empty input throws here; every row must have at least this many components.
            int nComponents = items[0].Length;

            double[] minVector = new double[nComponents];
            double[] maxVector = new double[nComponents];

            for (int i = 0; i < items.Length; i++)
            {
                double[] vector = items[i];

                for (int j = 0; j < nComponents; j++)
                {
                    double comp = vector[j];
                    if (i == 0)
                    {
                        minVector[j] = comp;
                        maxVector[j] = comp;
                    }
                    else
                    {
                        if (comp < minVector[j]) { minVector[j] = comp; }
                        if (comp > maxVector[j]) { maxVector[j] = comp; }
                    }
                }
            }

            for (int i = 0; i < items.Length; i++)
            {
                double[] vector = items[i];
                scaledVectors[i] = new double[nComponents];

                for (int j = 0; j < nComponents; j++)
                {
                    double comp = vector[j];
                    double min = minVector[j];
                    double max = maxVector[j];
                    // With min 2 and max 10, the value 6 maps to 0.5; a constant column maps
                    // every value to 0.
                    double scaledComp = max == min ? 0.0 : (comp - min) / (max - min);
                    scaledVectors[i][j] = scaledComp;
                }
            }

            return scaledVectors;
        }
    }
}
