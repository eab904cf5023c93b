using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MicroServices;
using Mitatix.App.SPA.Host;
using Mitatix.App;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.AuditTrail;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.Reports;
using Mitatix.App.Common.Components.Reports.ReportItems;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Mitatix.Tests.Start.StartTests;

namespace Mitatix.Tests.Start
{
    /// <summary>
    /// Jobs that write to a box of DH-001, run from the start over the micro-services stand-in with its
    /// shipped data, and read back where the program reads them.
    /// </summary>
    public class StandInJobTests : IDisposable
    {
        private const string Box = "650000000000000000000411";
        private const string Reject = "mutation { overrideBox(boxId: \"" + Box + "\", sensorId: 10, productId: 35, "
                                      + "override: { coreMask: { qualityAssurance: { reject: true, rejectReason: \"gaps\" } } }) { success } }";
        private readonly string _url = Loopback.FreeUrl();
        private readonly string _web = Loopback.FreeUrl() + "/";
        private readonly HttpClient _client = new HttpClient();
        private MicroServiceServer _server;
        private Website _website;

        /// <summary>
        /// A core mask saved as complete through the web host, as the mask editor saves it, is the one the web
        /// host then reads back, and box 3's rejected core mask reads back completed.
        /// </summary>
        [Fact]
        public void ACompletedMaskIsReadBackThroughTheWebHost() => OnMainThread(() =>
        {
            const string rejected = "650000000000000000000413";
            OpenMosaic(Run());
            using (var mask = new Bitmap(7, 5))
            using (var png = new MemoryStream())
            {
                mask.Save(png, ImageFormat.Png);
                var parts = new MultipartFormDataContent { { new ByteArrayContent(png.ToArray()), "mask", "blob" }, { new StringContent("true"), "complete", "blob" } };
                Assert.True(Wait(_client.PostAsync(_web + CoreMask(rejected), parts)).IsSuccessStatusCode);
            }
            using (var read = Image.FromStream(Wait(_client.GetStreamAsync(_web + CoreMask(rejected)))))
                Assert.Equal(new Size(7, 5), read.Size);
            var qualityAssurance = CoreMaskQuality(rejected);
            Assert.Equal((true, false), ((bool)qualityAssurance["completed"], (bool)qualityAssurance["rejected"]));
        });

        /// <summary>A core mask rejected through the web host's overrideBox reads back rejected in its box query.</summary>
        [Fact]
        public void ARejectedCoreMaskReadsBackRejected() => OnMainThread(() =>
        {
            OpenMosaic(Run());
            Assert.True((bool)GraphQL(Reject)["data"]["overrideBox"]["success"]);
            var qualityAssurance = CoreMaskQuality(Box);
            Assert.Equal((true, "gaps"), ((bool)qualityAssurance["rejected"], (string)qualityAssurance["rejectReason"]));
        });

        /// <summary>The borehole turned right in the box-mask selector stays turned at the next start.</summary>
        [Fact]
        public void ARotatedBoreholeStaysRotatedAtTheNextStart()
        {
            OnMainThread(() =>
            {
                var presenter = Run();
                OpenMosaic(presenter).BoxMaskEditingStarted.Execute(null);
                PumpUntilShown<TrayMaskEditingSelectorViewModel>(presenter).RotateRightCommand.Execute(null);
                var state = Mvx.Resolve<IStore<AppState>>();
                Pump(() => state.State.BoreholeRotationState.IsDone && state.State.GetBox(Box).Rotation == 0);
            });

            OnMainThread(() =>
            {
                OpenMosaic(StartTests.Start(_url, Folder()));
                Assert.Equal(0, Mvx.Resolve<IStore<AppState>>().State.GetBox(Box).Rotation);
            });
        }

        /// <summary>A box's edit history, opened from its tray, lists the override just made to it.</summary>
        [Fact]
        public void ABoxsEditHistoryListsTheOverrideMadeToIt() => OnMainThread(() =>
        {
            var presenter = Run();
            var mosaic = OpenMosaic(presenter);
            GraphQL(Reject);
            mosaic.SelectedItem = mosaic.Boxes.Single(b => b._id == Box);
            PumpUntilShown<TrayViewModel>(presenter).ViewAuditHistoryCommand.Execute(null);
            Pump(() => presenter.Hints.OfType<MvxDialogHint>().Any(h => h.ViewModelToPresent is BoxAuditTrailViewModel));
            var history = (BoxAuditTrailViewModel)presenter.Hints.OfType<MvxDialogHint>().Last().ViewModelToPresent;
            Pump(() => history.AuditLogs.Count > 0);

            var log = Assert.Single(history.AuditLogs);
            Assert.Equal(("demo@example.com", "QAQC Override"), (log.User, log.Activity));
            Assert.Contains("coreMaskRejected true", log.Message);
        });

        /// <summary>A box rejected through the web host's overrideBox is listed with box 3 as rejected in the masking report opened from the dashboard.</summary>
        [Fact]
        public void TheMaskingReportListsABoxJustRejected() => OnMainThread(() =>
        {
            var presenter = Run();
            OpenMosaic(presenter);
            GraphQL(Reject);
            PumpUntilShown<MainDashboardViewModel>(presenter).SetShowReportsCommand.Execute(null);
            var report = (MaskerReportViewModel)PumpUntilShown<ReportsViewModel>(presenter).SelectedItem;
            Pump(() => report.Rejected.Count > 1);

            Assert.Equal(new[] { "1", "3" }, report.Rejected.Select(b => b.Box).OrderBy(b => b));
        });

        /// <summary>Serves the stand-in with its shipped data, and starts the program and its web host over it, as Mitatix.exe does.</summary>
        private MvxViewPresenter Run()
        {
            _server = new MicroServiceServer(_url + "/", DocumentStore.Load(Data), SignInService.Load(Data));
            _server.Start();
            var presenter = StartTests.Start(_url, Folder(), null, _web);
            _website = new Website(new WebsiteDependencies());
            _website.Start();
            return presenter;
        }

        public void Dispose()
        {
            _website?.Dispose();
            _server?.Dispose();
            _client.Dispose();
        }

        private static string Folder() => Path.Combine(Path.GetTempPath(), "mitatix-start-" + Guid.NewGuid());

        /// <summary>Signs in as the demo user and opens DH-001's mosaic through the finders.</summary>
        private static MosaicViewModel OpenMosaic(MvxViewPresenter presenter)
        {
            SignIn(presenter);
            var projects = PumpUntilShown<ProjectFinderViewModel>(presenter);
            Pump(() => projects.Projects.Any());
            projects.SelectedProject = projects.Projects.Single();
            var boreholes = PumpUntilShown<BoreholeFinderViewModel>(presenter);
            Pump(() => boreholes.Boreholes.Any(b => b.Borehole.Name == "DH-001"));
            boreholes.SelectedItem = boreholes.Boreholes.Single(b => b.Borehole.Name == "DH-001");
            var mosaic = PumpUntilShown<MosaicViewModel>(presenter);
            Pump(() => mosaic.Boxes.Count == 3 && !mosaic.Loader.IsLoading);
            return mosaic;
        }

        private static string CoreMask(string box) => "imageproduct/box/" + box + "/sensor/10/product/35";

        /// <summary>The box's RGB core mask's qualityAssurance, as its box query answers it.</summary>
        private JToken CoreMaskQuality(string box)
            => GraphQL("{ box(id: \"" + box + "\") { sensors { coreMask { qualityAssurance { completed rejected rejectReason } } } } }")
                ["data"]["box"]["sensors"][0]["coreMask"]["qualityAssurance"];

        private JObject GraphQL(string query)
        {
            var body = new StringContent(JsonConvert.SerializeObject(new { query }), Encoding.UTF8, "application/json");
            return JObject.Parse(Wait(Wait(_client.PostAsync(_web + "GraphQL/", body)).Content.ReadAsStringAsync()));
        }

        /// <summary>The task's result, the main thread's dispatcher running meanwhile (the program posts work to it).</summary>
        private static T Wait<T>(Task<T> task)
        {
            Pump(() => task.IsCompleted);
            return task.Result;
        }
    }
}
