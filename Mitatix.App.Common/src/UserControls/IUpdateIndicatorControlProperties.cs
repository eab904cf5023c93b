/*
 * Separately settable flags for each phase of an app update, from downloading to success or error.
 * Nothing here keeps the flags mutually exclusive.
 */
namespace Mitatix.App.Common.UserControls
{
    public interface IUpdateIndicatorControlProperties
    {
        bool IsUpdateDownloading { get; set; }
        bool IsUpdateAvailable { get; set; }
        bool IsUpdateDownloaded { get; set; }
        bool IsUpdateInstalling { get; set; }
        bool IsUpdateSuccess { get; set; }
        bool IsUpdateError { get; set; }
    }
}
