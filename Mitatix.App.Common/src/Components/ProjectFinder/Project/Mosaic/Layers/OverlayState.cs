/*
 * Reducer state for the mosaic's layer overlay: the visible layers, availability, layout flags and
 * a change stamp. Reduce mutates the given instance and its ConfiguredLayer objects in place and
 * returns that same instance for every message. Most layer and layout changes set
 * LayersChangedDate to DateTime.Now. LayersNotAvailable, an already-shown ShowLayer and the
 * download-progress cases leave the stamp as it is; the progress cases only update LoadCount on
 * existing layers. Only SideBySide and ShowFullBorehole are serialized by Newtonsoft.Json, since
 * the other properties carry JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class OverlayState
    {
        /// <summary>
        /// Starts empty, so the Linq calls in Reduce can run before any LayersConfiguredMessage has
        /// arrived.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ConfiguredLayer> VisibleLayers { get; set; } = Enumerable.Empty<ConfiguredLayer>();

        [JsonIgnore]
        public bool IsAvailable { get; set; }

        [JsonIgnore]
        public DateTime LayersChangedDate { get; set; }

        /// <summary>
        /// Set true by StartWorkspaceEditMessage and cleared on project selection changes, edit
        /// cancel and workspace delete; after a save it follows the message's New flag.
        /// </summary>
        [JsonIgnore]
        public bool CanRenameLayer { get; set; }

        public bool SideBySide { get; set; }

        public bool ShowFullBorehole { get; set; }

        public static OverlayState Reduce(OverlayState state, Message message)
        {
            switch (message.MessageType)
            {
                case "UnselectProject":
                case "SelectProject":
                case CancelWorkspaceEditMessage.Type:
                case DeleteWorkspaceSuccess.Type:
                    state.CanRenameLayer = false;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case ReorderLayerMessage.Type:
                {
                    var reorderMessage = message.To<ReorderLayerMessage>();

                    // Gives the PlaceAbove layer the sort key PlaceBelow.Order + 0.5, so it lands
                    // right after PlaceBelow, while the rest keep their Order. Example: A(0),
                    // B(1), C(2) with PlaceAbove A and PlaceBelow C gives keys 2.5, 1 and 2, so
                    // the order is B, C, A. ToList fixes this sequence before the loop rewrites
                    // Order.
                    var toBeShifted = state.VisibleLayers.OrderBy(x => x == reorderMessage.PlaceAbove ? reorderMessage.PlaceBelow.Order + 0.5 : x.Order).ToList();

                    // Both Order and DisplayGroup are renumbered in the new sequence.
                    var layerOrderNumber = toBeShifted.FirstOrDefault()?.Order ?? 0;
                    var displayOrderNumber = toBeShifted.FirstOrDefault()?.DisplayGroup ?? 0;

                    // Numbering starts from the first sorted layer's own values, so in the example
                    // B, C, A become Order 1, 2, 3, and DisplayGroup counts up from B's group the
                    // same way. An empty list skips the loop.
                    foreach (var shifted in toBeShifted)
                    {
                        shifted.DisplayGroup = displayOrderNumber;
                        shifted.Order = layerOrderNumber;
                        layerOrderNumber++;
                        displayOrderNumber++;
                    }

                    state.LayersChangedDate = DateTime.Now;

                    return state;
                }
                case "RenameLayerForWorkspaceMessage":
                {
                    // The layer is matched by product UniqueId against the workspace layer's
                    // UniqueId. The replacement copies product, opacity, Order and DisplayGroup
                    // but takes the new workspace layer, and it is appended at the end of the
                    // list, so its list position changes while Order stays. With no match, the
                    // list is reassigned unchanged.
                    var editLayerForWorkspaceMessage = message.To<EditLayerForWorkspaceMessage>();
                    var visibleLayersState = state.VisibleLayers.ToList();
                    var layerToEdit = visibleLayersState.FirstOrDefault(x =>
                        x.Product.UniqueId == editLayerForWorkspaceMessage.WorkspaceLayer.UniqueId);

                    if (layerToEdit != null)
                    {
                        visibleLayersState.Remove(layerToEdit);
                        var renamedLayer = new ConfiguredLayer(layerToEdit.Product, layerToEdit.Opacity,
                            layerToEdit.Order, editLayerForWorkspaceMessage.WorkspaceLayer)
                        {
                            DisplayGroup = layerToEdit.DisplayGroup
                        };
                        visibleLayersState.Add(renamedLayer);
                    }
                    
                    state.VisibleLayers = visibleLayersState;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                }
                case SelectWorkspaceMessage.Type:
                case ShowSpectralClassificationMessage.Type:
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case StartWorkspaceEditMessage.Type:
                    state.CanRenameLayer = true;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case SaveWorkspaceSuccess.Type:
                    var saveSuccessMessage = message.To<SaveWorkspaceSuccess>();
                    // Renaming stays enabled after a save only when the message's New flag is
                    // true.
                    state.CanRenameLayer = saveSuccessMessage.New;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case MosaicImagesStatusChangedMessage.Type:
                    var statusChangedMessage = message.To<MosaicImagesStatusChangedMessage>();
                    state.ShowFullBorehole = statusChangedMessage.Enabled;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case OverlayLayersMessage.Type:
                    state.SideBySide = false;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case HorizontalStackLayersMessage.Type:
                    state.SideBySide = true;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case LayersConfiguredMessage.Type:
                    var layersConfiguredMessage = message.To<LayersConfiguredMessage>();

                    state.IsAvailable = true;
                    state.VisibleLayers = layersConfiguredMessage.Configuration;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case LayersNotAvailableMessage.Type:
                    // Dispatched by LayerConfigurationMiddleware when no background default layer
                    // is found.
                    state.IsAvailable = false;
                    state.VisibleLayers = Enumerable.Empty<ConfiguredLayer>();
                    return state;
                case ShowLayerMessage.Type:
                {
                    var addMessage = message.To<ShowLayerMessage>();

                    var currentLayers = state.VisibleLayers.ToList();

                    var layerAlreadyPresent = currentLayers.Any(x => x.Product.UniqueId == addMessage.ProductToAdd.UniqueId);

                    // A product that is already shown is not added twice, and the state is
                    // returned untouched.
                    if (layerAlreadyPresent) { return state; }

                    // The workspace opacity is used when it is above 0, capped at 1; a missing
                    // workspace layer makes the lifted comparison false. Examples: 1.4 gives 1,
                    // 0.3 gives 0.3, and 0 or null gives 0.5.
                    var opacity = addMessage?.WorkspaceLayer?.Opacity > 0
                        ? Math.Min(addMessage.WorkspaceLayer.Opacity, 1d)
                        : 0.5;

                    // Order is the current count, so the new layer comes after all others in
                    // Order; its DisplayGroup is decided below.
                    var newLayer = new ConfiguredLayer(addMessage.ProductToAdd, opacity, currentLayers.Count, addMessage.WorkspaceLayer);

                    // Walks the existing layers by workspace Order, with layers that have no
                    // workspace layer sorting as 0, and runs a counter from the lowest
                    // DisplayGroup. Every layer advances the counter. Layers without a workspace
                    // layer, and those not after the new one, keep their DisplayGroup. At the
                    // first layer whose workspace Order exceeds the new one's, the new layer takes
                    // the counter and each later layer is renumbered after it. Example: X (no
                    // workspace), Y (order 1), Z (order 3), groups from 0, adding order 2: new
                    // gets 2 and Z gets 3.
                    var orderedLayers = state.VisibleLayers.OrderBy(x => x.WorkspaceLayer?.Order ?? 0);

                    var displayOrderNumber = state.VisibleLayers.Any()
                        ? state.VisibleLayers.Min(x => x.DisplayGroup)
                        : 0;
                    var newLayerPlaced = false;

                    foreach (var layer in orderedLayers)
                    {
                        if (layer.WorkspaceLayer == null)
                        {
                            displayOrderNumber++;
                            continue;
                        }

                        if (addMessage.WorkspaceLayer != null && layer.WorkspaceLayer.Order > addMessage.WorkspaceLayer.Order)
                        {
                            // The new layer is placed only once, before the first later layer.
                            if (!newLayerPlaced)
                            {
                                newLayerPlaced = true;
                                newLayer.DisplayGroup = displayOrderNumber;
                                displayOrderNumber++;
                            }

                            layer.DisplayGroup = displayOrderNumber;

                        }
                        displayOrderNumber++;

                    }

                    // If no later layer was found, including when the new layer has no workspace
                    // layer, it takes the counter after all layers, that is the lowest group plus
                    // the layer count.
                    if (!newLayerPlaced)
                    {
                        newLayer.DisplayGroup = displayOrderNumber;
                    }

                    currentLayers.Add(newLayer);
                    state.VisibleLayers = currentLayers;
                    state.LayersChangedDate = DateTime.Now;

                    return state;
                }
                case HideLayerMessage.Type:
                {
                    var removeMessage = message.To<HideLayerMessage>();

                    // Drops every layer with the given product UniqueId, then closes the gaps by
                    // renumbering DisplayGroup from 0 in existing group order; Order is not
                    // touched. Example: groups 0, 2, 5 become 0, 1, 2.
                    var leftoverLayers = state.VisibleLayers.Where(x => x.Product.UniqueId != removeMessage.UniqueId)
                        .ToList();

                    var displayOrderNumber = 0;
                    foreach (var layer in leftoverLayers.OrderBy(x => x.DisplayGroup))
                    {
                        layer.DisplayGroup = displayOrderNumber;
                        displayOrderNumber++;
                    }

                    state.VisibleLayers = leftoverLayers;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                }
                case ChangeLayerMessage.Type:
                {
                    var changeMessage = message.To<ChangeLayerMessage>();

                    var currentLayers = state.VisibleLayers.ToList();
                    // List.Remove drops the first element equal to ModifiedLayer; if none is
                    // equal, nothing is removed and the copy is still appended. The copy keeps
                    // product, opacity, Order and DisplayGroup, but its workspace layer is null.
                    currentLayers.Remove(changeMessage.ModifiedLayer);
                    var layerToAdd = new ConfiguredLayer(changeMessage.ModifiedLayer.Product,
                        changeMessage.ModifiedLayer.Opacity, changeMessage.ModifiedLayer.Order, null)
                    {
                        DisplayGroup = changeMessage.ModifiedLayer.DisplayGroup
                    };
                    currentLayers.Add(layerToAdd);
                    state.VisibleLayers = currentLayers;
                    state.LayersChangedDate = DateTime.Now;

                    return state;
                }
                case LayerDownloadsProgressChangeMessage.Type:
                {
                    var progressUpdate = message.To<LayerDownloadsProgressChangeMessage>();
                    // LoadCount is updated in place on the matching layer; an unknown LayerId is
                    // ignored.
                    var targetLayer = state.VisibleLayers.FirstOrDefault(x => x.Product.UniqueId == progressUpdate.LayerId);

                    if (targetLayer != null)
                    {
                        targetLayer.LoadCount = progressUpdate.Count;
                    }

                    return state;
                }
                case AllLayerDownloadsDoneMessage.Type:
                {
                    foreach (var layer in state.VisibleLayers)
                    {
                        layer.LoadCount = 0;
                    }
                    return state;
                }
                case LayerDownloadsCompleteMessage.Type:
                {
                    var donwloadComplete = message.To<LayerDownloadsCompleteMessage>();

                    var targetLayer =
                        state.VisibleLayers.FirstOrDefault(x => x.Product.UniqueId == donwloadComplete.LayerId);

                    if (targetLayer != null)
                    {
                        targetLayer.LoadCount = 0;
                    }

                    return state;
                }
                case AllLayerDownloadsProgressChangeMessage.Type:
                {
                    var donwloadComplete = message.To<AllLayerDownloadsProgressChangeMessage>();

                    foreach (var layer in state.VisibleLayers)
                    {
                        // TryGetValue leaves loadCount at its default when the id is missing, so
                        // layers absent from the map are reset rather than kept.
                        donwloadComplete.LayerDownloads.TryGetValue(layer.Product.UniqueId, out var loadCount);
                        layer.LoadCount = loadCount;
                    }


                    return state;
                }

                default:
                    return state;
            }
        }
    }
}
