namespace IXTADOR.Shared.Services.General.Colour
{
    /// <summary>
    /// Describes a mineral colour. A colour specific to a mineral, which will have
    /// a title, shortcode and RGB values.
    /// </summary>
    public interface IMineralColour : IHaveColour
    {
        /// <summary>
        /// A short name for the mineral this colour represents.
        /// </summary>
        /// <example>
        /// Q (for Quarts)
        /// </example>
        string ShortCode { get; }

        /// <summary>
        /// Title of the mineral this colour represents.
        /// </summary>
        /// <example>
        /// Quartz
        /// </example>
        string Title { get; }
    }
}
