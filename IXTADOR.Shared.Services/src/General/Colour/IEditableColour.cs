namespace IXTADOR.Shared.Services.General.Colour
{
    /// <summary>
    /// Specifies colour values with set and get functionality
    /// </summary>
    public interface IEditableColour : IHaveColour
    {
        /// <summary>
        /// Redeclares the channels of IHaveColour with setters, hiding the read-only members.
        /// </summary>
        int R { get; set; }
        int G { get; set; }
        int B { get; set; }
    }
}
