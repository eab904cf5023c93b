using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.Win32;

namespace Mitatix.App.Registration
{
    /// <summary>
    /// Adds or removes a URI scheme under the current user's classes key, so no machine-wide hive
    /// is written.
    /// </summary>
    public class CustomScheme
    {
        /// <summary>
        /// Registers a custom URI scheme for the current user so that the application is launched for it.
        /// </summary>
        /// <param name="schemeName">Enter a unique name for the scheme we are registering (ex.: myapp)</param>
        /// <param name="applicationLocation">The full path to a file that will be called when the custom url gets called</param>
        /// <param name="appName">Any other application name can go here</param>
        public static void RegisterCustomUriScheme(String schemeName, String applicationLocation, String appName)
        {
            // HKCU\SOFTWARE\Classes merges into the classes view the shell reads for the current
            // user, so a key here makes the scheme clickable for this user only.
            using (var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Classes", true))
            {
                using (var cusomeKey = key.CreateSubKey(schemeName))
                {
                    // The default value is the display name, e.g. appName "Mitatix" gives "URL:
                    // Mitatix Launcher".
                    cusomeKey.SetValue(string.Empty, string.Format("URL: {0} Launcher", appName));
                    // An empty "URL Protocol" value is what marks the key as a URI scheme rather
                    // than a plain file class.
                    cusomeKey.SetValue("URL Protocol", string.Empty);
                    // Stored as a DWORD 1 so the link reaches the application with its original
                    // encoding.
                    cusomeKey.SetValue("UseOriginalUrlEncoding", 1, RegistryValueKind.DWord);

                    using (var shell = cusomeKey.CreateSubKey("shell"))
                    {
                        using (var open = shell.CreateSubKey("open"))
                        {
                            using (var command = open.CreateSubKey("command"))
                            {
                                // Both the path and %1 are quoted so that spaces in the executable
                                // path or in the clicked link stay one argument each.
                                command.SetValue(string.Empty, "\"" + applicationLocation + "\" \"%1\"");
                                command.Close();
                            }
                            open.Close();
                        }
                        shell.Close();
                    }
                    cusomeKey.Close();
                }
                key.Close();
            }
        }

        /// <summary>
        /// Removes the custom URI scheme of the current user.
        /// </summary>
        /// <param name="schemeName">Enter the name of the scheme we are unregistering (ex.: myapp)</param>
        /// <param name="applicationLocation">The full path to a file that will be called when the custom url gets called</param>
        /// <param name="appName">Any other application name can go here</param>
        public static void UnregisterCustomUriScheme(String schemeName, String applicationLocation, String appName)
        {
            using (var key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Classes", true))
            {
                // Checking first means a scheme that was never registered is skipped rather than
                // deleted.
                if (key.GetSubKeyNames().Contains(schemeName))
                {
                    // Deletes the whole tree, including shell\open\command, in one call.
                    key.DeleteSubKeyTree(schemeName);
                }
                key.Close();
            }
        }
    }
}
