using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.SpectralOperations;
using MicroServices;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Dialogs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.ViewModels;
using Mitatix.Tests.SharedServices;
using Mitatix.Tests.Start;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class SpectralClassificationTests
    {
        private static AppState Classifiable()
        {
            var state = With(Borehole()).Navigated();
            state.Projects.ProjectsById[ProjectId].PermissionSet = new IXTADOR.Shared.Services.ClientResources.DataTransferObjects.ProjectPermissionSet();
            return state;
        }

        private const string MappingsPath = "/minerallookup/v1/mineralClassification/projectId/p1/boreholeId/b1";

        /// <summary>The store after turning classification on, with the service's mappings fetched.</summary>
        private static MosaicStore Showing(Loopback service)
        {
            service.Reply(MappingsPath, 200, "[{\"_id\":\"m1\",\"ProjectId\":\"p1\",\"BoreholeId\":\"b1\",\"SensorId\":2," +
                                           "\"ClassificationGroup\":{\"GROUPTITLE\":\"Dominant\",\"DISPLAYRANK\":1}," +
                                           "\"MineralGroup\":[{\"Title\":\"Kaolinite\",\"ClassNumber\":[1,2]},{\"Title\":\"Illite\",\"ClassNumber\":[3]}]}]");
            Mvx.LazyConstructAndRegisterSingleton<IClassificationReadModel>(() => new MicroServiceClassificationReadModel(service.Client()));
            Mvx.LazyConstructAndRegisterSingleton<ISpectralFileRetriever>(() => new NoSpectralFiles());
            Mvx.LazyConstructAndRegisterSingleton<IConnectivityWatcher>(() => new NoSpectralFiles());
            var store = new MosaicStore(Classifiable(), new AsyncMiddleware<AppState>("UserSignOut"), new SpectralClassificationMiddleware());

            store.Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, true));
            store.PumpUntil(() => store.Dispatched<ChangeSelectedMineralFilterAction>().Any());
            return store;
        }

        /// <summary>
        /// Turning classification on fetches the borehole's mappings from the service, makes them
        /// editable and selects the first filter.
        /// </summary>
        [Fact]
        public void ShowingClassificationFetchesTheMappingsAndSelectsAFilter()
        {
            using (var service = new Loopback())
            {
                var store = Showing(service);

                Assert.True(service.Requests.TryDequeue(out var request));
                Assert.Equal("GET " + MappingsPath, request.Item1);
                var filter = Assert.Single(store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId]
                    .SpectralClassification.EditableMineralClassMappings.Object.Keys);
                Assert.Equal(IXTADOR.Shared.Services.Sensor.Swir, filter.Sensor);
                Assert.Equal("Dominant", filter.ClassificationGroup.GROUPTITLE);
                Assert.Single(store.Dispatched<ChangeSelectedMineralFilterAction>());
            }
        }

        /// <summary>
        /// A class moved to another group, then discarded: the stored mappings are fetched again
        /// and replace the edit, so the class is back in its group and nothing is left unsaved.
        /// </summary>
        [Fact]
        public void DiscardingChangesRefetchesTheStoredMappings()
        {
            using (var service = new Loopback())
            {
                var store = Showing(service);
                var classification = store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].SpectralClassification;
                EditableMineralClassMappingDisplay Group(string title) => classification.EditableMineralClassMappings.Object.Values.Single().Single(x => x.Title == title);
                // The filter action finds no box with class groups here; what it ends with once it has one:
                store.Dispatch(new ChangeSelectedMineralFilterSuccessMessage(BoreholeId, classification.EditableMineralClassMappings.Object.Keys.Single()));
                var moved = Group("Kaolinite").ClassNumbers[0];
                store.Dispatch(new SelectMineralLegend(BoreholeId, Group("Kaolinite")));
                store.Dispatch(new MouseDownClassNumber(BoreholeId, moved));
                store.Dispatch(new MouseUpClassNumber(BoreholeId, moved));
                store.Dispatch(new MoveSelectedClassNumbersToMineralLegend(ProjectId, BoreholeId, Group("Illite")));
                store.PumpUntil(() => classification.UnsavedMineralClassMappings.Object.Any());
                Assert.Equal(new[] { 2 }, Group("Kaolinite").ClassNumbers.Select(x => x.Number));

                store.Dispatch(ActionCreator.DiscardClassificationMappingChanges(ProjectId, BoreholeId));
                store.PumpUntil(() => Group("Kaolinite").ClassNumbers.Count == 2);

                Assert.Equal(2, service.Paths.Count(x => x == "GET " + MappingsPath));
                Assert.Equal(new[] { 1, 2 }, Group("Kaolinite").ClassNumbers.Select(x => x.Number));
                Assert.Empty(classification.UnsavedMineralClassMappings.Object);
            }
        }

        /// <summary>
        /// A series of class 1 reassigned to Illite, as the project page does it, then all of
        /// Kaolinite moved into Illite: the borehole's mappings are left as they are until the
        /// store takes each move's Success message.
        /// </summary>
        [Fact]
        public void ASeriesMovedToAGroupChangesTheMappingsOnlyWithItsSuccessMessage()
        {
            using (var service = new Loopback())
            {
                var store = Showing(service);
                var classification = store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].SpectralClassification;
                int[] Numbers(string title) => classification.EditableMineralClassMappings.Object.Values.Single().Single(x => x.Title == title).ClassNumbers.Select(x => x.Number).ToArray();
                var filter = classification.EditableMineralClassMappings.Object.Keys.Single();
                var series = new ProjectHyperspectralSeries(new IXTADOR.Shared.Services.SpectralOperations.HyperspectralData(new[] { 50.0 }, new[] { 2200.0 }), "Class 1",
                    new Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.HyperspectralSeriesIdentifier { Sensor = filter.Sensor, BoreholeId = BoreholeId, Class = 1 });

                Task.Run(() => MoveHyperspectralSeriesToMineralGroup.Run(store.Store.Dispatch, () => store.State, System.Threading.CancellationToken.None,
                    ProjectId, BoreholeId, filter, new List<ProjectHyperspectralSeries> { series }, new IXTADOR.Shared.Services.Mineral.DataTransferObjects.MineralGroup { Title = "Illite" })).Wait();

                Assert.Equal(new[] { 1, 2 }, Numbers("Kaolinite"));
                store.Scheduler.Run();
                Assert.Single(store.Dispatched<MoveHyperspectralSeriesToMineralGroupSuccess>());
                Assert.Equal(new[] { 2 }, Numbers("Kaolinite"));
                Assert.Equal(new[] { 1, 3 }, Numbers("Illite"));

                Task.Run(() => TransferAllClassesInMineralGroupsIntoMineralGroup.Run(store.Store.Dispatch, () => store.State, System.Threading.CancellationToken.None, ProjectId, BoreholeId,
                    new[] { new IXTADOR.Shared.Services.Mineral.DataTransferObjects.MineralGroup { Title = "Kaolinite" } }, new IXTADOR.Shared.Services.Mineral.DataTransferObjects.MineralGroup { Title = "Illite" }, filter)).Wait();

                Assert.Equal(new[] { 2 }, Numbers("Kaolinite"));
                store.Scheduler.Run();
                Assert.Equal(new[] { 1, 3, 2 }, Numbers("Illite"));
            }
        }

        /// <summary>
        /// From the start, with the borehole finder's details (its product status) loaded: class 2 of
        /// DH-001 dragged to White Mica and saved from the QA/QC panel leaves nothing unsaved, and the
        /// product status fetched after the save reads DH-001 out of date, as its product dialog does;
        /// ticked complete and generated, DH-001 is named as started and the dialog opened again reads it
        /// up to date.
        /// </summary>
        [Fact]
        public void ASavedMappingPutsTheProductsOutOfDateUntilTheyAreGenerated()
        {
            MovingAClass("650000000000000000000301", 2, "White Mica", (panel, presenter) =>
            {
                Func<bool?> outOfDate = () => Mvx.Resolve<IStore<AppState>>().State.GetProject("650000000000000000000201").SpectralClassification
                    .ProductStatus.Object?.Products.Single(p => p.BoreholeId == "650000000000000000000301").IsOutOfDate;
                StartTests.PumpUntilShown<BoreholeFinderViewModel>(presenter).ShowDetailsViewCommand.Execute(null);
                StartTests.Pump(() => outOfDate() == false);

                panel.Qaqc.SaveChangesCommand.Execute(null);

                StartTests.Pump(() => !panel.Qaqc.UnsavedMineralClassMappings.Any() && outOfDate() == true);
                Assert.Empty(panel.Qaqc.UnsavedMineralClassMappings);
                Assert.True(outOfDate());
                var dialog = ProductDialog(panel, presenter);
                var dh001 = dialog.Boreholes.Single(b => b.Name == "DH-001");
                Assert.Equal(3, dh001.Count);
                dh001.IsComplete = true;
                Assert.Equal("Total: 3 products", dialog.TotalProducts);
                dialog.GenerateCommand.Execute(null);
                StartTests.Pump(() => dialog.ShowGenerateProductsStarted);
                Assert.Equal(new[] { "DH-001" }, dialog.BoreholesProductGeneratedStarted);
                dialog.CloseGenerateProductsStartedPopupCommand.Execute(null);
                Assert.Equal("0", ProductDialog(panel, presenter).Boreholes.Single(b => b.Name == "DH-001").Products.Single());
            });
        }

        /// <summary>
        /// Completed, locked and generated from the QA/QC panel while a class move is unsaved: the
        /// panel first asks to save or discard it; saved, nothing is left unsaved and the product
        /// dialog opens with the project's boreholes.
        /// </summary>
        [Fact]
        public void LockingWithProductGenerationAsksToSaveTheUnsavedMappingsFirst()
        {
            MovingAClass("650000000000000000000301", 2, "White Mica", (panel, presenter) =>
            {
                var shown = presenter.Hints.Count;
                Func<IEnumerable<object>> dialogs = () => presenter.Hints.Skip(shown).OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent);

                panel.Qaqc.CompleteAndLockBoreholeWithProductGenerationCommand.Execute(null);
                StartTests.Pump(() => dialogs().Any());
                var ask = Assert.IsType<ClassificationSaveOrDiscardDialogViewModel>(dialogs().First());
                ask.SaveCommand.Execute(null);

                ClassificationProductGenerationDialogViewModel dialog = null;
                StartTests.Pump(() => !panel.Qaqc.UnsavedMineralClassMappings.Any() &&
                    (dialog = dialogs().OfType<ClassificationProductGenerationDialogViewModel>().LastOrDefault())?.Boreholes.Any() == true && !dialog.IsLoading);
                Assert.Empty(panel.Qaqc.UnsavedMineralClassMappings);
                Assert.Contains(dialog.Boreholes, b => b.Name == "DH-001");
            });
        }

        /// <summary>Opens the QA/QC panel's product dialog ("complete, lock and generate") and waits for its products.</summary>
        private static ClassificationProductGenerationDialogViewModel ProductDialog(ClassificationSidePanelViewModel panel, MvxViewPresenter presenter)
        {
            var shown = presenter.Hints.Count;
            panel.Qaqc.CompleteAndLockBoreholeWithProductGenerationCommand.Execute(null);
            ClassificationProductGenerationDialogViewModel dialog = null;
            StartTests.Pump(() => (dialog = presenter.Hints.Skip(shown).OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent)
                .OfType<ClassificationProductGenerationDialogViewModel>().LastOrDefault())?.Boreholes.Any() == true && !dialog.IsLoading);
            return dialog;
        }

        /// <summary>
        /// Signs in, opens the borehole through its launch link, turns spectral classification on,
        /// takes the editing rights and drags the class to the target group as the panel's view
        /// would; runs then with the panel and the presenter, and signs out.
        /// </summary>
        internal static void MovingAClass(string boreholeId, int number, string target, Action<ClassificationSidePanelViewModel, MvxViewPresenter> then) => StartTests.OnMainThread(() =>
        {
            // The lock caches are process-wide (a run has one endpoint) and would keep an earlier start's client.
            var locks = new RemoteAwsLockRetriever(null);
            foreach (var cached in new object[] { locks.GetSpectralClassificationProjectLockData("650000000000000000000201").Result, locks.GetSpectralClassificationLock("650000000000000000000201", boreholeId).Result })
                cached.GetType().GetMethod("ClearCache").Invoke(null, null);
            var url = Loopback.FreeUrl();
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(StartTests.Data), SignInService.Load(StartTests.Data)))
            {
                server.Start();
                var presenter = StartTests.Start(url, Path.Combine(Path.GetTempPath(), "mitatix-classification-" + Guid.NewGuid()),
                    "com.ralletec.mitatix://projectId/650000000000000000000201/boreholeId/" + boreholeId);
                StartTests.SignIn(presenter);
                var mosaic = StartTests.PumpUntilShown<MosaicViewModel>(presenter);
                StartTests.Pump(() => mosaic.SidePanel != null && !mosaic.Loader.IsLoading);
                mosaic.StartSpectralClassificationCommand.Execute(null);
                ClassificationSidePanelViewModel panel = null;
                StartTests.Pump(() => (panel = mosaic.SidePanel.FocusModel?.ViewModel as ClassificationSidePanelViewModel)?.Qaqc?.HaveLock == true && panel.PreviewClassification.MineralLegends.Any());
                panel.Qaqc.UnlockBoreholeCommand.Execute(null);
                StartTests.Pump(() => panel.Qaqc.IsOwnerOfUnlockedBorehole);

                var legends = panel.PreviewClassification.MineralLegends;
                var moved = legends.SelectMany(x => x.ClassNumbers).Single(x => x.Number == number);
                panel.EditClassification.MouseDownClassNumber(moved);
                panel.EditClassification.MouseUpClassNumber(moved);
                panel.EditClassification.MoveSelectedClassesToLegend(legends.Single(x => x.Title == target));
                StartTests.Pump(() => panel.Qaqc.UnsavedMineralClassMappings.Any());

                then(panel, presenter);
                StartTests.PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        [Fact]
        public void HidingClassificationDeselectsTheMineralGroups()
        {
            var store = new MosaicStore(Classifiable(), new SpectralClassificationMiddleware());

            store.Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, false));

            var deselected = Assert.Single(store.Dispatched<DeselectAllMineralGroupsMessage>());
            Assert.Equal(BoreholeId, deselected.BoreholeId);
        }

        private sealed class NoSpectralFiles : ISpectralFileRetriever, IConnectivityWatcher
        {
            public Task<IFile> SomHeader(string boxId, IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects.MultiSomClassGroup group) => Task.FromResult<IFile>(null);
            public Task<IFile> SomData(string boxId, IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects.MultiSomClassGroup group) => Task.FromResult<IFile>(null);
            public Task<IFile> LibraryHeader(string boxId, IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects.MultiSomClassGroup group) => Task.FromResult<IFile>(null);
            public Task<IFile> LibraryData(string boxId, IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects.MultiSomClassGroup group) => Task.FromResult<IFile>(null);
            public bool IsOnline => true;
            public bool CanRetryConnection => false;
        }
    }
}
