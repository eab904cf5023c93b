using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AutoMapper;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Clipboard;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.BoundaryData.Providers;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.MIddlewares;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;
using MicroServices;
using Mitatix.Tests.Start;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;
using File = IXTADOR.Shared.Services.Files.DataTransferObjects.File;
using ProjectPermissionSet = IXTADOR.Shared.Services.ClientResources.DataTransferObjects.ProjectPermissionSet;

namespace Mitatix.Tests.Mosaic
{
    public class ReportTests
    {
        /// <summary>
        /// A borehole's report panel as MitatixMvxApp registers what its report view models need;
        /// report files come from the given files, when any, and dialogs go to the given presenter.
        /// </summary>
        private static BoreholeItemsContainerViewModel ReportPanel(MosaicStore store, IFileGroupFileRetriever files = null,
            MvxViewPresenter presenter = null)
        {
            var loader = new MvxViewModelLoader();
            Mvx.LazyConstructAndRegisterSingleton<IStore<AppState>>(() => store.Store);
            Mvx.LazyConstructAndRegisterSingleton<IMvxViewModelLoader>(() => loader);
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(loader, presenter ?? new MvxViewPresenter()));
            Mvx.LazyConstructAndRegisterSingleton<ICsvReportRetriever>(() => new CsvReportRetriever(files));
            Mvx.LazyConstructAndRegisterSingleton<IDepthReportRetriever, CsvToDepthReportRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IMineralColorResolverFactory, MineralColorResolverFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IReportExporter>(() =>
                new ReportExporter(Mvx.Resolve<ICsvReportRetriever>(), Mvx.Resolve<IMvxFileStore>(), null, null, store.Store));
            Mvx.LazyConstructAndRegisterSingleton<IReportViewModelFactory, ReportViewModelFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IBoundaryDataProviderFactory, DefaultBoundaryDataProviderFactory>();
            return new BoreholeItemsContainerViewModel(store.Store, loader, new MvxMessengerHub());
        }

        /// <summary>A report of the borehole, as the report list gives it, whose file is "f1".</summary>
        private static BoreholeReportModel Report(ReportType type) => new BoreholeReportModel
        {
            ProjectId = ProjectId, BoreholeId = BoreholeId, FileGroupId = 7, ReportName = "Minerals", AliasName = "Minerals",
            ReportType = type, Interval = 0.5,
            File = new File { FileId = "f1", FileTypeId = 391, SensorId = (int)IXTADOR.Shared.Services.Sensor.Swir, SensorTitle = "SWIR" },
        };

        private static IBoreholeItem Open(BoreholeReportModel report) =>
            Mvx.Resolve<IReportViewModelFactory>().GetViewModelForReport(report, null, new[] { report });

        /// <summary>
        /// A mineral or spectral report added to the open panel downloads its file as a job; once
        /// the job is done it shows its series over the depths they cover, is no longer loading,
        /// and keeps the window the user zooms to; a model without an interval takes its series'.
        /// </summary>
        [Theory]
        [InlineData(ReportType.MultiSeriesSelection, 0.5)]
        [InlineData(ReportType.SingleSeriesSelection, 0.5)]
        [InlineData(ReportType.MultiSeriesSelection, null)]
        public void AnAddedReportDownloadsItsFileAndShowsItsDepths(ReportType type, double? interval)
        {
            var jobs = new RecordingJobManager();
            var state = With(Borehole()).Navigated();
            state.Projects.ProjectsById[ProjectId].SelectedWorkspace = WorkspaceDTO.EmptyWorkspace;
            var store = new MosaicStore(state, new JobSchedulingMiddleware(jobs));
            var panel = ReportPanel(store, new ReportFiles("Depth,Kaolin,Illite\n0.25,30,10\n0.75,20,15\n1.25,10,20\n"));
            panel.OnResume();
            var model = Report(type);
            model.Interval = interval;
            var report = (BaseReportViewModel)Open(model);

            panel.AddItem(report);
            store.Scheduler.Run();
            ((Job)Assert.Single(jobs.Jobs)).RunActivity(CancellationToken.None).Wait();
            store.PumpUntil(() => report.DataLoaded);

            Assert.Equal(new[] { "Kaolin", "Illite" }, report.DepthReport.Series.Select(x => x.Name));
            Assert.Equal((0.25, 1.25, true, false), (report.StartDepth, report.EndDepth, report.HasResults, report.IsLoading));

            // A window the user zooms to stays through the store's next updates.
            report.ChangeVisibleDepth(0.5, 1);
            panel.UserChangedVisibleDepth(report);
            report.ShowReportSettings.Execute(null);
            store.PumpUntil(() => report.VisibleStartDepth != 0.5, 2);
            Assert.Equal((0.5, 1d, false), (report.VisibleStartDepth, report.VisibleEndDepth, report.IsLoading));
        }

        /// <summary>
        /// A spectral report of a project where no workspace is selected goes on showing its series
        /// through the store's updates once its file is read.
        /// </summary>
        [Fact]
        public void ASpectralReportShowsItsSeriesWhereNoWorkspaceIsSelected()
        {
            var jobs = new RecordingJobManager();
            var store = new MosaicStore(With(Borehole()).Navigated(), new JobSchedulingMiddleware(jobs));
            var panel = ReportPanel(store, new ReportFiles("Depth,Kaolin,Illite\n0.25,30,10\n0.75,20,15\n"));
            panel.OnResume();
            var report = (BaseReportViewModel)Open(Report(ReportType.SingleSeriesSelection));

            panel.AddItem(report);
            store.Scheduler.Run();
            ((Job)Assert.Single(jobs.Jobs)).RunActivity(CancellationToken.None).Wait();
            store.PumpUntil(() => report.DataLoaded);
            report.ShowReportSettings.Execute(null);
            store.PumpUntil(() => false, 2);

            Assert.Equal((true, "Illite"), (report.HasResults, report.SelectedSeries?.Name));
        }

        /// <summary>
        /// The report panel, open on the borehole before its project's permissions or annotations
        /// are all loaded, offers the borehole's boundary report, also as a background, once the
        /// borehole's reports arrive, and tells its view that it has backgrounds to show.
        /// </summary>
        [Theory]
        [InlineData("nothing")]
        [InlineData("permissions")]
        [InlineData("instances")]
        [InlineData("definitions")]
        public void TheReportPanelOffersABoreholesReportsBeforeItsProjectsAnnotationsAreLoaded(string loaded)
        {
            var state = With(Borehole()).Navigated();
            if (loaded != "nothing")
                state.Projects.ProjectsById[ProjectId].PermissionSet = new ProjectPermissionSet { CanAnnotate = true };
            if (loaded == "instances" || loaded == "definitions")
                state.AnnotationState.ProjectAnnotationStates[ProjectId] = new ProjectAnnotationState
                {
                    // Definitions not loaded yet, or loaded while the group's instance on the borehole is not.
                    AnnotationGroupDefinitions = loaded == "instances" ? null : new[]
                    {
                        new IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects.AnnotationGroupDefinition { _id = "g1", Name = "Lithology" }
                    },
                    BoreholeAnnotationStates = { [BoreholeId] = new BoreholeAnnotationState { AnnotationGroupInstanceStates = { ["g1"] = new AnnotationGroupInstanceState() } } },
                };
            var store = new MosaicStore(state);
            ReportPanel(store);
            var panel = (ReportConfigurationViewModel)Mvx.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest<ReportConfigurationViewModel>(), null);
            panel.OnResume();
            var changed = new List<string>();
            panel.PropertyChanged += (o, e) => changed.Add(e.PropertyName);

            store.Dispatch(new FetchBoreholeReportsSuccess(BoreholeId, new BoreholeReportProductModel { ReportCategories = new List<ReportCategory>
            {
                new ReportCategory { Reports = new List<BoreholeReportType> { new BoreholeReportType
                {
                    Name = "Weathering",
                    Intervals = new List<ReportInterval> { new ReportInterval { Interval = 0.5, ReportFileGroups = new List<BoreholeReportModel> { Report(ReportType.Boundary) } } }
                } } }
            } }, DateTime.Now));
            store.PumpUntil(() => panel.AddableItems.Any());

            Assert.Equal("Weathering", Assert.Single(panel.AddableItems).Name);
            Assert.Contains(panel.AvailableBackgroundReports, x => x.Title == "Weathering");
            Assert.True(panel.HasBackgroundReports);
            Assert.Contains(nameof(panel.HasBackgroundReports), changed);
        }

        /// <summary>
        /// A chip report whose rows are not in depth order shows each row's value over that row's
        /// own interval.
        /// </summary>
        [Fact]
        public void AChipReportsValuesStayOnTheirOwnRowsIntervals()
        {
            var jobs = new RecordingJobManager();
            var state = With(Borehole()).Navigated();
            state.Projects.ProjectsById[ProjectId].SelectedWorkspace = WorkspaceDTO.EmptyWorkspace;
            var store = new MosaicStore(state, new JobSchedulingMiddleware(jobs));
            var panel = ReportPanel(store, new ReportFiles("FromDepth,ToDepth,Kaolin\n1,2,10\n0,1,30\n"));
            panel.OnResume();
            var report = (BaseReportViewModel)Open(Report(ReportType.MultiSeriesSelection));

            panel.AddItem(report);
            store.Scheduler.Run();
            ((Job)Assert.Single(jobs.Jobs)).RunActivity(CancellationToken.None).Wait();
            store.PumpUntil(() => report.DataLoaded);

            var chips = Assert.Single(report.DepthReport.Series).ChipReportItems;
            Assert.Equal(new[] { "0-1 30", "1-2 10" }, chips.OrderBy(x => x.FromDepth).Select(x => $"{x.FromDepth}-{x.ToDepth} {x.Value}"));
        }

        /// <summary>A report's settings command opens the settings panel on that report.</summary>
        [Fact]
        public void AReportsSettingsOpenOnIt()
        {
            var store = new MosaicStore(With(Borehole()).Navigated());
            ReportPanel(store);
            var report = (BaseReportViewModel)Open(Report(ReportType.MultiSeriesSelection));

            report.ShowReportSettings.Execute(null);
            store.Scheduler.Run();

            Assert.Same(report, store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].Reports.ShowReportSettings.Object);
        }

        /// <summary>A report panel opened again stays the current one once the panel it replaced is collected.</summary>
        [Fact]
        public void AReopenedReportPanelStaysCurrentAfterTheOldOneIsCollected()
        {
            ReportPanel(new MosaicStore(With(Borehole()).Navigated()));
            Func<ReportConfigurationViewModel> open = () => (ReportConfigurationViewModel)Mvx.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest<ReportConfigurationViewModel>(), null);
            open();
            var panel = open();

            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.Same(panel, ReportConfigurationViewModel.GetCurrent());
        }

        /// <summary>
        /// The borehole with its boundary report (two zones) downloaded, a report panel as the
        /// program's, and the report as a boundary provider's config names it.
        /// </summary>
        private static MosaicStore WithBoundaryReport(out BoundaryViewConfig config, params IMiddleware<AppState>[] middlewares)
        {
            var report = Report(ReportType.Boundary);
            var borehole = Borehole();
            borehole.Reports.Categories = new[] { new ReportCategory { Reports = new List<BoreholeReportType> { new BoreholeReportType
            {
                Intervals = new List<ReportInterval> { new ReportInterval { Interval = 0.5, ReportFileGroups = new List<BoreholeReportModel> { report } } }
            } } } };
            borehole.Reports.DownloadStatuses["f1"] = new ReportFileStatus { Downloaded = true };
            var store = new MosaicStore(With(borehole).Navigated(), middlewares);
            ReportPanel(store, new ReportFiles("FromDepth,ToDepth,Oxide,Fresh\n0,1.5,1,0\n1.5,3,0,1\n"));
            config = new BoundaryViewConfig
            {
                Title = "Weathering", ProviderId = "391", ProviderType = BoundaryDataProviders.BoundaryReport, Sensor = IXTADOR.Shared.Services.Sensor.Swir,
                ProviderProps = new Dictionary<string, object> { ["importedReport"] = false },
            };
            return store;
        }

        /// <summary>
        /// A boundary report's data, refreshed on the program's main thread (whose synchronization
        /// context posts to its dispatcher, as the start installs it), is there when the refresh returns.
        /// </summary>
        [Fact]
        public void ABoundaryReportsDataIsReadOnTheMainThread()
        {
            var store = WithBoundaryReport(out var config);
            var provider = new BoundaryReportDataProvider(store.Store, config, ProjectId, BoreholeId);

            var main = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(Dispatcher.CurrentDispatcher));
                provider.Refresh();
            }) { IsBackground = true };
            main.Start();

            Assert.True(main.Join(TimeSpan.FromSeconds(10)), "the refresh returns");
            Assert.Equal(new[] { "Oxide 0-1.5", "Fresh 1.5-3" }, provider.Boundaries.Select(x => $"{x.Title} {x.From}-{x.To}"));
        }

        /// <summary>
        /// A boundary report added to the panel before its project's annotations are loaded shows
        /// its zones.
        /// </summary>
        [Fact]
        public void ABoundaryReportShowsItsZonesBeforeItsProjectsAnnotationsAreLoaded()
        {
            var store = WithBoundaryReport(out var config);
            var panel = new BoreholeItemsContainerViewModel(store.Store, Mvx.Resolve<IMvxViewModelLoader>(), new MvxMessengerHub());
            panel.OnResume();
            var report = Mvx.Resolve<IReportViewModelFactory>().BoundaryDataReportViewModel(config, BoreholeId);

            panel.AddItem(report);
            store.PumpUntil(() => report.Boundaries.Count == 2, 5);

            Assert.Equal(new[] { "Oxide", "Fresh" }, report.Boundaries.Select(x => x.Title));
        }

        /// <summary>
        /// The project export's boundary export writes the boundaries of its project's boreholes
        /// while a borehole of another project is open.
        /// </summary>
        [Fact]
        public async Task AProjectsBoundaryReportIsExportedWhileAnotherProjectIsOpen()
        {
            var store = WithBoundaryReport(out var config);
            store.State.Projects.ProjectsById[ProjectId].Name = "Site A";
            store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].Name = "BH1";
            store.State.NavigationState = new NavigationState(null, "p2", "b2");
            var exports = Path.Combine(Path.GetTempPath(), "mitatix-exports-" + Guid.NewGuid().ToString("N"));
            var exporter = new ReportExporter(Mvx.Resolve<ICsvReportRetriever>(), Mvx.Resolve<IMvxFileStore>(),
                new Common.Shell.TestEnvironment(exports), null, store.Store);

            await exporter.Export(ProjectId, new[] { BoreholeId }, config);

            var file = Assert.Single(Directory.GetFiles(Path.Combine(exports, "Site A", "Weathering")));
            Assert.Contains("BH1,0,1.5,Oxide", System.IO.File.ReadAllText(file));
        }

        /// <summary>
        /// A boundary report copied into a new log category (its editable copy) saves a boundary
        /// report group with a definition per zone title, in the zone's colour, and the zones.
        /// </summary>
        [Fact]
        public void ABoundaryReportIsCopiedIntoANewLogCategory()
        {
            using (var service = new Loopback())
            {
                var store = WithBoundaryReport(out var config, new AsyncMiddleware<AppState>());
                Mvx.LazyConstructAndRegisterSingleton<IBoreholeMetadataService>(() => new Service(service.Client()));
                service.Route("POST /boreholemetadata/v1/annotation/project/p1/annotationgroups",
                    "{\"_id\":\"g1\",\"projectId\":\"p1\",\"annotationDefinitions\":[{\"_id\":\"d1\",\"name\":\"Oxide\"},{\"_id\":\"d2\",\"name\":\"Fresh\"}]}");
                service.Route("POST /boreholemetadata/v1/annotation/project/p1/borehole/b1/annotationgroups", "{\"projectId\":\"p1\",\"boreholeId\":\"b1\",\"annotationGroupId\":\"g1\",\"annotations\":[]}");
                var copied = false;

                store.Dispatch(new CopyBoundaryDataAction(config, "Boundary Report", null, "Weathering copy", ProjectId, BoreholeId, () => copied = true, e => throw e));
                store.PumpUntil(() => copied, 15);

                var bodies = service.Requests.Where(r => r.Item1.StartsWith("POST")).Select(r => JObject.Parse(r.Item3)).ToList();
                Assert.Equal(2, bodies.Count);
                Assert.Equal(("Weathering copy", true), ((string)bodies[0]["Name"], (bool)bodies[0]["IsReportGroup"]));
                Assert.Equal(new[] { "Oxide 0,255,165", "Fresh 255,0,0" }, bodies[0]["AnnotationDefinitions"].Select(d => $"{d["Name"]} {d["Colour"]["R"]},{d["Colour"]["G"]},{d["Colour"]["B"]}"));
                Assert.Equal(new[] { "d1 0-1.5", "d2 1.5-3" }, bodies[1]["Annotations"].Select(a => $"{a["DefinitionId"]} {a["StartDepth"]}-{a["EndDepth"]}"));
            }
        }

        /// <summary>
        /// From the start over the stand-in and its data: DH-001's weathering report, copied by its
        /// edit command into a new log, makes the report panel offer that log's unpublished zones.
        /// </summary>
        [Fact]
        public void ABoundaryReportCopiedIntoANewLogIsOfferedInThePanel()
        {
            OnDh001sReportPanel("copy", (presenter, mosaic, panel) =>
            {
                var copy = OpenWeatheringsCopyDialog(presenter, mosaic, panel);
                copy.Name = "Weathering log";
                copy.CopyCommand.Execute(null);
                StartTests.Pump(() => presenter.Closed.Contains(copy) && panel.AddableItems.Any(a => a.Name == "Weathering log (unpublished)"));

                Assert.Contains(panel.AddableItems, a => a.Name == "Weathering log (unpublished)" && a.ReportType == ReportType.AnnotationBoundary);
            });
        }

        /// <summary>
        /// From the start over the stand-in and its data: DH-001's weathering report copied into its
        /// published "Lithology" log leaves the panel offering the published log beside the copy.
        /// </summary>
        [Fact]
        public void ABoundaryReportCopiedIntoAPublishedLogKeepsItOfferedInThePanel()
        {
            OnDh001sReportPanel("copy-published", (presenter, mosaic, panel) =>
            {
                var copy = OpenWeatheringsCopyDialog(presenter, mosaic, panel);


                copy.TargetGroup = copy.TargetableGroups.Single(g => g.Name == "Lithology");
                copy.CopyCommand.Execute(null);
                StartTests.Pump(() => presenter.Closed.Contains(copy) && panel.AddableItems.Any(a => a.Name == "Lithology (unpublished)"));

                Assert.Contains(panel.AddableItems, a => a.Name == "Lithology" && a.ReportType == ReportType.AnnotationBoundary);
            });
        }

        /// <summary>Opens DH-001's weathering report from the panel, asks to edit it and accepts: the copy dialog it opens.</summary>
        private static CopyBoundaryDataViewModel OpenWeatheringsCopyDialog(MvxViewPresenter presenter, MosaicViewModel mosaic, ReportConfigurationViewModel panel)
        {
            panel.AddableItems.Single(a => a.ReportType == ReportType.Boundary && a.AliasName == "Weathering").AddCommand.Execute(null);
            BoundaryReportViewModel report = null;
            StartTests.Pump(() => (report = mosaic.BoreholeItemsContainer.BoundaryItems.OfType<BoundaryReportViewModel>().FirstOrDefault())?.DataLoaded == true);
            report.EditCommand.Execute(null);
            StartTests.Pump(() => presenter.Hints.OfType<MvxDialogHint>().Any(h => h.ViewModelToPresent is ConfirmDialogViewModel));
            ((ConfirmDialogViewModel)presenter.Hints.OfType<MvxDialogHint>().Last().ViewModelToPresent).AcceptCommand.Execute(null);
            CopyBoundaryDataViewModel copy = null;
            StartTests.Pump(() => (copy = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<CopyBoundaryDataViewModel>().FirstOrDefault()) != null);
            return copy;
        }

        /// <summary>
        /// In a project whose permission set allows annotating, a boundary report in the open panel
        /// offers its editable copy: the edit command asks, and on yes opens the copy dialog.
        /// </summary>
        [Fact]
        public void ABoundaryReportOffersAnEditableCopyWhereTheProjectAllowsAnnotating()
        {
            var presenter = new MvxViewPresenter();
            var state = With(Borehole()).Navigated();
            state.Projects.ProjectsById[ProjectId].PermissionSet = new ProjectPermissionSet { CanAnnotate = true };
            var store = new MosaicStore(state);
            var panel = ReportPanel(store, presenter: presenter);
            panel.OnResume();
            var report = (BoundaryReportViewModel)Open(Report(ReportType.Boundary));

            panel.AddItem(report);
            store.Scheduler.Run();
            report.EditCommand.Execute(null);
            ((ConfirmDialogViewModel)((MvxDialogHint)Assert.Single(presenter.Hints)).ViewModelToPresent).AcceptCommand.Execute(null);

            Assert.IsType<CopyBoundaryDataViewModel>(((MvxDialogHint)presenter.Hints.Last()).ViewModelToPresent);
        }

        /// <summary>
        /// A clustered core log (the cluster wizard's depth intervals per class, kept as an imported
        /// report) opens in the report panel as a boundary report showing its zones, as it does
        /// from display options.
        /// </summary>
        [Fact]
        public void AClusteredCoreLogOpensShowingItsZones()
        {
            var store = new MosaicStore(With(Borehole()).Navigated());
            var panel = ReportPanel(store);
            panel.OnResume();
            var imported = new ImportedReport { Id = "c1", Name = "Clusters", ProjectId = ProjectId, BoreholeId = BoreholeId, Type = ReportType.ClusteredCoreLog };
            Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("Mitatix/ImportedReports/");
            Mvx.Resolve<IMvxFileStore>().WriteFile(imported.Path, new ClusterReportCreatorWizardContext
            {
                Boundaries = new List<BoundaryDisplay>
                {
                    new BoundaryDisplay(0, 1.5) { Title = "class01", BackgroundColour = new SimpleColour(255, 128, 0) },
                    new BoundaryDisplay(1.5, 3) { Title = "class02", BackgroundColour = new SimpleColour(0, 0, 255) },
                },
            }.GetReportData());
            var report = (BoundaryReportViewModel)Mvx.Resolve<IReportViewModelFactory>().GetViewModelForReport(null, imported);

            panel.AddItem(report);
            store.PumpUntil(() => report.DataLoaded);

            Assert.Equal(new[] { "class01 0-1.5", "class02 1.5-3" }, report.Boundaries.Select(x => $"{x.Title} {x.From}-{x.To}"));
            Assert.IsType<BoundaryReportViewModel>(Mvx.Resolve<IReportViewModelFactory>().GetViewModelForReport(
                new ReportDisplayOptions { Type = ReportType.ClusteredCoreLog, Key = new BoreholeReportInfo { FileId = "f1" } }));
        }

        /// <summary>A new RGB plot opens its settings wizard for the project being viewed, which stays open.</summary>
        [Fact]
        public void ANewRgbPlotOpensItsSettingsForTheProject()
        {
            Mapper.Reset();
            Mapper.Initialize(cfg => cfg.CreateMissingTypeMaps = true);
            var presenter = new MvxViewPresenter();
            var store = new MosaicStore(With(Borehole()).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"));
            var panel = ReportPanel(store, presenter: presenter);
            panel.OnResume();
            var spectral = (SciSpectralReportViewModel)Mvx.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest<SciSpectralReportViewModel>(), null);

            spectral.ShowCreateRGBReportDialogCommand.Execute(null);
            store.PumpUntil(() => presenter.Hints.Any());

            var wizard = Assert.IsType<ThreeBandReportWizardDialogViewModel>(((MvxDialogHint)Assert.Single(presenter.Hints)).ViewModelToPresent);
            Assert.Equal((ProjectId, BoreholeId), (wizard.ProjectId, wizard.BoreholeId));
            Assert.DoesNotContain(wizard, presenter.Closed);
        }

        /// <summary>
        /// Picking a borehole and a report in the project's report list gives the borehole a column
        /// holding the report, with the borehole's own zone report.
        /// </summary>
        [Fact]
        public void APickedProjectReportGetsAColumnForItsBorehole()
        {
            var borehole = Borehole();
            borehole.Name = "DH-1";
            var state = With(borehole).Navigated(null, editing: NavigationState.EditingState.ProjectExploration);
            var project = state.Projects.ProjectsById[ProjectId];
            (project.Name, project.Selected, project.SelectedWorkspace) = ("Alpha", true, WorkspaceDTO.EmptyWorkspace);
            var store = new MosaicStore(state);
            ReportPanel(store);
            // What the report list's navigation bar needs.
            Mvx.LazyConstructAndRegisterSingleton<IClipboardService>(() => new FileClipboardService(Path.GetTempFileName()));
            Mvx.LazyConstructAndRegisterSingleton<ICredentialStore>(() => new Loopback.Credentials());
            store.Dispatch(new FetchProjectReportsSucceeded(ProjectId, new Dictionary<string, ProjectReportProducts>
            {
                ["391"] = new ProjectReportProducts
                {
                    Name = "Minerals", ReportType = ReportType.MultiSeriesSelection,
                    Intervals = new Dictionary<string, IEnumerable<BoreholeReportInfo>>
                    {
                        ["0.5"] = new[] { new BoreholeReportInfo { BoreholeId = BoreholeId, SensorId = IXTADOR.Shared.Services.Sensor.Swir, FileId = "f1", FileGroupId = "7" } }
                    }
                }
            }, DateTime.Now));
            var reports = (ProjectReportsViewModel)Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(new MvxViewModelRequest<ProjectReportsViewModel>(), null);
            reports.OnResume();
            var panels = reports.SidePanel.ActiveViews.Select(x => x.ViewModel).ToList();

            panels.OfType<ProjectReportsBoreholeSelectionViewModel>().Single().Boreholes.Single().IsSelected = true;
            panels.OfType<ProjectReportsSelectionViewModel>().Single().Reports.Single().IsSelected = true;

            var column = Assert.Single(reports.Items);
            Assert.Equal((BoreholeId, BoreholeId), (column.BoreholeId, column.ZoneReportViewModel?.BoreholeId));
            Assert.IsType<SciMineralReportViewModel>(Assert.Single(column.Items));
        }

        /// <summary>
        /// With the boreholes aligned at their tops (or, with no zone, their datums), a depth hovered on one borehole is marked on
        /// another at the same distance below its own top.
        /// </summary>
        [Fact]
        public void AHoveredDepthIsMarkedBelowEachBoreholesOwnTop()
        {
            var store = new MosaicStore(With(Borehole()).Navigated());
            ReportPanel(store);
            Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("Mitatix/ImportedReports/");
            Func<string, int, BoreholeReportHolder> column = (id, top) =>
            {
                var imported = new ImportedReport { Id = id, Name = "Zones", ProjectId = ProjectId, BoreholeId = id, Type = ReportType.ClusteredCoreLog };
                Mvx.Resolve<IMvxFileStore>().WriteFile(imported.Path, $"FromDepth,ToDepth,Lithology,Colour\n{top},{top + 10},A,#FF8000");
                var report = (BoundaryReportViewModel)Mvx.Resolve<IReportViewModelFactory>().GetViewModelForReport(null, imported);
                report.UpdateAsync(store.State).Wait();
                var holder = new BoreholeReportHolder(null, ProjectId, id, id);
                holder.AddItem(report, id);
                return holder;
            };
            var columns = new[] { column("h1", 0), column("h2", 100) };
            foreach (var strategy in new IDepthAlignmentStrategy[] { new BoreholeStartAlignedStategy(), new ZoneAlignedStrategy() })
            {
                strategy.Reset(columns);

                strategy.SetHoverDepth("h1", 5, columns);

                Assert.Equal(new[] { 0.5, 0.5 }, columns.Select(x => x.DepthIndicatorPercentage));
            }
        }

        /// <summary>Serves every report file with the same CSV text, found off the caller's thread as a download's is.</summary>
        private sealed class ReportFiles : IFileGroupFileRetriever, IFile
        {
            private readonly string _csv;
            public ReportFiles(string csv) => _csv = csv;
            public Task<IFile> GetFile(IFileKey fileKey) => Task.Run<IFile>(() => this);
            public DateTime? DateModified => null;
            public Task<Stream> ReadAsStream(CancellationToken cancellationToken) => throw new NotSupportedException();
            public Task<string> ReadAsString(CancellationToken cancellationToken = default) => Task.FromResult(_csv);
            public Task<string> Path(CancellationToken cancellationToken = default) => Task.FromResult("f1.csv");
        }

        [Fact]
        public void ImportedReportsJoinTheOpenReportPanel()
        {
            var store = new MosaicStore(With(Borehole()).Navigated(), new ReportMiddleware());
            var panel = ReportPanel(store);

            store.Dispatch(new AddExternalReportToBoreholeItems(new ExternalReportCollection { ProjectId = ProjectId },
                new[] { new ImportedReport { Id = "r1", Name = "Zones", BoreholeId = BoreholeId, Type = ReportType.Boundary } }));

            var report = Assert.IsType<BoundaryReportViewModel>(Assert.Single(panel.BoundaryItems));
            Assert.Equal("Zones", report.Title);
        }

        /// <summary>
        /// The RGB plot command of a spectral report adds a new three-band report for the borehole
        /// to the panel, as MitatixMvxApp's mapper is set up.
        /// </summary>
        [Fact]
        public void TheRgbPlotCommandAddsAThreeBandReport()
        {
            Mapper.Reset();
            Mapper.Initialize(cfg => cfg.CreateMissingTypeMaps = true);
            var store = new MosaicStore(With(Borehole()).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"));
            var panel = ReportPanel(store);
            var spectral = (SciSpectralReportViewModel)Mvx.Resolve<IMvxViewModelLoader>()
                .LoadViewModel(new MvxViewModelRequest<SciSpectralReportViewModel>(), null);

            spectral.ShowCreateRGBReportDialogCommand.Execute(null);
            store.Scheduler.Run();

            var plot = Assert.IsType<ThreeBandReportViewModel>(Assert.Single(panel.BoundaryItems));
            Assert.Equal("RGB Plot", plot.Title);
            Assert.Equal(BoreholeId, plot.BoreholeId);
            Assert.Same(panel, plot.Delegate);
        }

        /// <summary>
        /// The RGB wizard's settings open only for a named RGB collection: a private one, or a
        /// shared one that already holds a three-band construction.
        /// </summary>
        [Theory]
        [InlineData(ReportType.ThreeBand, "", "RGB", false, true)]
        [InlineData(ReportType.ThreeBand, "", " ", false, false)]
        [InlineData(ReportType.ThreeBand, "77", "RGB", false, false)]
        [InlineData(ReportType.ThreeBand, "77", "RGB", true, true)]
        [InlineData(ReportType.Boundary, "", "RGB", false, false)]
        public void RgbSettingsOpenOnlyForANamedRgbCollection(ReportType type, string fileTypeId, string name, bool hasConstruction, bool expected)
        {
            var context = new ThreeBandReportWizardContext
            {
                ExternalReportCollection = new ExternalReportCollection
                {
                    _id = "c1", ReportType = type, FileTypeId = fileTypeId, DisplayName = name,
                    Construction = hasConstruction ? new ThreeBandReportConstruction() : null,
                },
            };

            Assert.Equal(expected, context.CanActivateSettings());
        }

        [Fact]
        public void AnRgbReportIsWrittenAsOneRowPerBoundary()
        {
            var context = new ThreeBandReportWizardContext
            {
                Boundaries = new List<BoundaryDisplay>
                {
                    new BoundaryDisplay(1.5, 2) { Title = "A", BackgroundColour = new SimpleColour(255, 128, 0) },
                    new BoundaryDisplay(2, 2.25) { Title = "B", BackgroundColour = new SimpleColour(0, 0, 255) },
                },
            };

            var lines = context.GetReportData().Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(new[] { "FromDepth,ToDepth,Lithology,Colour", "1.5,2,A,#FF8000", "2,2.25,B,#0000FF" }, lines);
        }

        /// <summary>
        /// From the start over the stand-in and its data: an RGB report that its wizard saves for
        /// DH-001 (from the mineral report's bands), opened from the report panel, shows the
        /// wizard's zones in their colours.
        /// </summary>
        [Fact]
        public void AnRgbReportSavedByItsWizardOpensShowingItsZones()
        {
            OnDh001sReportPanel("rgb", (presenter, mosaic, panel) =>
            {
                panel.AddableItems.Single(a => a.ReportType == ReportType.MultiSeriesSelection).AddCommand.Execute(null);
                SciMineralReportViewModel minerals = null;
                StartTests.Pump(() => (minerals = mosaic.BoreholeItemsContainer.Items.OfType<SciMineralReportViewModel>().FirstOrDefault())?.DataLoaded == true);

                // The wizard's steps as a user takes them: a name, the bands' zones, a report for the borehole.
                minerals.ShowCreateRGBReportDialogCommand.Execute(null);
                ThreeBandReportWizardDialogViewModel wizard = null;
                StartTests.Pump(() => (wizard = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<ThreeBandReportWizardDialogViewModel>().FirstOrDefault())?.SelectedStep != null);
                var information = (ThreeBandReportInformationViewModel)wizard.StepsSource[0];
                var settings = (ThreeBandReportSettingsDialogViewModel)wizard.StepsSource[1];
                var generation = (ThreeBandReportGenerationDialogViewModel)wizard.StepsSource[2];
                (information.ReportName, information.ReportDescription) = ("RGB zones", "Zones of the bands");
                information.HandleNext(() => wizard.SelectedStep = settings);
                StartTests.Pump(() => settings.HasBoundaries);
                settings.HandleNext(() => wizard.SelectedStep = generation);
                generation.CreateBoundaryReportCommand.Execute(null);
                StartTests.Pump(() => presenter.Closed.Contains(wizard) && panel.AddableItems.Any(a => a.ReportType == ReportType.ThreeBand));

                panel.AddableItems.Single(a => a.ReportType == ReportType.ThreeBand).AddCommand.Execute(null);
                ThreeBandReportViewModel report = null;
                StartTests.Pump(() => (report = mosaic.BoreholeItemsContainer.BoundaryItems.OfType<ThreeBandReportViewModel>().FirstOrDefault(x => x.ImportedReport != null))?.DataLoaded == true);
                // The panel goes on changing with the report in it.
                panel.AddableItems.Single(a => a.ReportType == ReportType.SingleSeriesSelection).AddCommand.Execute(null);
                StartTests.Pump(() => mosaic.BoreholeItemsContainer.Items.OfType<SciSpectralReportViewModel>().FirstOrDefault()?.DataLoaded == true);

                Func<IEnumerable<BoundaryDisplay>, IEnumerable<string>> zones = bs => bs.Select(b => $"{b.Title} {b.From}-{b.To} {b.BackgroundColour.R},{b.BackgroundColour.G},{b.BackgroundColour.B}");
                Assert.Equal(zones(settings.Boundaries.Select(b => b.Convert())), zones(report.Boundaries));
                Assert.Equal(("RGB zones", "Zones of the bands"), (report.Title, report.ReportDescription));
            });
        }

        /// <summary>
        /// From the start over the stand-in and its data: signs in through DH-001's launch link,
        /// runs then with its mosaic's report panel once the panel offers reports, and signs out.
        /// </summary>
        private static void OnDh001sReportPanel(string name, Action<MvxViewPresenter, MosaicViewModel, ReportConfigurationViewModel> then) => StartTests.OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(StartTests.Data), SignInService.Load(StartTests.Data)))
            {
                server.Start();
                var presenter = StartTests.Start(url, Path.Combine(Path.GetTempPath(), "mitatix-" + name + "-" + Guid.NewGuid()),
                    "com.ralletec.mitatix://projectId/650000000000000000000201/boreholeId/650000000000000000000301");
                StartTests.SignIn(presenter);
                var mosaic = StartTests.PumpUntilShown<MosaicViewModel>(presenter);
                ReportConfigurationViewModel panel = null;
                StartTests.Pump(() => (panel = mosaic.SidePanel?.ActiveViews.Select(v => v.ViewModel).OfType<ReportConfigurationViewModel>().FirstOrDefault())?.AddableItems?.Any() == true);
                then(presenter, mosaic, panel);
                StartTests.PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        /// <summary>
        /// An imported mineral report opened from the panel whose file cannot be parsed shows the
        /// parse's error and is no longer loading.
        /// </summary>
        [Fact]
        public void AnImportedReportWhoseFileCannotBeParsedShowsItsError()
        {
            var store = new MosaicStore(With(Borehole()).Navigated());
            var panel = ReportPanel(store);
            panel.OnResume();
            var imported = new ImportedReport { Id = "m1", Name = "Minerals", ProjectId = ProjectId, BoreholeId = BoreholeId, Type = ReportType.MultiSeriesSelection };
            Mvx.Resolve<IMvxFileStore>().EnsureFolderExists("Mitatix/ImportedReports/");
            // Its second row is cut short.
            Mvx.Resolve<IMvxFileStore>().WriteFile(imported.Path, "Depth,Kaolin,Illite\n0.25,30,10\n0.75,20\n");
            var report = (BaseReportViewModel)Mvx.Resolve<IReportViewModelFactory>().GetViewModelForReport(null, imported);
            report.IsImportedReport = true;

            panel.AddItem(report);
            store.PumpUntil(() => report.HasError, 5);

            Assert.Equal(("An error occurred while parsing the CSV file.", false), (report.ErrorMessage, report.IsLoading));
        }
    }
}
