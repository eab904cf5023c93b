namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that normalizes data using unit vector scaling with mean normalization.
    /// </summary>
    class UnitVectorScalingWithMeanNormalization : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "Unit Vector Scaling With Mean Normalization";
        
        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "Scale the vector such that the mean of the components is (sort-of) zero, range is in [-1, 1] and the vector lenght is 1.";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            return UnitLenghtScalingWithMeanNormalize(items);
        }
        
        /// <summary>
        /// Performs mean normalization then scales each vector to unit
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private static double[][] UnitLenghtScalingWithMeanNormalize(double[][] items)
        {
            // The order matters: rows are mean-normalized across the dataset first, then each row
            // is scaled to unit length.
            return UnitVectorScaling.UnitVectorScale(MeanNormalization.MeanNormalize(items));
        }
    }
}
