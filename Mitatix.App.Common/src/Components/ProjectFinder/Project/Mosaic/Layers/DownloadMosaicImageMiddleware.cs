/*
 * Redux middleware that starts mosaic image downloads for a borehole when layers are shown,
 * changed or configured, or when masking products are added. It also re-requests images whose last
 * fetch recorded an error. Each case forwards the message, looks up the borehole state from the
 * message's project and borehole ids, and passes every product to DownloadMosaicImage. That method
 * skips products already being fetched and dispatches a DownloadMosaicImage message holding the
 * injected downloader. The UpdateMosaicImage case instead calls the downloader directly.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.Masking.MaskingLayers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    public class DownloadMosaicImageMiddleware : Redux.IMiddleware<AppState>
    {
        /// <summary>
        /// Shared by every case: it is handed to each dispatched download message and called
        /// directly for UpdateMosaicImage.
        /// </summary>
        private readonly IImageProductDownloader _imageDownloader;

        public DownloadMosaicImageMiddleware(IImageProductDownloader imageDownloader) => _imageDownloader = imageDownloader;

        public void Handle(Redux.IStore<AppState> store, Action<Message> next, Message message)
        {
            // Forwards the message before acting on it, so the store.State read by every case
            // below is taken after the rest of the chain has handled the message.
            next(message);

            switch (message.MessageType)
            {
                case UpdateMosaicImageMessage.Type:
                    var updateMosaicImageMessage = message.To<UpdateMosaicImageMessage>();

                    var boreholeId = updateMosaicImageMessage.BoreholeId;
                    var projectId = updateMosaicImageMessage.ProjectId;

                    // Updates the image through the downloader at once; no fetch-state check or
                    // dispatch happens on this path.
                    _imageDownloader.UpdateMosaicImage(boreholeId, updateMosaicImageMessage.Product);
                    break;
                case ShowLayerMessage.Type:
                    var showLayerMessage = message.To<ShowLayerMessage>();
                    boreholeId = showLayerMessage.BoreholeId;
                    projectId = showLayerMessage.ProjectId;
                    var boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);
                    DownloadMosaicImage(showLayerMessage.ProductToAdd, boreholeState, store.Dispatch);
                    break;
                case ChangeLayerMessage.Type:
                    var changeLayerMessage = message.To<ChangeLayerMessage>();
                    boreholeId = changeLayerMessage.BoreholeId;
                    projectId = changeLayerMessage.ProjectId;
                    boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);
                    DownloadMosaicImage(changeLayerMessage.ModifiedLayer.Product, boreholeState, store.Dispatch);
                    break;
                case LayersConfiguredMessage.Type:
                    var layersConfiguredMessage = message.To<LayersConfiguredMessage>();
                    boreholeId = layersConfiguredMessage.BoreholeId;
                    projectId = layersConfiguredMessage.ProjectId;
                    boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);

                    // Each configured layer is requested separately; products already fetching are
                    // skipped inside DownloadMosaicImage.
                    foreach (var layer in layersConfiguredMessage.Configuration)
                    {
                        DownloadMosaicImage(layer.Product, boreholeState, store.Dispatch);
                    }
                    break;
                // These two cases match literal type strings and read the message as the matching
                // configured-masking-layers type; the static type of ProductsToAdd decides which
                // DownloadMosaicImages overload runs.
                case "AddBoxMaskingLayersMessage":
                    var addBoxMaskingLayersMessage = message.To<BoxMaskingLayersConfiguredMessage>();
                    boreholeId = addBoxMaskingLayersMessage.BoreholeId;
                    projectId = addBoxMaskingLayersMessage.ProjectId;
                    boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);
                    DownloadMosaicImages(addBoxMaskingLayersMessage.ProductsToAdd, boreholeState, store.Dispatch);
                    break;
                case "AddCoreMaskingLayersMessage":
                    var addCoreMaskingLayersMessage = message.To<CoreMaskingLayersConfiguredMessage>();
                    boreholeId = addCoreMaskingLayersMessage.BoreholeId;
                    projectId = addCoreMaskingLayersMessage.ProjectId;
                    boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);
                    DownloadMosaicImages(addCoreMaskingLayersMessage.ProductsToAdd, boreholeState, store.Dispatch);
                    break;
                case DownloadFailedMosaicImages.Type:
                    var downloadFailedImagesMessage = message.To<DownloadFailedMosaicImages>();
                    boreholeId = downloadFailedImagesMessage.BoreholeId;
                    projectId = downloadFailedImagesMessage.ProjectId;
                    boreholeState = AppStateSelectors.GetBoreholeState(store.State, projectId, boreholeId);

                    // A missing borehole ends Handle here; the message has already been forwarded
                    // above.
                    if (boreholeState == null)
                    {
                        return;
                    }

                    // Only layers visible in the default layer configuration are retried, and only
                    // when their mosaic image state exists and holds an ErrorMessage; IsFetching
                    // is not consulted on this path.
                    foreach (var layer in Selectors.GetDefaultLayerConfig(store.State).VisibleLayers)
                    {
                        var imageState = boreholeState.ImageProducts.MosaicImageFor(layer.Product.UniqueId);

                        if (imageState != null && imageState.ErrorMessage != null)
                        {
                            store.Dispatch(new DownloadMosaicImage(boreholeState._id, layer.Product, _imageDownloader, imageState.ModifiedDate));
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Requests each product in order; an empty sequence dispatches nothing.
        /// </summary>
        private void DownloadMosaicImages(IEnumerable<ImageProductSubSection> productsToAdd, BoreholeState boreholeState, Action<Message> dispatch)
        {
            foreach (var product in productsToAdd)
            {
                DownloadMosaicImage(product, boreholeState, dispatch);
            }
        }

        /// <summary>
        /// Each key is always requested and its value only when non-null, so an entry with a value
        /// produces two download requests.
        /// </summary>
        private void DownloadMosaicImages(Dictionary<ImageProductSubSection, ImageProductSubSection> productsToAdd, BoreholeState boreholeState, Action<Message> dispatch)
        {
            foreach (var product in productsToAdd)
            {
                DownloadMosaicImage(product.Key, boreholeState, dispatch);

                if (product.Value != null)
                {
                    DownloadMosaicImage(product.Value, boreholeState, dispatch);
                }
            }
        }

        /// <summary>
        /// Shared end point of all download cases. A null borehole state does nothing. A product
        /// whose fetch state reports IsFetching is skipped, so repeated messages do not queue
        /// duplicate downloads. Otherwise a download message is dispatched with the borehole id,
        /// the product, the downloader and the fetch state's ModifiedDate.
        /// </summary>
        private void DownloadMosaicImage(ImageProductSubSection product, BoreholeState boreholeState, Action<Message> dispatch)
        {
            if (boreholeState == null)
            {
                return;
            }

            var fetchState = boreholeState.ImageProducts.MosaicImageFor(product.UniqueId);

            if (fetchState.IsFetching)
            {
                return;
            }

            dispatch(new DownloadMosaicImage(boreholeState._id, product, _imageDownloader, fetchState.ModifiedDate));
        }

        /// <summary>
        /// Nothing to set up; the middleware only reacts in Handle.
        /// </summary>
        public void Initialize(Redux.IStore<AppState> store){}
    }
}
