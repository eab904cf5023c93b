namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that normalizes data using unit vector scaling.
    /// </summary>
    partial class UnitVectorScaling : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "Unit Vector Scaling";

        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "Scale each vector such that each vector has length one.";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            return UnitVectorScale(items);
        }

        /// <summary>
        /// Performs unit vector scaling
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static double[][] UnitVectorScale(double[][] items)
        {
            double[][] scaledVectors = new double[items.Length][];
            int nComponents = items[0].Length;

            for (int i = 0; i < items.Length; i++)
            {
                // Each row is scaled on its own, independent of the other rows.
                scaledVectors[i] = NormalizeVector(items[i]);
            }

            return scaledVectors;
        }

        /// <summary>
        /// Divides each component by the vector's length; a zero-length vector is returned as a
        /// copy, unchanged.
        /// </summary>
        private static double[] NormalizeVector(double[] vector)
        {
            double length = 0;
            foreach (var component in vector)
            {
                length += component * component;
            }
            length = System.Math.Sqrt(length);

            var normalized = new double[vector.Length];
            for (int i = 0; i < vector.Length; i++)
            {
                normalized[i] = length == 0 ? vector[i] : vector[i] / length;
            }

            return normalized;
        }
    }
}
