/*
 * Runs the registration program's own entry point in this process and checks the keys it writes
 * under the current user's Classes key. A register must create the scheme key with its launcher
 * values and open command, and an unregister must remove it. A rejected scheme or location must
 * end with exit code 1 and no key.
 */
using System;
using Microsoft.Win32;
using Mitatix.App.Registration;
using Xunit;

namespace Mitatix.Tests.Registration
{
    public class RegistrationTests
    {
        /// <summary>
        /// A test-only scheme name, so runs touch no real registration.
        /// </summary>
        private const string Scheme = "com.ralletec.mitatix.tests";

        /// <summary>Runs the program in this process; gives its exit code, and leaves the test host's own at 0.</summary>
        private static int RunProgram(params string[] args)
        {
            // HKCU\SOFTWARE\Classes always exists on Windows; Mono's registry starts empty.
            Registry.CurrentUser.CreateSubKey("SOFTWARE\\Classes").Dispose();
            // The entry point is static and takes the argument array as its one parameter, so it
            // is invoked with a null target.
            typeof(CustomScheme).Assembly.EntryPoint.Invoke(null, new object[] { args });
            var exitCode = Environment.ExitCode;
            // The program reports through Environment.ExitCode; resetting it keeps a failing run
            // from failing the test host.
            Environment.ExitCode = 0;
            return exitCode;
        }

        private static RegistryKey OpenScheme(string name) => Registry.CurrentUser.OpenSubKey("SOFTWARE\\Classes\\" + name);

        [Fact]
        public void RegisterWritesTheSchemeAndUnregisterRemovesIt()
        {
            RunProgram("--registration=register", "--schemeName=" + Scheme, "--applicationLocation=C:\\Apps\\Mitatix.exe", "--appName=Mitatix");
            using (var key = OpenScheme(Scheme))
            {
                Assert.NotNull(key);
                Assert.Equal("URL: Mitatix Launcher", key.GetValue(string.Empty));
                Assert.Equal(string.Empty, key.GetValue("URL Protocol"));
                Assert.Equal(1, key.GetValue("UseOriginalUrlEncoding"));
                using (var command = key.OpenSubKey("shell\\open\\command"))
                {
                    Assert.Equal("\"C:\\Apps\\Mitatix.exe\" \"%1\"", command.GetValue(string.Empty));
                }
            }

            RunProgram("--registration=unregister", "--schemeName=" + Scheme, "--applicationLocation=C:\\Apps\\Mitatix.exe", "--appName=Mitatix");
            // OpenSubKey gives null for a missing key.
            Assert.Null(OpenScheme(Scheme));
        }

        [Theory]
        [InlineData("--schemeName=com.other.app", "--applicationLocation=C:\\Apps\\Mitatix.exe")]
        [InlineData("--schemeName=" + Scheme + ".rejected", "--applicationLocation=C:\\Apps\\Other.exe")]
        public void RejectedSchemeOrLocationWritesNothing(string scheme, string location)
        {
            // Both keys are checked in each case, so neither rejected input leaves anything
            // behind.
            Assert.Equal(1, RunProgram("--registration=register", scheme, location, "--appName=Mitatix"));
            Assert.Null(OpenScheme("com.other.app"));
            Assert.Null(OpenScheme(Scheme + ".rejected"));
        }
    }
}
