namespace Mitatix.App.Common.General.SpatialDataAnalysis.Normalization
{
    /// <summary>
    /// A data normalization method that performs no normalization.
    /// </summary>
    public class None : INormalizationMethod
    {
        /// <summary>
        /// The name associated with the normalization method.
        /// </summary>
        public string Name => "None";

        /// <summary>
        /// The description associated with the normalization method.
        /// </summary>
        public string Description => "No normalization";

        /// <summary>
        /// Normalizes the given items.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public double[][] Normalize(double[][] items)
        {
            // Returns the same array, not a copy, so later edits to the result also change the
            // input.
            return items;
        }
    }
}
