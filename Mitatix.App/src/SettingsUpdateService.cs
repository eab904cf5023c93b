// Stands in for the desktop shell's update service: there is no installer here. It offers the
// version named by the UpdateVersion setting when that is newer than the version the environment
// gives, reads release notes from the ReleaseNotesUrl setting, and installs nothing.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace Mitatix.App
{
    public class SettingsUpdateService : IUpdateService
    {
        private readonly IEnvironment _environment;
        private readonly string _offeredVersion;
        private readonly Action _close;

        public SettingsUpdateService(IEnvironment environment, string offeredVersion, string releaseNotesUrl, Action close)
        {
            _environment = environment;
            _offeredVersion = offeredVersion;
            ReleaseNotesUrl = string.IsNullOrWhiteSpace(releaseNotesUrl) ? null : releaseNotesUrl;
            _close = close;
        }

        public string ReleaseNotesUrl { get; }

        public Task<bool> AreUpdatesAvailable()
        {
            var available = Version.TryParse(_offeredVersion, out var offered)
                            && Version.TryParse(_environment.ApplicationVersion, out var installed)
                            && offered > installed;
            return Task.FromResult(available);
        }

        /// <summary>The text at ReleaseNotesUrl; null when no address is set.</summary>
        public async Task<string> GetReleaseNotes()
        {
            if (ReleaseNotesUrl == null)
            {
                return null;
            }
            using (var client = new HttpClient())
            {
                return await client.GetStringAsync(ReleaseNotesUrl);
            }
        }

        /// <summary>Installs nothing: the outcome is the version still installed.</summary>
        public Task<string> ApplyUpdate()
        {
            return Task.FromResult(_environment.ApplicationVersion);
        }

        public void CloseApplication()
        {
            _close();
        }
    }
}
