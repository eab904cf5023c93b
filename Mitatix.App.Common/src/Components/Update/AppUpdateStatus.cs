/*
 * Result of one update check: an availability flag plus the release notes the dialog shows.
 */
namespace Mitatix.App.Common.Components.Update
{
    public class AppUpdateStatus
    {
        public bool UpdateAvailable { get; set; }
        public string ReleaseNotes { get; set; }
    }
}
