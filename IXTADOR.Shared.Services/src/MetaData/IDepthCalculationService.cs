using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Calculates the depth value for the given X/Y coordinate of a Box.
    /// </summary>
    public interface IDepthCalculationService
    {
        /// <summary>
        /// Gets the depth for a specific percentage on the 
        /// given segments.
        /// </summary>
        /// <param name="xPercentage"></param>
        /// <param name="yPercentage"></param>
        /// <param name="segments"></param>
        /// <returns>The depth calculated from the supplied values.</returns>
        double GetDepth(double xPercentage, double yPercentage, IEnumerable<ISegment> segments);

        /// <summary>
        /// Gets an nullable exact point for a specific depth on the
        /// given segments.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="segments"></param>
        /// <returns>An wrapper class containing segment information for a matching point or null if nothing matches exactly.</returns>
        SegmentPointInfo? GetPoint(double depth, IEnumerable<ISegment> segments);

        /// <summary>
        /// Gets the closest depth to the given percentages.
        /// </summary>
        /// <param name="xPercentage"></param>
        /// <param name="yPercentage"></param>
        /// <param name="segments"></param>
        /// <returns>The closest depth calculated from the supplied values.</returns>
        double GetClosestDepth(double xPercentage, double yPercentage, IEnumerable<ISegment> segments);

        /// <summary>
        /// Gets the closest point to the given depth.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="segments"></param>
        /// <returns>An wrapper class containing segment information for the closest point to the supplied depth.</returns>
        SegmentPointInfo GetClosestPoint(double depth, IEnumerable<ISegment> segments);

        /// <summary>
        /// Gets the closest point to a given depth within the given segments.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="segment"></param>
        /// <returns>An wrapper class containing segment information for the closest point to the supplied depth.</returns>
        SegmentPointInfo GetClosestPointInSegment(double depth, ISegment segment);
    }
}
