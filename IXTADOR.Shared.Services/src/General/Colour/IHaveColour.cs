namespace IXTADOR.Shared.Services.General.Colour
{
    /// <summary>
    /// Specifies colour values with only a get functionality
    /// </summary>
    public interface IHaveColour
    {
        /// <summary>
        /// Channels are plain ints with no range enforced by this contract.
        /// </summary>
        int R { get; }
        int G { get; }
        int B { get; }
    }
}
