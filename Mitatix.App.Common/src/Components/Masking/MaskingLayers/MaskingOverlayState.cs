/*
 * Store slice for the layers shown while masking: the configured layers, whether they overlay each
 * other or sit side by side, and the download count of each layer. Reduce dispatches on the
 * message type string, changes the given state or its layer objects in place, and returns the same
 * instance for every message, unknown ones included. A configured message replaces the whole layer
 * list, and download messages later update counts on the layers found by product or overlay id.
 * Only NotOverlay is serialized, because the other properties carry JsonIgnore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.Masking.Image;
using Mitatix.App.Common.Components.Masking.MaskingLayers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers
{
    public class MaskingOverlayState
    {
        [JsonIgnore]
        public bool IsAvailable { get; set; }

        [JsonIgnore]
        public DateTime LayersChangedDate { get; set; }

        /// <summary>
        /// Starts empty rather than null, so the Any, Max and FirstOrDefault calls in Reduce work
        /// before any layers are configured.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<MaskedConfiguredLayer> ConfiguredLayers { get; set; } = Enumerable.Empty<MaskedConfiguredLayer>();

        /// <summary>
        /// True after a horizontal stack message and false after an overlay message.
        /// </summary>
        public bool NotOverlay { get; set; }

        public static MaskingOverlayState Reduce(MaskingOverlayState state, Message message)
        {
            switch (message.MessageType)
            {
                case "OverlayLayersMessage":
                    state.NotOverlay = false;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                case "HorizontalStackLayersMessage":
                    state.NotOverlay = true;
                    state.LayersChangedDate = DateTime.Now;
                    return state;
                // Clears the layers without stamping LayersChangedDate.
                case "LayersNotAvailableMessage":
                    state.IsAvailable = false;
                    state.ConfiguredLayers = Enumerable.Empty<MaskedConfiguredLayer>();
                    return state;
                case BoxMaskingLayersConfiguredMessage.Type:
                    var boxMessage = message.To<BoxMaskingLayersConfiguredMessage>();

                    List<MaskedConfiguredLayer> newBoxConfiguredLayers = new List<MaskedConfiguredLayer>();

                    foreach (ImageProductSubSection subSection in boxMessage.ProductsToAdd)
                    {
                        // The last argument is the index in the new list, so layers are numbered
                        // 0, 1, 2 in message order.
                        var maskedProduct = new MaskedConfiguredLayer(subSection, 50d, newBoxConfiguredLayers.Count);
                        // DisplayGroup is read from the old layers, not from the new list, so
                        // every new layer gets the same group: one above the previous maximum, or
                        // 0 when there were no layers. Example: old groups 0 and 1 give every new
                        // layer group 2.
                        maskedProduct.DisplayGroup = state.ConfiguredLayers.Any() ? state.ConfiguredLayers.Max(x => x.DisplayGroup) + 1 : 0;
                        newBoxConfiguredLayers.Add(maskedProduct);
                    }

                    state.ConfiguredLayers = newBoxConfiguredLayers;

                    state.LayersChangedDate = DateTime.Now;
                    return state;

                case CoreMaskingLayersConfiguredMessage.Type:
                    var coreMessage = message.To<CoreMaskingLayersConfiguredMessage>();

                    List<MaskedConfiguredLayer> newCoreConfiguredLayers = new List<MaskedConfiguredLayer>();

                    foreach (KeyValuePair<ImageProductSubSection, ImageProductSubSection> kvp in coreMessage.ProductsToAdd)
                    {
                        // Each dictionary pair becomes one layer built from its key and value, and
                        // the dictionary's enumeration order sets each layer's index.
                        var maskedProduct = new MaskedConfiguredLayer(kvp.Key, kvp.Value, 50d, newCoreConfiguredLayers.Count);
                        maskedProduct.DisplayGroup = state.ConfiguredLayers.Any() ? state.ConfiguredLayers.Max(x => x.DisplayGroup) + 1 : 0;
                        newCoreConfiguredLayers.Add(maskedProduct);
                    }

                    state.ConfiguredLayers = newCoreConfiguredLayers;

                    state.LayersChangedDate = DateTime.Now;
                    return state;

                case "LayerDownloadsProgressChangeMessage":
                    var progressUpdate = message.To<LayerDownloadsProgressChangeMessage>();
                    // Only the first layer whose product id matches is updated. The overlay match
                    // is looked up separately, so one id can update both counts, on the same layer
                    // or on different layers.
                    var layer = state.ConfiguredLayers.FirstOrDefault(x => x.Product.UniqueId == progressUpdate.LayerId);
                    if (layer != null)
                    {
                        layer.LoadCount = progressUpdate.Count;
                    }

                    var overlayLayer = state.ConfiguredLayers.FirstOrDefault(x => x.Overlay?.UniqueId == progressUpdate.LayerId);
                    if (overlayLayer != null)
                    {
                        overlayLayer.OverlayLoadCount = progressUpdate.Count;
                    }

                    return state;
                // Resets the counts of every layer to zero, whatever their current values.
                case "AllLayerDownloadsDoneMessage":
                    foreach (var layerDone in state.ConfiguredLayers)
                    {
                        layerDone.LoadCount = 0;
                        layerDone.OverlayLoadCount = 0;
                    }
                    return state;
                case "LayerDownloadsCompleteMessage":
                    var donwloadComplete = message.To<LayerDownloadsCompleteMessage>();
                    // Matches layers the same way as the progress case, but resets the matched
                    // counts to zero.
                    var doneLayer = state.ConfiguredLayers.FirstOrDefault(x => x.Product.UniqueId == donwloadComplete.LayerId);
                    if (doneLayer != null)
                    {
                        doneLayer.LoadCount = 0;
                    }

                    var doneOverlayLayer = state.ConfiguredLayers.FirstOrDefault(x => x.Overlay?.UniqueId == donwloadComplete.LayerId);
                    if (doneOverlayLayer != null)
                    {
                        doneOverlayLayer.OverlayLoadCount = 0;
                    }

                    return state;
                case "AllLayerDownloadsProgressChangeMessage":
                    var progressMessage = message.To<AllLayerDownloadsProgressChangeMessage>();
                    foreach (var singleLayer in state.ConfiguredLayers)
                    {
                        // TryGetValue leaves progress at its default when the id is missing, so a
                        // layer absent from the message has its count reset to that default rather
                        // than kept.
                        progressMessage.LayerDownloads.TryGetValue(singleLayer.Product.UniqueId, out var progress);
                        singleLayer.LoadCount = progress;

                        // Overlay counts are touched only for layers that have an overlay.
                        if (singleLayer.Overlay != null)
                        {
                            progressMessage.LayerDownloads.TryGetValue(singleLayer.Overlay.UniqueId, out var overlayProgress);
                            singleLayer.OverlayLoadCount = overlayProgress;
                        }
                    }

                    return state;
                default:
                    return state;
            }
        }
    }
}
