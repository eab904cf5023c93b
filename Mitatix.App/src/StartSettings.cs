using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;

namespace Mitatix.App
{
    /// <summary>
    /// The start's settings, from the appSettings of Mitatix.exe.config (App.config): the
    /// micro-service endpoint, the spectral library's host, the web host's address, the data folder and the update on offer.
    /// </summary>
    public class StartSettings
    {
        public string MicroServiceEndpoint { get; set; }

        public string WebAppHost { get; set; }

        public string SpectralLibraryUrl { get; set; }

        /// <summary>Full path of the folder that holds the program's data.</summary>
        public string DataFolder { get; set; }

        public string UpdateVersion { get; set; }

        public string ReleaseNotesUrl { get; set; }

        public static StartSettings FromAppConfig()
        {
            return From(ConfigurationManager.AppSettings);
        }

        /// <summary>
        /// A data folder starting with "~" lies under the user's home; any other relative one under
        /// the program's folder.
        /// </summary>
        public static StartSettings From(NameValueCollection appSettings)
        {
            var dataFolder = appSettings["DataFolder"] ?? "~/.mitatix";
            if (dataFolder.StartsWith("~"))
            {
                var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                dataFolder = Path.Combine(home, dataFolder.TrimStart('~', '/', '\\'));
            }

            return new StartSettings
            {
                MicroServiceEndpoint = appSettings["MicroServiceEndpoint"],
                WebAppHost = appSettings["WebAppHost"],
                SpectralLibraryUrl = appSettings["SpectralLibraryUrl"],
                DataFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFolder)),
                UpdateVersion = appSettings["UpdateVersion"],
                ReleaseNotesUrl = appSettings["ReleaseNotesUrl"],
            };
        }
    }
}
