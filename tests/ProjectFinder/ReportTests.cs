/*
 * Checks how a project's reports are fetched, merged, picked into the selected workspace and
 * exported. Start states are built by reducing AppState with actions directly, most of them from
 * WithReports, where P1 is selected and already has Density and Porosity. Tests then run a store
 * over a loopback service whose routes and recorded requests stand in for the service. Selections
 * are checked through ProjectReportsSelectionViewModel and the Graphs string, state merges by
 * reducing alone, and fetches and exports through the recorded requests and the callbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Xunit;
using File = IXTADOR.Shared.Services.Files.DataTransferObjects.File;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The project's reports: fetching them, picking them for the workspace, and asking for combined exports.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Groups the pairs by interval name: Product("Density", ("0.5","B1"), ("1","B1")) gives
        /// Intervals {"0.5": [B1], "1": [B1]}, each with sensor SWIR.
        /// </summary>
        private static ProjectReportProducts Product(string name, params (string interval, string borehole)[] infos) => new ProjectReportProducts
        {
            Name = name,
            Intervals = infos.GroupBy(i => i.interval).ToDictionary(g => g.Key,
                g => (IEnumerable<BoreholeReportInfo>)g.Select(i => new BoreholeReportInfo { BoreholeId = i.borehole, SensorId = Sensor.Swir }).ToList())
        };

        /// <summary>P1 selected, with boreholes B1 and B2 and its report list (Density, Porosity) fetched.</summary>
        private static AppState WithReports()
        {
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1"), Data.Borehole("B2", "P1", "DH-2") }));
            // Selecting P1 gives it the selected workspace that Graphs reads.
            state = AppState.Reduce(state, new SelectProject("P1", "C1"));
            // The keys "17" and "18" are the file type ids that appear in the Graphs strings.
            return AppState.Reduce(state, new FetchProjectReportsSucceeded("P1", new Dictionary<string, ProjectReportProducts>
            {
                ["17"] = Product("Density", ("0.5", "B1"), ("1", "B1")),
                ["18"] = Product("Porosity", ("1", "B1"))
            }, DateTime.Now));
        }

        private static string Graphs(AppState state) =>
            string.Join(", ", state.GetProject("P1").SelectedWorkspace.Graphs.OrderBy(g => g.Order).Select(g => $"{g.FileTypeId}@{g.Interval}#{g.Order}"));

        [Fact]
        public void PickingReportsAddsThemToTheWorkspaceInTurnAndUnpickingRemovesThem()
        {
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(WithReports());
            var selection = new ProjectReportsSelectionViewModel(store.Store);
            selection.OnResume();
            var density = selection.Reports.Single(r => r.OriginalName.StartsWith("Density"));
            var porosity = selection.Reports.Single(r => r.OriginalName.StartsWith("Porosity"));

            density.IsSelected = true;
            porosity.IsSelected = true;
            // Each report is added at its first interval, in the order picked: Density at 0.5 gets
            // order 0, then Porosity at 1 gets order 1.
            store.WaitFor(s => Graphs(s) == "17@0.5#0, 18@1#1", "both reports in the workspace");
            density.IsSelected = false;

            // Removing Density moves Porosity from order 1 to 0.
            store.WaitFor(s => Graphs(s) == "18@1#0", "density removed");
            Assert.Equal(new[] { (porosity, 1) }, selection.VisibleReports.Select(r => (r, r.Order)));
            // An unpicked report stays in the full list and leaves only the visible one.
            Assert.Contains(density, selection.Reports);
        }

        /// <summary>
        /// Interval names are invariant ("0.5"), so a comma-decimal culture reads them alike; a custom
        /// interval's name, not a number, keeps the 0.1 default.
        /// </summary>
        [Fact]
        public void APickedReportKeepsItsIntervalUnderACommaDecimalCulture()
        {
            new Loopback().Register().Dispose();
            // Both the thread's culture and the default culture are saved, so the finally block
            // restores them even when the test fails.
            var (culture, defaultCulture) = (Thread.CurrentThread.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture);
            AppStore store;
            try
            {
                // German uses a comma as its decimal separator, so "0.5" read by the culture would
                // not be 0.5.
                Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                // Replaces the report list with Density at "0.5" and Magnetics at the custom
                // interval "Mine".
                store = AppStore.Finder(AppState.Reduce(WithReports(), new FetchProjectReportsSucceeded("P1", new Dictionary<string, ProjectReportProducts>
                {
                    ["17"] = Product("Density", ("0.5", "B1")),
                    ["20"] = Product("Magnetics", ("Mine", "B1"))
                }, DateTime.Now)));
                var selection = new ProjectReportsSelectionViewModel(store.Store);
                selection.OnResume();

                selection.Reports.Single(r => r.OriginalName.StartsWith("Density")).IsSelected = true;
                selection.Reports.Single(r => r.OriginalName.StartsWith("Magnetics")).IsSelected = true;
                store.WaitFor(s => s.GetProject("P1").SelectedWorkspace.Graphs.Count() == 2, "both reports in the workspace");
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
            }

            // Checked after the cultures are restored: Density keeps 0.5, and Magnetics falls back
            // to 0.1.
            Assert.Equal("17@0.5#0, 20@0.1#1", Graphs(store.State));
        }

        [Fact]
        public void AWorkspacesSavedReportShowsPickedWithoutBeingAddedAgain()
        {
            new Loopback().Register().Dispose();
            var workspace = Workspaces.Workspace("W1", "Logging");
            // The saved workspace already holds graph G1 for file type 17 at interval 1.
            workspace.Graphs.Add(new WorkspaceReport("G1", "17", Sensor.Swir, 1, ReportType.None));
            var store = AppStore.Finder(AppState.Reduce(WithReports(), new FetchWorkspacesSuccess("P1", new[] { workspace }, DateTime.Now)));
            Workspaces.Select(store, workspace);
            store.WaitFor(s => s.GetProject("P1").SelectedWorkspace._id == "W1", "W1 selected");
            var selection = new ProjectReportsSelectionViewModel(store.Store);

            selection.OnResume();
            // Lets the work started by OnResume finish before anything is checked.
            store.Settle();

            var density = selection.VisibleReports.Single();
            // The shown name carries the sensor, the id is the saved graph's, and the interval is
            // the saved one, not the report's first.
            Assert.Equal(("Density (SWIR)", "G1", "1"), (density.Name, density.UniqueId, density.SelectedIntervalName));
            // The saved report is shown as picked without a second add.
            Assert.Empty(store.SeenOf<AddReportToWorkspaceMessage>());
            Assert.Equal("17@1#0", Graphs(store.State));
        }

        /// <summary>A borehole's own report list adds its entries to the project's, under the same report and interval.</summary>
        [Fact]
        public void ABoreholesReportsJoinTheProjectsReportList()
        {
            // B2's own list has Density at 0.5, which already exists, and Magnetics (19) at 2,
            // which is new.
            var reports = new BoreholeReportProductModel
            {
                ReportCategories = new List<ReportCategory> { new ReportCategory { Name = "Physical", Reports = new List<BoreholeReportType>
                {
                    Report("Density", 17, 0.5),
                    Report("Magnetics", 19, 2)
                } } }
            };

            var state = AppState.Reduce(WithReports(), new FetchBoreholeReportsSuccess("B2", reports, DateTime.Now));

            var products = state.GetProject("P1").ProjectReportStatus.ProductDictionary;
            // B2 is appended after B1 under Density's existing 0.5 interval, while the 1 interval
            // is left alone.
            Assert.Equal(new[] { "B1", "B2" }, products["17"].Intervals["0.5"].Select(i => i.BoreholeId));
            Assert.Equal(new[] { "B1" }, products["17"].Intervals["1"].Select(i => i.BoreholeId));
            Assert.Equal("Magnetics", products["19"].Name);
            Assert.Equal(new[] { "B2" }, products["19"].Intervals["2"].Select(i => i.BoreholeId));
        }

        /// <summary>
        /// Builds one interval holding one file group for B2, whose file id is "F" followed by the
        /// file type.
        /// </summary>
        private static BoreholeReportType Report(string name, int fileType, double interval) => new BoreholeReportType
        {
            Name = name,
            Intervals = new List<ReportInterval> { new ReportInterval { Interval = interval, ReportFileGroups = new List<BoreholeReportModel>
            {
                new BoreholeReportModel
                {
                    BoreholeId = "B2", FileGroupId = 5, ReportName = name, Interval = interval,
                    File = new File { FileId = "F" + fileType, FileTypeId = fileType, SensorId = (int)Sensor.Swir }
                }
            } } }
        };

        /// <summary>A borehole that has not fetched its imported report yet doesn't stop the rename of the collection and of the others' reports.</summary>
        [Fact]
        public void RenamingACollectionRenamesItAndTheReportsTheBoreholesHold()
        {
            new Loopback().Register().Dispose();
            var collection = new ExternalReportCollection { _id = "X1", ProjectId = "P1", DisplayName = "Zones" };
            var reports = new[] { new ImportedReport { Id = "r1", Name = "Zones", BoreholeId = "B1" }, new ImportedReport { Id = "r2", Name = "Zones", BoreholeId = "B2" } };
            // Only B2 holds its imported report; B1 hasn't fetched its own.
            var state = AppState.Reduce(WithReports(), new AddImportedReport(new ImportedReport { Id = "r2", Name = "Zones", BoreholeId = "B2" }));
            var store = AppStore.Finder(AppState.Reduce(state, new AddReportsToExternalReportCollection(collection, reports)));

            store.Dispatch(new RenameExternalReportCollection(collection, "Alteration"));

            store.WaitFor(s => s.GetProject("P1").ExternalReportCollections.Single().DisplayName == "Alteration", "the collection renamed");
            // B2's imported report takes the collection's new name.
            Assert.Equal("Alteration", store.State.GetProject("P1").Boreholes["B2"].Reports.ImportedReports.Single().Name);
        }

        [Fact]
        public void AReportFetchIsNotStartedWhileOneIsRunning()
        {
            using (var service = new Loopback().Register())
            {
                // A fetch is already marked as running for P1.
                var store = AppStore.Finder(AppState.Reduce(WithReports(), new FetchProjectReportsStarted("P1")));

                store.Dispatch(Mitatix.App.Common.Components.ActionsCreator.LoadProjectReports("P1"));
                store.Settle();

                // The loopback saw no request.
                Assert.Empty(service.Paths);
                // The fetch action is still dispatched once, but it starts no request.
                Assert.Single(store.SeenOf<FetchProjectReports>());
            }
        }

        [Fact]
        public void AFailedReportFetchEndsWithItsError()
        {
            using (var service = new Loopback().Register())
            {
                // The reports route answers 403.
                service.Route("GET /boreholemetadata/v1/project/P1/reports", "{\"title\":\"Forbidden\"}", 403);
                var store = AppStore.Finder(WithReports());

                store.Dispatch(Mitatix.App.Common.Components.ActionsCreator.LoadProjectReports("P1"));

                store.WaitFor(s => s.GetProject("P1").ProjectReportStatus.ErrorMessage != null, "the error");
                Assert.False(store.State.GetProject("P1").ProjectReportStatus.IsFetching);
                // The failed fetch keeps the report list already loaded.
                Assert.Equal("Density", store.State.GetProject("P1").ProjectReportStatus.ProductDictionary["17"].Name);
            }
        }

        /// <summary>Combined exports are asked of the service; the callback gets null, or the failure.</summary>
        [Theory]
        [InlineData("report", 200, "POST /boreholemetadata/v1/export/project/P1/generateReport", "\"FileTypeId\":\"17\",\"IntervalName\":\"0.5\",\"Sensor\":2")]
        [InlineData("annotation", 200, "POST /boreholemetadata/v1/export/project/P1/generateAnnotationGroupReport", "\"AnnotationGroupId\":\"A1\"")]
        [InlineData("report", 403, "POST /boreholemetadata/v1/export/project/P1/generateReport", "\"FileTypeId\":\"17\"")]
        public void ACombinedExportIsRequestedAndItsOutcomeReported(string kind, int status, string request, string body)
        {
            using (var service = new Loopback().Register())
            {
                // The export route answers with the status under test.
                service.Route(request, "{}", status);
                var store = AppStore.Finder(WithReports());
                Exception outcome = null;
                // The callback signals this event, so the test can wait for it across threads.
                var called = new System.Threading.ManualResetEventSlim();
                Action<Exception> callback = e => { outcome = e; called.Set(); };

                store.Dispatch(kind == "report"
                    ? (Mitatix.App.Common.Redux.Message)new GenerateProjectReportAction("P1", "17", "0.5", Sensor.Swir, callback)
                    : new GenerateProjectAnnotationAction("P1", "A1", callback));

                Assert.True(called.Wait(TimeSpan.FromSeconds(15)));
                // The callback gets null on 200 and an exception on 403.
                Assert.Equal(status == 200, outcome == null);
                // The single request recorded: Item1 is the method and path, and Item3 is the body
                // checked against the expected fragment.
                var sent = service.Requests.Single();
                Assert.Equal(request, sent.Item1);
                Assert.Contains(body, sent.Item3);
            }
        }
    }
}
