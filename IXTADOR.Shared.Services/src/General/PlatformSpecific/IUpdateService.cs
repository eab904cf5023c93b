using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.General.PlatformSpecific
{
    /// <summary>
    /// Checks for, describes and applies application updates.
    /// </summary>
    public interface IUpdateService
    {
        /// <remarks>
        /// Platform implementations of this method must always fail gracefully if they are incapable of checking for updates.
        /// </remarks>
        Task<bool> AreUpdatesAvailable();
        /// <summary>
        /// Address of the release notes that GetReleaseNotes returns as text.
        /// </summary>
        string ReleaseNotesUrl { get; }
        Task<string> GetReleaseNotes();

        /// <summary>
        /// Returns a string describing the outcome of applying the update.
        /// </summary>
        Task<string> ApplyUpdate();

        /// <summary>
        /// Closes the application, as applying an update may require.
        /// </summary>
        void CloseApplication();
    }
}
