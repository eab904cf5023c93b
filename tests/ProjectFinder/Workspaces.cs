/*
 * Builds the shared starting state for the finder tests and helpers that read or change it.
 * OpenBorehole reduces a fixed sequence of messages into a fresh state, and Showing lays
 * configured layers onto such a state. Select drives the selector view model against a live store.
 * Shown and LayerMessages turn the state and the store's message log into short strings for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>
    /// Project P1 selected with borehole B1 open, whose image products are base, a, b and c (SWIR),
    /// and the given workspaces loaded; and the ways a view picks one.
    /// </summary>
    internal static class Workspaces
    {
        /// <summary>
        /// Every product is SWIR and named after its id, so ids double as display names.
        /// </summary>
        public static ImageProductSubSection Product(string id) => new ImageProductSubSection { ProductId = id, Name = id, Sensor = Sensor.Swir };

        /// <summary>
        /// Layers are visible unless stated otherwise; Order decides their place among the shown
        /// layers.
        /// </summary>
        public static WorkspaceLayer Layer(string id, int order, bool visible = true) =>
            new WorkspaceLayer { ProductId = id, Sensor = Sensor.Swir, Order = order, Visible = visible };

        public static WorkspaceDTO Workspace(string id, string title, params WorkspaceLayer[] layers)
        {
            var workspace = WorkspaceDTO.EmptyWorkspace;
            workspace._id = id;
            workspace.ProjectId = "P1";
            workspace.Title = title;
            workspace.Layers = layers.ToList();
            // Access is set to "None" for everyone on every fixture workspace.
            workspace.AccessControl = new IXTADOR.Shared.Services.Lithology.DataTransferObject.AccessControlDTO { Everyone = "None" };
            return workspace;
        }

        public static AppState OpenBorehole(params WorkspaceDTO[] workspaces)
        {
            // One project, P1, with a single borehole, B1.
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }));
            // One sensor with one section holding base, a, b and c in that order; these are the
            // only products a layer can resolve to.
            var products = new ImageProductHierarchy
            {
                Sensors = new List<ImageProductSensor>
                {
                    new ImageProductSensor { Name = "SWIR", Sections = new List<ImageProductSection>
                    {
                        new ImageProductSection { Name = "Images", SubSections = new[] { "base", "a", "b", "c" }.Select(Product).ToList() }
                    } }
                }
            };
            // The messages go through AppState.Reduce alone, with no store involved, in this
            // order: project, borehole, its products, then the workspaces.
            foreach (var message in new Message[]
            {
                new SelectProject("P1", "C1"),
                new SelectBoreholeMessage("P1", "B1"),
                new FetchImageProductsSuccess("B1", new Cachable<ImageProductHierarchy>(DateTime.Now, products, true), DateTime.Now),
                new FetchWorkspacesSuccess("P1", workspaces, DateTime.Now)
            })
                state = AppState.Reduce(state, message);
            return state;
        }

        /// <summary>Layers on the mosaic: the first is the base (order 0), the others stacked on it.</summary>
        public static AppState Showing(this AppState state, params string[] products)
        {
            // The index doubles as the layer's order, so the first product listed is the base at
            // 0.
            var layers = products.Select((p, i) => new ConfiguredLayer(Product(p), 0.5, i)).ToList();
            return AppState.Reduce(state, new LayersConfiguredMessage("P1", "B1", layers));
        }

        /// <summary>Picks a workspace in the selector, as the view does.</summary>
        public static void Select(AppStore store, WorkspaceDTO workspace)
        {
            var selector = new WorkspaceSelectorViewModel(store.Store);
            // Init scopes the selector to P1 before a workspace is assigned.
            selector.Init("P1");
            var selectable = new SelectableWorkspace();
            selectable.ConfigureWith(workspace);
            // Assigning this property is what selects the workspace in the store.
            selector.SelectedWorkspace = selectable;
        }

        public static string Shown(AppState state) => string.Join(", ", state.OverlayState.VisibleLayers.Select(l => l.Product.ProductId));

        /// <summary>The layer messages seen, in order, as "show b", "hide a", "overlay", "side by side".</summary>
        public static string LayerMessages(AppStore store) => string.Join(", ", store.Seen.Select(m =>
            m is ShowLayerMessage show ? "show " + show.ProductToAdd.ProductId
            : m is HideLayerMessage hide ? "hide " + hide.UniqueId.Split('_')[0]
            : m is OverlayLayersMessage ? "overlay"
            : m is HorizontalStackLayersMessage ? "side by side" : null).Where(s => s != null));
    }
}
