/*
 * Builds finder stores from the shared Workspaces fixture, acts through the workspace selector or
 * by dispatching messages, and checks both the mosaic's visible layers and the log of layer
 * messages the store has seen. Each test waits for the expected state, and the tests that read the
 * message log settle the store first so later messages are included.
 */
using System;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Services.Image;
using Xunit;
using static Mitatix.Tests.ProjectFinder.Workspaces;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The mosaic's layers following the selected workspace (WorkspaceLayerMiddleware).</summary>
    public class WorkspaceLayerTests
    {
        [Fact]
        public void SelectingAWorkspaceOnAnOpenBoreholeShowsItsVisibleLayersInOrder()
        {
            new Loopback().Register().Dispose();
            // Shown order follows Order, not list order: b (1) comes before c (2). Layer a is not
            // visible, and z has no product on B1, whose products are base, a, b and c, so neither
            // is shown.
            var workspace = Workspace("W1", "Logging", Layer("c", 2), Layer("b", 1), Layer("a", 3, visible: false), Layer("z", 4));
            workspace.Options.ImagesSideBySide = true;
            // Layer a starts on the mosaic, which is why the first message is its hide.
            var store = AppStore.Finder(OpenBorehole(workspace).Showing("base", "a"));

            Select(store, workspace);

            store.WaitFor(s => Shown(s) == "base, b, c", "the workspace's layers");
            store.Settle();
            // The base layer is kept: it is neither hidden nor shown again.
            Assert.Equal("hide a, side by side, show b, show c", LayerMessages(store));
            Assert.True(store.State.OverlayState.SideBySide);
            Assert.Equal("W1", store.State.GetProject("P1").SelectedWorkspace._id);
        }

        [Fact]
        public void SelectingAWorkspaceWithNoBoreholeOpenShowsNoLayers()
        {
            new Loopback().Register().Dispose();
            var workspace = Workspace("W1", "Logging", Layer("b", 1));
            // The borehole is unselected in the starting state itself, so the workspace is loaded
            // with no borehole open.
            var store = AppStore.Finder(AppState.Reduce(OpenBorehole(workspace), new Mitatix.App.Common.Components.ProjectFinder.Project.Messages.UnselectBoreholeMessage()));

            Select(store, workspace);

            store.WaitFor(s => s.GetProject("P1").SelectedWorkspace._id == "W1", "the selection");
            store.Settle();
            Assert.Equal("", LayerMessages(store));
        }

        /// <summary>Of the layers configured for a borehole, only the base and the selected workspace's stay.</summary>
        [Theory]
        [InlineData(true, "base, b")]
        [InlineData(false, "base")]
        public void ConfiguredLayersAreKeptIfBaseOrInTheSelectedWorkspace(bool workspaceSelected, string kept)
        {
            new Loopback().Register().Dispose();
            var workspace = Workspace("W1", "Logging", Layer("b", 1));
            var store = AppStore.Finder(OpenBorehole(workspace));
            if (workspaceSelected)
            {
                Select(store, workspace);
                store.WaitFor(s => s.GetProject("P1").SelectedWorkspace._id == "W1", "the selection");
            }

            // Layer q belongs to no workspace, so it is dropped either way; b stays only when W1
            // is selected.
            store.Dispatch(new LayersConfiguredMessage("P1", "B1", new[] { "base", "b", "q" }.Select((p, i) => new ConfiguredLayer(Product(p), 0.5, i)).ToList()));

            store.WaitFor(s => s.OverlayState.IsAvailable, "the configuration");
            store.Settle();
            Assert.Equal(kept, Shown(store.State));
        }

        [Fact]
        public void SavingAWorkspaceHidesTheLayersItLacksAndLinksTheRestToIt()
        {
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(OpenBorehole().Showing("base", "b", "q"));

            // W1 holds only b, so q must go while base and b remain.
            store.Dispatch(new SaveWorkspaceSuccess(Workspace("W1", "Logging", Layer("b", 1)), DateTime.Now, true));

            store.WaitFor(s => Shown(s) == "base, b", "q hidden");
            var linked = store.State.OverlayState.VisibleLayers.Single(l => l.Product.ProductId == "b").WorkspaceLayer;
            // The same instance, not an equal copy: the saved workspace became the selected one,
            // and b's visible layer points at its layer object.
            Assert.Same(store.State.GetProject("P1").SelectedWorkspace.Layers.Single(), linked);
        }

        [Fact]
        public void LeavingTheProjectHidesEveryLayer()
        {
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(OpenBorehole().Showing("base", "b"));

            store.Dispatch(new UnselectProject());

            store.WaitFor(s => Shown(s) == "", "no layers");
            // The hides come in mosaic order, base first.
            Assert.Equal("hide base, hide b", LayerMessages(store));
        }
    }
}
