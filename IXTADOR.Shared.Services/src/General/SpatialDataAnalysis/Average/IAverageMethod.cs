using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average
{
    /// <summary>
    /// Modifies a collection of observations through interpolation
    /// </summary>
    public interface IAverageMethod
    {
        /// <summary>
        /// The descriptive name for the average method
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Whether the WindowSize property is used by the average method.
        /// </summary>
        bool RequiresMovingAverageWindowSize { get; }
        /// <summary>
        /// The size of the moving window used by the moving average method.
        /// No effect if the method is not a moving average method. 
        /// </summary>
        int MovingAverageWindowSize { get; set; }
        /// <summary>
        /// Whether the AlphaValue property is used by the average method.
        /// </summary>
        bool RequiresAlphaValue { get; }
        /// <summary>
        /// The Alpha Value used by the exponential moving average method. 
        /// No effect if the method is not an exponential moving average method. 
        /// </summary>
        double AlphaValue { get; set; }
        /// <summary>
        /// The interval 
        /// </summary>
        double Interval { get; set; }

        /// <param name="items">A KeyValuePair of data where Key = The depth and Value = the output of the sensor at that depth.</param>
        /// <returns>
        /// The averaged data where Key = The depth and Value = the output of the sensor at that depth.
        /// </returns>
        List<KeyValuePair<double, double>> Average(IEnumerable<KeyValuePair<double, double>> items);
    }
}
