namespace IXTADOR.Shared.Services.Clipboard
{
    /// <summary>
    /// Exposes methods for calling platform specific clipboard functionality.
    /// </summary>
    public interface IClipboardService
    {
        /// <summary>
        /// Implemented per platform; through this contract text can only be set, never read.
        /// </summary>
        void SetText(string text);
    }
}
