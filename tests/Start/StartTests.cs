using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using MicroServices;
using Mitatix.App;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.WebResources;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Plugins.File;
using Xunit;

namespace Mitatix.Tests.Start
{
    public class StartTests
    {
        internal static readonly string Data = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "../../../../stubs/MicroServices/data"));

        /// <summary>
        /// From the start over the micro-services stand-in and its data, driven as the views would:
        /// the startup screen goes on to the login; the user signs in, opens the project, looks at
        /// the borehole filter dialog, opens borehole DH-001 through the finder, reaches its mosaic
        /// (whose layout takes a scheduler from the main thread's synchronization context) and signs
        /// out from the dashboard under it, which closes and shows the login again.
        /// </summary>
        [Fact]
        public void AUserSignsInOpensABoreholesMosaicAndSignsOutFromTheDashboard() => OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(Data), SignInService.Load(Data)))
            {
                server.Start();
                var presenter = Start(url, Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid()));
                Assert.IsType<UpdateServiceReduxComponent>(presenter.Shown[0].Key);

                // The startup screen goes on by itself once the store has run: no one is signed in.
                SignIn(presenter);

                var dashboard = PumpUntilShown<MainDashboardViewModel>(presenter);
                var projects = PumpUntilShown<ProjectFinderViewModel>(presenter);
                Pump(() => projects.Projects.Any(p => p.Project._id == "650000000000000000000201"));
                projects.SelectedProject = projects.Projects.Single(p => p.Project._id == "650000000000000000000201");

                var boreholes = PumpUntilShown<BoreholeFinderViewModel>(presenter);
                Pump(() => boreholes.Boreholes.Any(b => b.Borehole.Name == "DH-001") && boreholes.CanFilterBoreholes);

                // The filter dialog lists the boreholes through its first filter, and is cancelled.
                boreholes.FilterBoreholesCommand.Execute(null);
                var filter = (BoreholeFinderFilterDialogViewModel)((MvxDialogHint)presenter.Hints.Last()).ViewModelToPresent;
                Pump(() => filter.Boreholes?.Count == 2 && !filter.Loader.IsLoading);
                Assert.Equal(new[] { "DH-001", "DH-002" }, filter.Boreholes.Select(b => b.Borehole.Name).OrderBy(n => n));
                filter.CancelCommand.Execute(null);

                boreholes.SelectedItem = boreholes.Boreholes.Single(b => b.Borehole.Name == "DH-001");
                var mosaic = PumpUntilShown<MosaicViewModel>(presenter);
                Pump(() => mosaic.Boxes.Count == 3 && !mosaic.Loader.IsLoading);
                Assert.Equal(("DH-001", 3, false), (mosaic.BoreholeName, mosaic.Boxes.Count, mosaic.Loader.IsLoading));

                dashboard.SignOutCommand.Execute(null);
                Pump(() => presenter.Closed.Contains(dashboard) && presenter.Shown.Last().Key is LoginViewModel);
                Assert.Contains(dashboard, presenter.Closed);
                Assert.IsType<LoginViewModel>(presenter.Shown.Last().Key);
            }
        });

        /// <summary>
        /// Started with a launch link, as a shared link starts the program: after sign-in the
        /// finders open the link's borehole, and the "Opening link" dialog shown meanwhile is closed.
        /// </summary>
        [Fact]
        public void ALaunchLinkOpensItsBoreholesMosaicAndClosesTheOpeningLinkDialog() => OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(Data), SignInService.Load(Data)))
            {
                server.Start();
                var presenter = Start(url, Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid()),
                    "com.ralletec.mitatix://projectId/650000000000000000000201/boreholeId/650000000000000000000301");
                SignIn(presenter);

                var mosaic = PumpUntilShown<MosaicViewModel>(presenter);
                var dialog = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<OkayDialogViewModel>().Single();
                Assert.Equal(("DH-001", "Opening link"), (mosaic.BoreholeName, dialog.Title));
                Assert.Contains(dialog, presenter.Closed);

                // Ends as a user would, so that nothing of this start goes on under the next tests.
                Pump(() => mosaic.Boxes.Count == 3 && !mosaic.Loader.IsLoading);
                PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        /// <summary>
        /// A launch link naming a borehole that is not in its project: once the project's boreholes
        /// are listed, the "Opening link" dialog says so without its spinner, and the project stays open.
        /// </summary>
        [Fact]
        public void ALaunchLinksBoreholeNotInTheProjectIsToldOnTheOpeningLinkDialog() => OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(Data), SignInService.Load(Data)))
            {
                server.Start();
                var presenter = Start(url, Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid()),
                    "com.ralletec.mitatix://projectId/650000000000000000000201/boreholeId/650000000000000000000399");
                SignIn(presenter);

                var boreholes = PumpUntilShown<BoreholeFinderViewModel>(presenter);
                var dialog = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<OkayDialogViewModel>().Single();
                Pump(() => !dialog.ShowSpinner);
                Assert.Equal(("Borehole 650000000000000000000399 was not found in project 650000000000000000000201.", false, true),
                    (dialog.Message, presenter.Closed.Contains(dialog), boreholes.Boreholes.Any()));
                dialog.AcceptCommand.Execute(null);
                Assert.Contains(dialog, presenter.Closed);

                PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        /// <summary>
        /// A user signed in with "remember me", then moved the storage folder in the settings: the
        /// first start after the move moves the files and finds the user signed in.
        /// </summary>
        [Fact]
        public void ARememberedSignInOutlivesAMoveOfTheStorageFolder() => OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(Data), SignInService.Load(Data)))
            {
                server.Start();
                var dataFolder = Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid());
                var environment = new MachineEnvironment(dataFolder, () => { });
                var tokens = new PersistentTokenStore(new DiskDataStore(new MvxFileStore(dataFolder)), new LocalExternalAnalytics(Path.Combine(dataFolder, "analytics.log")));
                var signIn = new MicroServiceAuthenticator(new MicroServiceEndpoint(url), tokens, new Loopback.Credentials(), null);
                Assert.True(signIn.Authenticate("demo@example.com", "demo-password", true).Result.IsSuccess);
                // What the settings leave for the restart when the user picks another storage folder.
                var picked = Path.Combine(dataFolder, "moved");
                environment.FileMigration = new FileMigrationInstruction
                {
                    SourcePath = dataFolder + "\\Mitatix",
                    DestinationPath = picked + "\\Mitatix",
                    FileAction = FileMigrationInstruction.FileActionEnum.CopyMoveIndividualFilesAndFolders,
                };
                environment.OffLineStorageRootPath = picked;
                environment.Save();

                var presenter = Start(url, dataFolder);
                Pump(() => presenter.Shown.Count > 1);
                Assert.IsType<MainDashboardViewModel>(presenter.Shown[1].Key);
            }
        });

        /// <summary>
        /// The dashboard opens the web reports screen, which lists the client's web reports.
        /// </summary>
        [Fact]
        public void TheDashboardOpensTheWebReports() => OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(Data), SignInService.Load(Data)))
            {
                server.Start();
                var presenter = Start(url, Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid()));
                SignIn(presenter);
                var dashboard = PumpUntilShown<MainDashboardViewModel>(presenter);

                dashboard.ShowWebReportsCommand.Execute(null);
                var reports = PumpUntilShown<WebReportsViewModel>(presenter);
                Pump(() => reports.WebReports.Any());
                Assert.Equal(new[] { "Demo Project summary" }, reports.WebReports.Cast<WebResourceReport>().Select(r => r.Title));

                dashboard.SignOutCommand.Execute(null);
                Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        internal static MvxViewPresenter Start(string url, string dataFolder, string launchUrl = null, string webAppHost = null)
        {
            var settings = StartSettings.From(new NameValueCollection
            {
                { "MicroServiceEndpoint", url },
                { "WebAppHost", webAppHost ?? Loopback.FreeUrl() + "/" },
                { "DataFolder", dataFolder },
            });
            // AutoMapper's static Mapper takes one Initialize a process; other tests' apps ran before.
            AutoMapper.Mapper.Reset();
            // Mitatix.exe's main thread starts with no synchronization context; the test runner's is not the program's.
            SynchronizationContext.SetSynchronizationContext(null);
            return Startup.Run(settings, launchUrl, () => { });
        }

        /// <summary>Signs in at the login screen as the data set's demo user.</summary>
        internal static void SignIn(MvxViewPresenter presenter)
        {
            var login = PumpUntilShown<LoginViewModel>(presenter);
            login.Username = "demo@example.com";
            login.Password = "demo-password";
            login.LoginCommand.Execute(null);
        }

        internal static T PumpUntilShown<T>(MvxViewPresenter presenter)
        {
            Pump(() => presenter.Shown.Any(s => s.Key is T));
            return (T)presenter.Shown.Last(s => s.Key is T).Key;
        }

        /// <summary>
        /// Runs a test of the program on a main thread of its own, as Mitatix.exe has its process's: the
        /// program's timers post to that thread's dispatcher, which no later test runs.
        /// </summary>
        internal static void OnMainThread(Action test)
        {
            ExceptionDispatchInfo failure = null;
            var main = new Thread(() =>
            {
                try
                {
                    test();
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            main.Join();
            failure?.Throw();
        }

        /// <summary>Runs the main thread's dispatcher until the condition holds (or 30 seconds pass).</summary>
        internal static void Pump(Func<bool> done, int seconds = 30)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal,
                (s, e) => frame.Continue = !done() && DateTime.Now < deadline, Dispatcher.CurrentDispatcher);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }
    }
}
