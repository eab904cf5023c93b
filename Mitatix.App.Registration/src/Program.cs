/*
 * Reads command-line switches, checks them, and registers or removes a per-user URI scheme through
 * CustomScheme. Main hands the arguments to ProcecssInput and turns the returned string into the
 * process result: only the exact text "success" leaves the exit code at zero. ProcecssInput scans
 * every argument for four prefixed switches. It rejects a scheme or location outside the required
 * forms at once, and acts only when all four values are non-empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;


namespace Mitatix.App.Registration
{
    internal class Program
    {
        /// <summary>
        /// Switch prefixes are matched case-insensitively and then stripped, so "--APPNAME=Mitatix"
        /// yields "Mitatix".
        /// </summary>
        private const string schemeNameDelimiter = "--schemeName=";
        private const string appNameDelimiter = "--appName=";
        private const string applicationLocationDelimiter = "--applicationLocation=";
        private const string registrationDelimiter = "--registration=";

        /// <summary>
        /// Scheme values are matched only by prefix, so "com.ralletec.mitatix.dev" also passes.
        /// </summary>
        private const string RequiredSchemeName = "com.ralletec.mitatix";
        /// <summary>
        /// Location values are matched by suffix, so "C:\Apps\Mitatix.exe" passes while
        /// "C:\Apps\Mitatix.exe.bak" is refused.
        /// </summary>
        private const string RequiredApplicationLocation = "\\Mitatix.exe";

        private static void Main(string[] args)
        {
            try
            {
                var returnString = ProcecssInput(args);
                Console.WriteLine(returnString);
                // Both the success text and any validation message go to standard output, so only
                // the exit code tells callers which one happened.
                if (returnString != "success")
                {
                    Environment.ExitCode = 1;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown during processing, such as from the registry calls, ends up
                // here and is written to standard error with exit code 1.
                var sb = new StringBuilder(50);
                sb.AppendLine("Unable to register");
                sb.AppendLine(ex.ToString());
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                Console.Error.WriteLine(sb.ToString());
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Processes input received as strings from the command line.
        /// </summary>
        /// <param name="args"></param>
        private static string ProcecssInput(string[] args)
        {
            var schemeName = "";
            var applicationLocation = "";
            var appName = "";
            var registration = "";

            // A switch given twice keeps its last value, and arguments matching no prefix are
            // ignored.
            foreach (var arg in args)
            {
                // schemeName check to see that the scheme is the required name
                if (arg.StartsWith(schemeNameDelimiter, StringComparison.OrdinalIgnoreCase))
                {
                    schemeName = arg.Remove(0, schemeNameDelimiter.Length);
                    if (!schemeName.StartsWith(RequiredSchemeName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Returns before later arguments are read, so a bad scheme stops
                        // processing even when the rest is valid.
                        return "Required: " + schemeName;
                    }
                }

                // applicationLocation, check it's the required name
                if (arg.StartsWith(applicationLocationDelimiter, StringComparison.OrdinalIgnoreCase))
                {
                    applicationLocation = arg.Remove(0, applicationLocationDelimiter.Length);
                    if (!applicationLocation.EndsWith(RequiredApplicationLocation, StringComparison.OrdinalIgnoreCase))
                    {
                        return "Required: " + applicationLocation;
                    }
                }

                if (arg.StartsWith(appNameDelimiter, StringComparison.OrdinalIgnoreCase))
                {
                    appName = arg.Remove(0, appNameDelimiter.Length);
                }

                if (arg.StartsWith(registrationDelimiter, StringComparison.OrdinalIgnoreCase))
                {
                    registration = arg.Remove(0, registrationDelimiter.Length);
                }
            }

            // process input
            if (!string.IsNullOrEmpty(schemeName) && !string.IsNullOrEmpty(applicationLocation) && !string.IsNullOrEmpty(appName) && !string.IsNullOrEmpty(registration))
            {
                // Any value other than register or unregister matches no case, so nothing changes,
                // yet the method still returns success.
                switch (registration.ToLowerInvariant())
                {
                    case "register":
                        Console.WriteLine("Registering: " + schemeName);
                        CustomScheme.RegisterCustomUriScheme(schemeName, applicationLocation, appName);
                        break;
                    case "unregister":
                        Console.WriteLine("Unregistering: " + schemeName);
                        CustomScheme.UnregisterCustomUriScheme(schemeName, applicationLocation, appName);
                        break;
                }

                return "success";
            }

            // Reached when a switch is missing or empty; listing all four values shows which one
            // it was.
            var sb = new StringBuilder(50);
            sb.AppendLine("schemeName: " + schemeName);
            sb.AppendLine("applicationLocation: " + applicationLocation);
            sb.AppendLine("appName: " + appName);
            sb.AppendLine("registration: " + registration);
            return sb.ToString();
        }
    }
}
