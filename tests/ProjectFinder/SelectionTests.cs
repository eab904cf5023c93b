/*
 * Checks selection in the two finders: tapping a project in ProjectFinderViewModel, tapping a
 * borehole in BoreholeFinderViewModel, and reducing SelectProject messages directly. The view
 * model tests seed a store through Data.State, register the recording Navigation, and pass
 * NoLaunchLink as the launch service. They then compare the store's state, the SelectProject
 * messages seen, and the requests Navigation recorded. The last test needs no service and works on
 * AppState.Reduce alone.
 */
using System;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Picking a project in the project list and a borehole in the project (the finders' selections).</summary>
    public class SelectionTests
    {
        /// <summary>The shell's launch service, which here has no launch link to follow.</summary>
        private sealed class NoLaunchLink : IApplicationLaunchService
        {
            /// <summary>
            /// Each method does nothing, so no launch handling reaches the finders.
            /// </summary>
            public void ShowNavigatingDialog(IShowDialogHandler dialogHandler) { }
            public void LoginAsPublicUser(IPublicUserLoginHandler loginHandler) { }
            public void NavigateToProject(ILaunchNavigateToProjectHandler handler) { }
            public void NavigateToBorehole(ILaunchNavigateToBoreholeHandler handler) { }
        }

        [Fact]
        public void TappingAProjectSelectsItOnceAndOpensItsBoreholes()
        {
            using (new Loopback().Register())
            {
                var navigation = Navigation.Register();
                var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }),
                    (Data.Project("P2", "Beta"), new[] { Data.Borehole("B2", "P2", "DH-2") })));
                var finder = new ProjectFinderViewModel(store.Store, new NoLaunchLink());
                finder.OnResume();

                var alpha = finder.Projects.Single(p => p.Project._id == "P1");
                // Picking the same project twice must dispatch SelectProject only once and open
                // the borehole finder only once.
                finder.SelectedProject = alpha;
                finder.SelectedProject = alpha;

                store.WaitFor(s => navigation.Shown.Any(), "the boreholes to open");
                Assert.Equal("P1", store.SeenOf<SelectProject>().Single().ProjectId);
                Assert.True(store.State.GetProject("P1").Selected);
                Assert.True(navigation.ShowedOnly<BoreholeFinderViewModel>());
                // The borehole finder is opened with P1 passed as its ProjectId parameter.
                Assert.Equal("P1", navigation.Shown.Single().ParameterValues["ProjectId"]);
            }
        }

        /// <summary>A borehole with products is selected and opened in the mosaic; one without is not.</summary>
        [Theory]
        [InlineData("B1", true)]
        [InlineData("B2", false)]
        public void TappingABoreholeWithProductsOpensItsMosaic(string borehole, bool opened)
        {
            using (var service = new Loopback().Register())
            {
                // B2 is sent without products, so the theory can contrast it with B1.
                var boreholes = Data.Array(Data.BoreholeJson("B1", "P1", "DH-1"), Data.BoreholeJson("B2", "P1", "DH-2", hasProducts: false));
                service.Route("GET /clientresources/v1/project/P1/borehole", boreholes).Route("GET /clientresources/v1/project/P1/grouping", "[]");
                var navigation = Navigation.Register();
                var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1"), Data.Borehole("B2", "P1", "DH-2", hasProducts: false) }));
                // P1 is selected by reducing before the store exists, so the finder opens on a
                // project that is already selected.
                var store = AppStore.Finder(AppState.Reduce(state, new SelectProject("P1", "C1")));
                var finder = new BoreholeFinderViewModel(store.Store, null, new NoLaunchLink(), service.Authentication);
                finder.OnResume();

                // B1 has products, so it must be put in the navigation state and opened in the
                // mosaic with BoreholeId B1. B2 must leave the borehole unset and open nothing.
                finder.SelectedItem = finder.Boreholes.Single(b => b.Borehole._id == borehole);
                store.Settle(1200);

                Assert.Equal(opened ? "B1" : null, store.State.NavigationState.BoreholeId);
                Assert.Equal(opened, navigation.ShowedOnly<MosaicViewModel>());
                // SingleOrDefault gives null when nothing was shown, so the B2 case compares null
                // with null.
                Assert.Equal(opened ? "B1" : null, navigation.Shown.SingleOrDefault()?.ParameterValues["BoreholeId"]);
            }
        }

        /// <summary>Selecting another project unselects the first and drops its workspace and edit.</summary>
        [Fact]
        public void OnlyTheLastSelectedProjectStaysSelected()
        {
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }),
                (Data.Project("P2", "Beta"), new[] { Data.Borehole("B2", "P2", "DH-2") }));
            state = AppState.Reduce(state, new SelectProject("P1", "C1"));
            state = AppState.Reduce(state, new SelectBoreholeMessage("P1", "B1"));
            // Set directly on the state to check that selecting another project clears it.
            state.GetProject("P1").IsEditingWorkspace = true;

            // Switches to P2 while P1 has a selected borehole and a workspace edit in progress.
            state = AppState.Reduce(state, new SelectProject("P2", "C1"));

            var (first, second) = (state.GetProject("P1"), state.GetProject("P2"));
            Assert.Equal((false, true), (first.Selected, second.Selected));
            Assert.Null(first.SelectedWorkspace);
            Assert.False(first.IsEditingWorkspace);
            // P2 gets a fresh workspace with no layers.
            Assert.Empty(second.SelectedWorkspace.Layers);
            // The borehole picked in P1 does not carry over to P2.
            Assert.Equal(("P2", null), (state.NavigationState.ProjectId, state.NavigationState.BoreholeId));
        }
    }
}
