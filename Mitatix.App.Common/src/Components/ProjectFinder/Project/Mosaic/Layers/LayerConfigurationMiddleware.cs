/*
 * Redux middleware that builds a borehole's layer list when the borehole is selected or its
 * details arrive, then dispatches that list. Handle forwards each message first, so the store
 * already holds the new borehole state when ConfigureLayersForBorehole reads it. That method puts
 * a background default layer first. It then reattaches earlier visible layers and earlier
 * unmatched layers to this borehole's products through MatchingLayers. Unmatched layers are parked
 * in an instance list that lives across messages, and the result goes out as
 * LayersConfiguredMessage, or as LayersNotAvailableMessage when no background layer exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class LayerConfigurationMiddleware : IMiddleware<AppState>
    {
        public void Initialize(IStore<AppState> store)
        {}

        /// <summary>
        /// Parked layers: MatchingLayers appends those with no product in the current borehole, the
        /// next configuration pass feeds them back in, and only the details-success branch trims
        /// the older entries.
        /// </summary>
        private readonly List<ConfiguredLayer> _layersHiddenBecauseTheyAreMissing = new List<ConfiguredLayer>();

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            switch (message.MessageType)
            {
                case SelectBoreholeMessage.Type:
                    next(message);
                    var selectMessage = message.To<SelectBoreholeMessage>();
                    var boreholeState = store.State.GetBoreholeState(selectMessage.BoreholeId);
                    if (boreholeState == null || !boreholeState.HasData) { break; }
                    ConfigureLayersForBorehole(store, selectMessage.ProjectId, boreholeState);
                    break;
                case FetchBoreholeDetailsSuccess.Type:
                    next(message);
                    var detailsSuccess = message.To<FetchBoreholeDetailsSuccess>();
                    // Details that arrive for a borehole other than the one now navigated to leave
                    // the layers alone.
                    if (store.State.NavigationState.BoreholeId != detailsSuccess.BoreholeId) { break; }
                    var refetchedBorehole = store.State.GetBoreholeState(detailsSuccess.BoreholeId);

                    if (refetchedBorehole == null || !refetchedBorehole.HasData) { break; }
                    var previouslyHiddenCount = _layersHiddenBecauseTheyAreMissing.Count;
                    ConfigureLayersForBorehole(store, detailsSuccess.ProjectId, refetchedBorehole);
                    // Earlier hidden layers are dropped only after a details fetch; a plain selection
                    // keeps them for a later retry, and layers hidden just now are kept.
                    _layersHiddenBecauseTheyAreMissing.RemoveRange(0, previouslyHiddenCount);
                    break;
                default:
                    next(message);
                    break;
            }
        }

        private void ConfigureLayersForBorehole(IStore<AppState> store, string projectId, BoreholeState boreholeState)
        {
            // Take what the state can provide, if nothing, default to nothing.
            var currentlyConfiguredLayers =
                store.State.GetLayerConfigForBorehole(boreholeState._id).VisibleLayers?.ToList()
                ?? new List<ConfiguredLayer>();

            // Add back in any layers that may have been removed because we couldn't find a product we could display.
            var layersToConfigure = currentlyConfiguredLayers.Concat(_layersHiddenBecauseTheyAreMissing).ToList();

            var defaultLayers = new List<ConfiguredLayer>();

            // Null when the sensors are null or no section is a background section with
            // sub-sections; the reducer then empties VisibleLayers and clears IsAvailable.
            var defaultLayer = GetDefaultLayer(boreholeState.ImageProducts.Sensors);
            if (defaultLayer == null)
            {
                // couldn't find a default
                store.Dispatch(new LayersNotAvailableMessage());
                return;
            }

            defaultLayers.Add(defaultLayer);
            // MatchingLayers skips the lowest-Order entry, so with fewer than two entries there is
            // nothing to match and only the default is sent. Parked layers count too: one visible
            // layer plus one parked layer gives 2.
            if (layersToConfigure.Count > 1)
            {
                var matchingLayers = MatchingLayers(boreholeState.ImageProducts.Sensors, layersToConfigure);
                foreach (var matchingLayer in matchingLayers)
                {
                    // A product already in the list, such as the default's, or one found both
                    // among the visible and the parked layers, is added only once.
                    if (!defaultLayers.Any(x => x.Product?.UniqueId == matchingLayer.Product?.UniqueId))
                        defaultLayers.Add(matchingLayer);
                }
            }

            if (defaultLayers.FirstOrDefault() == null) return;

            store.Dispatch(new LayersConfiguredMessage(projectId, boreholeState._id, defaultLayers));
        }

        /// <summary>
        /// Looks each layer up by sensor name, then section name, then product UniqueId in this
        /// borehole's sensors. A hit overwrites the layer's Product in place with this borehole's
        /// sub-section and keeps the layer; a miss at any level parks it.
        /// </summary>
        private IEnumerable<ConfiguredLayer> MatchingLayers(IEnumerable<ImageProductSensor> sensors, IList<ConfiguredLayer> configuredLayers)
        {
            var sensorList = sensors as ImageProductSensor[] ?? sensors.ToArray();

            var retVal = new List<ConfiguredLayer>();

            // Ascending Order minus the first entry. configuredLayers is a list built before this
            // call, so parking layers inside the loop does not change what is iterated.
            foreach (var configuredLayer in configuredLayers.OrderBy(x => x.Order).Skip(1))
            {
                var foundMatches = sensorList.FirstOrDefault(x => x.Name == configuredLayer.SensorName);
                var section = foundMatches?.Sections.FirstOrDefault(x => x.Name == configuredLayer.SectionName);
                var layer = section?.SubSections.FirstOrDefault(x => x.UniqueId == configuredLayer.Product.UniqueId);
                if (layer != null)
                {
                    configuredLayer.Product = layer;
                    retVal.Add(configuredLayer);
                }
                else
                {
                    _layersHiddenBecauseTheyAreMissing.Add(configuredLayer);
                }

            }

            return retVal;

        }

        /// <summary>
        /// For each background section with sub-sections, picks the sub-section with the lowest
        /// DisplayOrder, keeping the first on ties, and wraps it with opacity 1, Order 0 and no
        /// workspace layer. Later qualifying sections overwrite earlier ones: sections with
        /// DisplayOrders {3, 1} then {2} yield the one with 2.
        /// </summary>
        private static ConfiguredLayer GetDefaultLayer(IEnumerable<ImageProductSensor> sensors)
        {
            if (sensors == null)
            {
                return null;
            }

            ConfiguredLayer defaultLayer = null;
            foreach (var sensor in sensors)
            {
                foreach (var section in sensor.Sections)
                {
                    if (section.IsBackground && section.SubSections.Count > 0)
                    {
                        ImageProductSubSection subSectionToUse = null;
                        foreach (var subSection in section.SubSections)
                        {
                            if (subSectionToUse == null || subSectionToUse.DisplayOrder > subSection.DisplayOrder)
                            {
                                subSectionToUse = subSection;
                            }
                        }

                        if (subSectionToUse != null)
                        {
                            defaultLayer = new ConfiguredLayer(subSectionToUse, 1, 0, null);
                        }
                    }
                }
            }

            return defaultLayer;
        }
    }
}
