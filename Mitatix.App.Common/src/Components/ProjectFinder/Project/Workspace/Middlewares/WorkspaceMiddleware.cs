/*
 * Keeps the image layers on screen in line with the project's selected workspace. Handle first
 * narrows a LayersConfiguredMessage down to the layers the workspace uses, then passes every
 * message on through next. Once the store state reflects the message, it reacts: clearing layers
 * on UnselectProject, hiding and re-showing layers when a workspace or link is selected, and
 * linking configured layers to their workspace layers after a show or a save. Its own follow-up
 * messages go through store.Dispatch and so pass through Handle again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Middlewares
{
    class WorkspaceStateUpdateMiddleware
    {

    }

    public class WorkspaceLayerMiddleware : IMiddleware<AppState>
    {
        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            // Runs before next so reducers only ever see the filtered configuration. A message
            // without a project id, or for a project not in state, passes through unchanged.
            if (message.MessageType == "LayersConfiguredMessage")
            {
                var layersConfiguredMessage = message.To<LayersConfiguredMessage>();
                var projectId = layersConfiguredMessage.ProjectId;
                if (projectId != null)
                {
                    var project = store.State.GetProject(projectId);

                    if (project != null)
                    {
                        // With no selected workspace, or one without layers, this list is empty
                        // and only order 0 entries survive the filter below.
                        var workspaceLayers = project.SelectedWorkspace?.Layers ?? new List<WorkspaceLayer>();
                        var boreholeId = layersConfiguredMessage.BoreholeId;
                        // Keeps entries with Order 0 and entries whose product UniqueId appears
                        // among the workspace layers. For example, entries A at order 0, B at
                        // order 1 and C at order 2, with a workspace layer only for C, become A
                        // and C.
                        message = new LayersConfiguredMessage(projectId, boreholeId,
                            layersConfiguredMessage.Configuration.Where(x =>
                                x.Order == 0 || workspaceLayers.Any(wl =>
                                    wl.UniqueId == x.Product.UniqueId)).ToList());
                    }
                }
            }

            // Everything after this call reads state that already includes this message's changes.
            next(message);

            switch (message.MessageType)
            {
                // Hides every visible layer, order 0 included, unlike the other branches.
                case "UnselectProject":
                    ClearLayers(store);
                    break;
                case "SelectWorkspaceMessage":
                case "SelectLinkMessage":
                    {
                        var appState = store.State;
                        var boreholeId = appState.NavigationState.BoreholeId;
                        // Stops when no borehole is open, or when the message names a project
                        // other than the one on screen; a project-specific message with a null
                        // project id still goes on.
                        if (boreholeId == null || (message is IProjectSpecific projectSpecific && projectSpecific.ProjectId != null && projectSpecific.ProjectId != appState.NavigationState.ProjectId))
                        {
                            break;
                        }

                        var projectId = appState.NavigationState.ProjectId;
                        var project = store.State.GetProject(projectId);
                        // The open borehole must be one of the project's boreholes; a null entry
                        // for it also ends the work below.
                        if (project.Boreholes == null || !project.Boreholes.ContainsKey(appState.NavigationState.BoreholeId))
                        {
                            break;
                        }

                        var borehole = project.Boreholes?[appState.NavigationState.BoreholeId];

                        if (borehole == null)
                        {
                            break;
                        }

                        // Layers above order 0 are hidden before the workspace's own layers are
                        // shown, so a workspace switch does not keep the previous workspace's
                        // layers. If sensors or the selected workspace turn out to be missing
                        // below, the view is left with only order 0 layers.
                        foreach (var configuredLayer in (appState.GetDefaultLayerConfig()?.VisibleLayers ?? Enumerable.Empty<Mitatix.App.Common.Services.Image.ConfiguredLayer>()).Where(x => x.Order > 0))
                        {
                            store.Dispatch(new HideLayerMessage(configuredLayer.Product.UniqueId));
                        }

                        // If it is one of our new workspace types, render the images out
                        var sensors = borehole.ImageProducts.Sensors;
                        if (sensors == null)
                        {
                            break;
                        }

                        var workspace = project?.SelectedWorkspace;
                        if (workspace == null)
                        {
                            break;
                        }

                        // If Options or ImagesSideBySide is missing, the layers are overlaid.
                        if (workspace?.Options?.ImagesSideBySide ?? false)
                        {
                            store.Dispatch(new HorizontalStackLayersMessage());
                        }
                        else
                        {
                            store.Dispatch(new OverlayLayersMessage());
                        }

                        // Visible workspace layers are shown in ascending Order, so the
                        // ShowLayerMessages reach the store in that order.
                        var layers = (workspace.Layers ?? Enumerable.Empty<WorkspaceLayer>())
                            .OrderBy(x => x.Order)
                            .Where(x => x.Visible) ?? Enumerable.Empty<WorkspaceLayer>();

                        foreach (var workspaceLayer in layers)
                        {
                            // A workspace layer with no matching product in this borehole's
                            // sensors is skipped without a message.
                            var product = FindProduct(sensors, workspaceLayer.UniqueId);
                            if (product != null)
                            {
                                store.Dispatch(new ShowLayerMessage(projectId, boreholeId, product, workspaceLayer));
                            }
                        }

                        break;
                    }
                // Runs after each shown layer, including those dispatched above, to link
                // configured layers to the selected workspace's layer with the same UniqueId.
                case "ShowLayerMessage":
                    {
                        var appState = store.State;
                        var projectId = appState.NavigationState.ProjectId;
                        if (projectId == null || AppStateSelectors.GetProject(store.State, projectId).SelectedWorkspace?.Layers == null)
                        {
                            break;
                        }
                        foreach (var layer in store.State.GetDefaultLayerConfig()?.VisibleLayers ?? Enumerable.Empty<Mitatix.App.Common.Services.Image.ConfiguredLayer>())
                        {
                            // Only layers that are still unlinked and have a product are touched.
                            // The link is set directly on the configured layer object in state
                            // rather than through a message, and it stays null when the workspace
                            // has no match.
                            if (layer.Order > 0 && layer.WorkspaceLayer == null && layer.Product != null)
                            {
                                var workspaceLayer = AppStateSelectors.GetProject(store.State, projectId).SelectedWorkspace.Layers.FirstOrDefault(x => x.UniqueId == layer.Product.UniqueId);
                                layer.WorkspaceLayer = workspaceLayer;
                            }
                        }
                        break;
                    }
                // The workspace is looked up from the navigation project id, not taken from the
                // saved workspace on the message.
                case "SaveWorkspaceSuccess":
                    {
                        // We saved a new workspace, so we need to adjust the overlayLayers workspace layer
                        var appState = store.State;
                        var projectId = appState.NavigationState.ProjectId;
                        if (projectId != null)
                        {
                            var project = AppStateSelectors.GetProject(store.State, projectId);
                            if (project.SelectedWorkspace?.Layers != null)
                            {
                                foreach (var layer in store.State.GetDefaultLayerConfig()?.VisibleLayers ?? Enumerable.Empty<Mitatix.App.Common.Services.Image.ConfiguredLayer>())
                                {
                                    // Order 0 layers are left alone; every other visible layer is
                                    // either hidden or pointed at the saved workspace's layer
                                    // object with the same UniqueId.
                                    if (layer.Order > 0)
                                    {
                                        var workspaceLayer = project.SelectedWorkspace.Layers.FirstOrDefault(x => x.UniqueId == layer.Product.UniqueId);
                                        if (workspaceLayer == null)
                                        {
                                            // This should not be showing in the new workspace, so remove it
                                            store.Dispatch(new HideLayerMessage(layer.Product.UniqueId));
                                        }
                                        else
                                        {
                                            layer.WorkspaceLayer = workspaceLayer;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Nothing is set up ahead of time; all the work happens in Handle.
        /// </summary>
        public void Initialize(IStore<AppState> store)
        {
        }

        /// <summary>
        /// Searches sensors, then their sections, then their subsections, and returns the first
        /// subsection whose UniqueId matches, or null. Null section and subsection lists count as
        /// empty, but the sensors sequence itself must not be null, which the caller checks first.
        /// </summary>
        private ImageProductSubSection FindProduct(IEnumerable<ImageProductSensor> sensors, string uniqueId)
        {
            foreach (var sensor in sensors)
            {
                var sections = sensor.Sections;
                foreach (var section in sections ?? Enumerable.Empty<ImageProductSection>())
                {
                    var subSections = section.SubSections;
                    foreach (var subSection in subSections ?? Enumerable.Empty<ImageProductSubSection>())
                    {
                        if (subSection.UniqueId == uniqueId)
                        {
                            return subSection;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Dispatches one HideLayerMessage for each visible layer of the default configuration.
        /// </summary>
        private void ClearLayers(IStore<AppState> store)
        {
            foreach (var configuredLayer in store.State.GetDefaultLayerConfig()?.VisibleLayers ?? Enumerable.Empty<Mitatix.App.Common.Services.Image.ConfiguredLayer>())
            {
                store.Dispatch(new HideLayerMessage(configuredLayer.Product.UniqueId));
            }
        }
    }
}
