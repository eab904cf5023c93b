using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.MetaData
{
    /// <summary>
    /// Calculates the depth value for the given X/Y coordinate of a Box.
    /// </summary>
    public interface IDepthCalculator
    {
        /// <summary>
        /// Calculates the depth, given the Segments and an X and a Y coordinate.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="xPosition">The distance from the left in pixels</param>
        /// <param name="yPosition">The distance from the top in pixels</param>
        /// <returns>
        /// The depth calculated from the supplied values.
        /// </returns>
        double CalculateDepth(IEnumerable<ISegment> segments, int xPosition, int yPosition);

        /// <summary>
        /// Calculates the depth, given the Segments, an X and a Y coordinate and the image dimensions.
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="xPosition">The distance from the left in pixels</param>
        /// <param name="yPosition">The distance from the top in pixels</param>
        /// <param name="imageWidth">The image width (in pixels)</param>
        /// <param name="imageHeight">The image height (in pixels)</param>
        /// <returns>
        /// The depth calculated from the supplied values.
        /// </returns>
        double CalculateDepth(IEnumerable<ISegment> segments, int xPosition, int yPosition, int imageWidth, int imageHeight);

        /// <summary>
        /// Calculates the depth, given the Segments and a percentage along the X and Y axes of an image stack.
        /// </summary>
        /// <param name="segments">The segments used during scanning</param>
        /// <param name="xPercentage">The horizontal position expressed as a percentage</param>
        /// <param name="yPercentage">The vertical position expressed as a percentage</param>
        /// <returns>
        /// The depth calculated from the supplied values.
        /// </returns>
        double CalculateDepth(IEnumerable<ISegment> segments, double xPercentage, double yPercentage);

        /// <summary>
        /// Calculates a depth close to the given percentage values
        /// </summary>
        /// <param name="segments">The segments used during scanning</param>
        /// <param name="xPercentage">The horizontal position expressed as a percentage</param>
        /// <param name="yPercentage">The vertical position expressed as a percentage</param>
        /// <returns>
        /// The depth calculated from the supplied values.
        /// </returns>
        double CalculateClosestDepth(IEnumerable<ISegment> segments, double xPercentage, double yPercentage);
    }
}
