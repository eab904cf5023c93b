/*
 * Drives the app's store through its project mineral-group actions and checks the resulting state.
 * Most tests start from Loaded, which dispatches the groups' fetch success and waits until the
 * groups are editable and their colour conflicts are applied. Some tests then dispatch actions
 * directly, and others go through a page or dialog view model. Three tests run the whole app from
 * the start against a server loaded with the shared start data, using StartTests helpers that pump
 * until a condition holds or a view is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using MicroServices;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using Mitatix.Tests.Mosaic;
using Mitatix.Tests.Start;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The project's editable mineral groups (ProjectSpectralClassificationMiddleware) and their automatic colours.</summary>
    public class ProjectSpectralClassificationTests
    {
        /// <summary>
        /// Each group's id is its title, and each group is used once, by project P1, borehole B1,
        /// sensor SWIR and image file type 7; that link is how a conflict can name borehole DH-1.
        /// </summary>
        private static ProjectMineralGroup Group(string title, int r, int g, int b, bool locked = false) => new ProjectMineralGroup
        {
            _id = title, Title = title, R = r, G = g, B = b, Locked = locked,
            UsedBy = new List<ClassificationIdentifier>
            {
                new ClassificationIdentifier { ProjectId = "P1", BoreholeId = "B1", SensorId = Sensor.Swir, ClassificationGroup = new ClassificationGroup { IMG_FILETYPEID = 7 } }
            }
        };

        /// <summary>The pipeline with P1's mineral groups loaded and made editable.</summary>
        private static AppStore Loaded(params ProjectMineralGroup[] groups)
        {
            // The models are registered over a loopback service that is disposed at once; the
            // groups then reach the store only through the success action dispatched below.
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") })));
            store.Dispatch(new FetchProjectMineralGroupsSuccess("P1", groups.ToList(), DateTime.Now));
            // Waits on two signals, the pending edits' timestamp and a seen conflicts success, so
            // both steps have been reduced before a test reads the state.
            store.WaitFor(s => s.GetProject("P1").SpectralClassification.PendingEdits.LastUpdated != null
                && store.SeenOf<ApplyColourConflictsSuccess>().Any(), "the groups to be editable");
            return store;
        }

        [Fact]
        public void LoadedMineralGroupsBecomeEditableWithTheirColourConflicts()
        {
            // Quartz (100,100,100) and Illite (110,100,90) are close colours and Kaolinite
            // (0,200,0) is far from both; the asserts expect only the first two to conflict.
            var store = Loaded(Group("Quartz", 100, 100, 100), Group("Illite", 110, 100, 90), Group("Kaolinite", 0, 200, 0));

            var classification = store.State.GetProject("P1").SpectralClassification;
            var editable = classification.EditableUsedMineralGroups.Object;
            Assert.Equal(new[] { "Quartz", "Illite", "Kaolinite" }, editable.Select(g => g.Title));
            // The conflict runs both ways: Quartz lists Illite, and Illite lists Quartz.
            Assert.Equal(new[] { "Illite" }, editable[0].Conflicts.Select(c => c.Title));
            Assert.Equal(new[] { "Quartz" }, editable[1].Conflicts.Select(c => c.Title));
            Assert.Empty(editable[2].Conflicts);
            // The conflict's identifier carries the borehole's name from state, so B1 shows as
            // DH-1.
            Assert.Equal("DH-1", editable[0].Conflicts[0].Identifiers.Single().BoreholeName);
            // Loading groups records no edits.
            Assert.Empty(classification.PendingEdits.Object.EditedMinerals);
        }

        /// <summary>
        /// The mineral colour page opened on a project whose file type aliases are loaded names its
        /// classification groups by their aliases from its first update.
        /// </summary>
        [Fact]
        public void TheMineralColourPageNamesTheClassificationGroupsByTheirAliases()
        {
            var quartz = Group("Quartz", 100, 100, 100);
            // Library file type 8 matches the alias with FileTypeID 8 that is dispatched next.
            quartz.UsedBy[0].ClassificationGroup.LIB_FILETYPEID = 8;
            var store = Loaded(quartz);
            store.Dispatch(new FetchProjectFileTypeAliasesSuccess("P1", new List<FileTypeAlias> { new FileTypeAlias { FileTypeID = 8, AliasDisplayName = "Dominant mineral" } }));
            store.WaitFor(s => s.GetProject("P1").FileTypeAliases?.Any() == true, "the aliases");
            // Sets the store's navigation to project P1 so the page opens on that project.
            store.State.NavigationState = new NavigationState("C1", "P1");
            var page = new ProjectSpectralClassificationMineralColorViewModel(null, store.Store);

            // The name is checked right after OnResume, with no wait, so it has to come from state
            // already in the store.
            page.OnResume();

            Assert.Equal("Dominant mineral", page.ClassificationGroups.Single().Name);
            page.OnClose();
        }

        [Fact]
        public void AutoAssigningRecoloursTheUnlockedGroupsKeepsTheLockedOnesAndCloses()
        {
            // One locked group and three unlocked black ones; the mineral list below has Quartz,
            // Illite and Kaolinite but no Illite-Kaolinite.
            var store = Loaded(Group("Quartz", 10, 20, 30, locked: true), Group("Illite", 0, 0, 0), Group("Kaolinite", 0, 0, 0), Group("Illite-Kaolinite", 0, 0, 0));
            store.State.MineralState.Minerals = new[] { "Quartz", "Illite", "Kaolinite" }.Select(t => new Mineral { Title = t }).ToList();
            // Records the view models that navigation closes, so the dialog's own close can be
            // checked.
            var navigation = Navigation.Register();
            var dialog = new AutoAssignColoursViewModel(store.Store);
            dialog.Init("P1");

            dialog.StartCommand.Execute(null);

            // The pending edits are fetched after the colours arrive, so they are waited for too.
            store.WaitFor(s => store.SeenOf<AutoAssignColoursSuccess>().Any() && store.SeenOf<ApplyColourConflictsSuccess>().Count() == 2
                && s.GetProject("P1").SpectralClassification.PendingEdits.Object?.EditedMinerals.Any() == true, "the new colours and their pending edits");
            // The dialog closes itself once the colours are assigned.
            Assert.Contains(dialog, navigation.Closed);
            var editable = store.State.GetProject("P1").SpectralClassification.EditableUsedMineralGroups.Object;
            Assert.Equal("Quartz", editable[0].Title);
            // The locked group keeps its colour (10,20,30).
            Assert.Equal((10, 20, 30), (editable[0].Colour.R, editable[0].Colour.G, editable[0].Colour.B));
            var colours = editable.Select(g => (g.Colour.R, g.Colour.G, g.Colour.B)).ToList();
            // Four distinct colours: the three unlocked groups no longer share their black, and
            // none takes the locked colour.
            Assert.Equal(4, colours.Distinct().Count());
            // Only the three recoloured groups become pending edits; titles are sorted so the
            // order of the edits doesn't matter.
            Assert.Equal(new[] { "Illite", "Illite-Kaolinite", "Kaolinite" }, store.State.GetProject("P1").SpectralClassification.PendingEdits.Object.EditedMinerals.Select(g => g.Title).OrderBy(t => t));
        }

        [Fact]
        public void AutoAssigningWithEveryGroupLockedKeepsTheirColours()
        {
            // Every group is locked, so auto-assignment has nothing to recolour.
            var store = Loaded(Group("Quartz", 10, 20, 30, locked: true), Group("Kaolinite", 0, 200, 0, locked: true));

            // Dispatched directly, with no dialog.
            store.Dispatch(ActionCreator.AutoAssignColours("P1"));

            store.WaitFor(s => store.SeenOf<AutoAssignColoursSuccess>().Any(), "the colours");
            var editable = store.State.GetProject("P1").SpectralClassification.EditableUsedMineralGroups;
            // The busy flag is cleared even though no colour changed.
            Assert.False(editable.IsBusy);
            // Colours and order stay as loaded.
            Assert.Equal(new[] { (10, 20, 30), (0, 200, 0) }, editable.Object.Select(g => (g.Colour.R, g.Colour.G, g.Colour.B)));
        }

        /// <summary>
        /// From the start: a class of DH-002 moved, then discarded in the QA/QC panel; the project
        /// spectral classification page opened next has no unsaved edits.
        /// </summary>
        [Fact]
        public void AfterADiscardTheProjectPageShowsNoUnsavedEdits()
        {
            // Runs the shared scenario in which class 5 is moved to Iron Oxide in a borehole's
            // QA/QC panel, then hands over the panel and the presenter.
            SpectralClassificationTests.MovingAClass("650000000000000000000302", 5, "Iron Oxide", (panel, presenter) =>
            {
                panel.Qaqc.DiscardChangesCommand.Execute(null);
                // Pump keeps processing the app's work until its condition holds.
                StartTests.Pump(() => !panel.Qaqc.UnsavedMineralClassMappings.Any());

                StartTests.PumpUntilShown<BoreholeFinderViewModel>(presenter).NavigateToProjectSpectralClassificationCommand.Execute(null);
                var page = StartTests.PumpUntilShown<ProjectSpectralClassificationBaseViewModel>(presenter);
                // Waits for the page to load its project as well, so the unsaved-edits check isn't
                // made on an empty page.
                StartTests.Pump(() => page.ProjectName != null && !page.HasUnsavedEdits);
                Assert.False(page.HasUnsavedEdits);
            });
        }

        /// <summary>
        /// From the start: class 5 of DH-002 moved to Iron Oxide and saved in its mosaic is, signed in
        /// again, where the project's mappings (read by the borehole finder's details) have it.
        /// </summary>
        [Fact]
        public void AMappingSavedInTheMosaicIsInTheProjectsMappings()
        {
            SpectralClassificationTests.MovingAClass("650000000000000000000302", 5, "Iron Oxide", (panel, presenter) =>
            {
                panel.Qaqc.SaveChangesCommand.Execute(null);
                StartTests.Pump(() => !panel.Qaqc.UnsavedMineralClassMappings.Any());
                // Signs out and waits for the login view, so the next sign-in starts a fresh
                // session.
                StartTests.PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
                // Views shown before this count are ignored, so Shown finds only views from the
                // new session.
                var seen = presenter.Shown.Count;
                StartTests.SignIn(presenter);
                // Waits for a view of type T after the new sign-in and returns the latest one.
                T Shown<T>() { StartTests.Pump(() => presenter.Shown.Skip(seen).Any(v => v.Key is T)); return (T)presenter.Shown.Last(v => v.Key is T).Key; }
                var projects = Shown<ProjectFinderViewModel>();
                StartTests.Pump(() => projects.Projects.Any());
                projects.SelectedProject = projects.Projects.Single();
                Shown<BoreholeFinderViewModel>().ShowDetailsViewCommand.Execute(null);

                // The store is resolved after signing in again; each null-conditional step lets
                // the probe return null until the project, borehole DH-002 and its mappings have
                // loaded.
                Func<int[]> ironOxide = () => Mvx.Resolve<IStore<AppState>>().State.GetProject("650000000000000000000201")?.Boreholes.Values.SingleOrDefault(b => b.Name == "DH-002")
                    ?.SpectralClassification.ClassificationMappings.Object?.Single().MineralGroup.Single(g => g.Title == "Iron Oxide").ClassNumber;
                StartTests.Pump(() => ironOxide() != null);
                // Sorted so the order within the mapping doesn't matter; class 5 has to sit next
                // to class 6 under Iron Oxide.
                Assert.Equal(new[] { 5, 6 }, ironOxide().OrderBy(n => n));
            });
        }

        /// <summary>
        /// From the start: on the project page, with the editing rights, "Class 7" mass-moved into
        /// Kaolin leaves both boreholes with unsaved mappings, so the page has unsaved edits.
        /// </summary>
        [Fact]
        public void AMassMoveLeavesThePageWithUnsavedEdits() => StartTests.OnMainThread(() =>
        {
            var url = Loopback.FreeUrl();
            // A real server loaded from the start data; the using block disposes it once the
            // scenario ends.
            using (var server = new MicroServiceServer(url + "/", DocumentStore.Load(StartTests.Data), SignInService.Load(StartTests.Data)))
            {
                server.Start();
                // A fresh folder for each run, so no earlier run's files carry over.
                var presenter = StartTests.Start(url, Path.Combine(Path.GetTempPath(), "mitatix-massmove-" + Guid.NewGuid()));
                StartTests.SignIn(presenter);
                var projects = StartTests.PumpUntilShown<ProjectFinderViewModel>(presenter);
                StartTests.Pump(() => projects.Projects.Any());
                projects.SelectedProject = projects.Projects.Single();
                StartTests.PumpUntilShown<BoreholeFinderViewModel>(presenter).NavigateToProjectSpectralClassificationCommand.Execute(null);
                var page = StartTests.PumpUntilShown<ProjectSpectralClassificationBaseViewModel>(presenter);
                StartTests.Pump(() => page.PageItems.Any());
                page.DisplayEditingRightsDialogCommand.Execute(null);
                ProjectMineralEditingRightsViewModel rights = null;
                // The latest editing-rights dialog is captured inside the condition, which holds
                // only once that dialog has finished loading.
                StartTests.Pump(() => (rights = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<ProjectMineralEditingRightsViewModel>().LastOrDefault())?.Loader.IsLoading == false);
                rights.ObtainEditingRightsCommand.Execute(null);
                // Saving becomes possible only after the editing rights are obtained.
                StartTests.Pump(() => page.CanSave);

                var spectral = page.PageItems.OfType<ProjectMineralSpectralClassificationViewModel>().Single();
                page.SelectedPageItem = spectral;
                // Both boreholes must be listed before all of them are selected.
                StartTests.Pump(() => spectral.Boreholes?.Count == 2);
                foreach (var borehole in spectral.Boreholes)
                    borehole.IsSelected = true;
                StartTests.Pump(() => spectral.Minerals.Any(m => m.Title == "Class 7") && !spectral.MineralLoader.IsLoading);
                var moved = spectral.Minerals.Single(m => m.Title == "Class 7");
                moved.IsSelected = true;
                // The selection change is reported by hand after setting IsSelected, before the
                // mass move starts.
                spectral.MineralGroupSelectionChanged();
                moved.MassMoveMineralsCommand.Execute(null);
                MassMoveMineralsDialogViewModel massMove = null;
                // Waits for the latest mass-move dialog to list Kaolin and finish loading before
                // picking it.
                StartTests.Pump(() => (massMove = presenter.Hints.OfType<MvxDialogHint>().Select(h => h.ViewModelToPresent).OfType<MassMoveMineralsDialogViewModel>().LastOrDefault())?.Minerals?.Any(m => m.Title == "Kaolin") == true && !massMove.Loader.IsLoading);
                massMove.SelectedMineral = massMove.Minerals.Single(m => m.Title == "Kaolin");
                massMove.MoveCommand.Execute(null);

                StartTests.Pump(() => page.HasUnsavedEdits);
                Assert.True(page.HasUnsavedEdits);
                // Signs out so the app is back at login before the server is disposed.
                StartTests.PumpUntilShown<MainDashboardViewModel>(presenter).SignOutCommand.Execute(null);
                StartTests.Pump(() => presenter.Shown.Last().Key is LoginViewModel);
            }
        });

        [Fact]
        public void AutoAssigningWithNoGroupsLoadedReportsTheFailure()
        {
            new Loopback().Register().Dispose();
            // No mineral groups are ever loaded for P1.
            var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") })));

            store.Dispatch(ActionCreator.AutoAssignColours("P1"));

            // The failure shows up as an exception on the editable groups.
            store.WaitFor(s => s.GetProject("P1").SpectralClassification.EditableUsedMineralGroups.Exception != null, "the failure");
            Assert.False(store.State.GetProject("P1").SpectralClassification.EditableUsedMineralGroups.IsBusy);
            // A failed auto-assignment never reaches the conflicts step.
            Assert.Empty(store.SeenOf<ApplyColourConflictsSuccess>());
        }
    }
}
