using Microsoft.Win32;
using Mitatix.App.Common.Services.ApplicationLauncher;

namespace Mitatix.App
{
    /// <summary>
    /// Registers the program's URL scheme for the current user by running the registration
    /// program (Mitatix.App.Registration.exe, beside this one) with its arguments, and reads the
    /// outcome from the registry: registered while the scheme's open command names this program.
    /// </summary>
    public class UrlLaunchRegistrationService : IUrlLaunchRegistrationService
    {
        private const string SchemeName = "com.ralletec.mitatix";
        private const string AppName = "Mitatix";
        private readonly string _registrationProgram;
        private readonly string _applicationLocation;

        /// <summary>
        /// The registration program accepts only a location written with "\" before Mitatix.exe
        /// (the form the shell's open command takes), so the location is handed on in that form.
        /// </summary>
        public UrlLaunchRegistrationService(string registrationProgram, string applicationLocation)
        {
            _registrationProgram = registrationProgram;
            _applicationLocation = applicationLocation.Replace('/', '\\');
        }

        public bool IsRegistered
        {
            get
            {
                using (var command = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\" + SchemeName + @"\shell\open\command"))
                {
                    var value = command?.GetValue(string.Empty) as string;
                    return value != null && value.Contains("\"" + _applicationLocation + "\"");
                }
            }
        }

        public void Register()
        {
            Run("register");
        }

        public void Unregister()
        {
            Run("unregister");
        }

        private void Run(string registration)
        {
            // The classes key always exists on Windows; Mono's registry starts without it.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes")?.Dispose();
            using (var process = ProgramRunner.Start(_registrationProgram,
                       "--registration=" + registration, "--schemeName=" + SchemeName,
                       "--applicationLocation=" + _applicationLocation, "--appName=" + AppName))
            {
                process.WaitForExit();
            }
        }
    }
}
