namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Common
{
    /// <summary>
    /// Geometry of a box template: an origin plus width and height, in the same units as the point.
    /// </summary>
    public class BoxMaskTemplate
    {
        /// <summary>
        /// The box's origin point, i.e. top left corner
        /// </summary>
        public Point Origin { get; set; }

        /// <summary>
        /// The width of the mask.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The height of the mask.
        /// </summary>
        public double Height { get; set; }
    }
}
