/*
 * Tests the URL-launch setting through a full app start against a local MicroServiceServer, on the
 * main thread. A HeldRegistration stands in for the scheme registration. Its Register blocks until
 * the test sets Finish, which leaves a window in which other settings can publish store changes.
 * The test ticks the setting, lets the registration finish, unticks it, and checks that the scheme
 * ends up unregistered. Finally it signs out, so the app is back at the login screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using MicroServices;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.Tests.Start;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.Common
{
    public class SettingsTests
    {
        /// <summary>
        /// URL launch ticked, then unticked: the scheme is unregistered, although a store publish
        /// came while the registration ran.
        /// </summary>
        [Fact]
        public void UntickingUrlLaunchUnregistersAfterAPublishDuringTheRegistration() => StartTests.OnMainThread(() =>
        {
            // A free loopback URL. The server serves the document store and the sign-in data from
            // StartTests.Data.
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(StartTests.Data), SignInService.Load(StartTests.Data)))
            {
                server.Start();
                // Each run starts with a new temp data folder.
                var presenter = StartTests.Start(url, Path.Combine(Path.GetTempPath(), "mitatix-settings-" + Guid.NewGuid()));
                var registration = new HeldRegistration();
                // Registered before sign-in and before the settings screen is shown.
                Mvx.LazyConstructAndRegisterSingleton<IUrlLaunchRegistrationService>(() => registration);
                StartTests.SignIn(presenter);
                var dashboard = StartTests.PumpUntilShown<MainDashboardViewModel>(presenter);
                dashboard.SetShowSettingsCommand.Execute(null);
                var settings = StartTests.PumpUntilShown<SettingsViewModel>(presenter);

                // Another setting changed first gives the store a change to publish while the
                // registration is held.
                settings.ClusteringEnabled = !settings.ClusteringEnabled;
                settings.UrlLaunchEnabled = true;
                // Waits up to 30 seconds for Register to be entered. The assert fails if it never
                // is.
                Assert.True(registration.Running.Wait(TimeSpan.FromSeconds(30)));
                StartTests.Pump(() => !settings.UrlLaunchEnabled);
                // Lets Register return and set IsRegistered.
                registration.Finish.Set();
                StartTests.Pump(() => registration.IsRegistered);

                // Unticking must call Unregister, which clears IsRegistered.
                settings.UrlLaunchEnabled = false;
                StartTests.Pump(() => !registration.IsRegistered);
                Assert.False(registration.IsRegistered);

                // Signs out and waits for the login screen before the server is disposed.
                dashboard.SignOutCommand.Execute(null);
                StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        /// <summary>The URL scheme's registration, held in Register until the test lets it finish.</summary>
        private sealed class HeldRegistration : IUrlLaunchRegistrationService
        {
            /// <summary>
            /// Set when Register starts, so the test knows the registration is in progress.
            /// </summary>
            public ManualResetEventSlim Running { get; } = new ManualResetEventSlim();
            /// <summary>
            /// Register waits on this, so the test decides when the registration completes.
            /// </summary>
            public ManualResetEventSlim Finish { get; } = new ManualResetEventSlim();
            public bool IsRegistered { get; private set; }

            /// <summary>
            /// Blocks whichever thread calls it until Finish is set. Only then is the scheme
            /// counted as registered.
            /// </summary>
            public void Register()
            {
                Running.Set();
                Finish.Wait();
                IsRegistered = true;
            }

            public void Unregister() => IsRegistered = false;
        }
    }
}
