/*
 * Keeps one tray image in mask editing in step with the Redux AppState. It builds one
 * MaskingBoxLayer per configured layer from the box's products and drives a loader and the QAQC
 * status icons. Init must set the ids before Start dispatches the one-time box detail fetch.
 * Update then reads the state and uses date-keyed DidChange checks to decide when to rebuild
 * layers, reset the loader, recompute icons or forward the quick-pass override. Layers live both
 * in _layerMap, keyed by configured layer, and in BoxLayers for binding. Container size, rotation
 * and quality are cached so that layers created later receive the same values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.Image;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using System.Windows.Input;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    public class TrayMaskEditingImageViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Shown by SetLoaderStatus once the box has stopped loading without reporting its own
        /// download error message.
        /// </summary>
        private const string NoLayersErrorMessage = "The data is not available yet.";

        /// <summary>
        /// Each read of the property builds a new MvxCommand, and running it dispatches the request
        /// to edit this tray's box mask.
        /// </summary>
        public ICommand SelectTrayCommand
        {
            get
            {
                return new MvxCommand(DisplayBoxMaskEditing);
            }
        }

        /// <summary>
        /// GetPath returns this when a product has no Modified date, and IsDisplayingAllImages
        /// treats a layer with a null URI as not yet loaded.
        /// </summary>
        public const string NotAvailableUri = null;

        private readonly IImagePathProvider _pathProvider;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IStore<AppState> _store;
        private readonly ICoreMaskImageService _coreMaskImageService;

        /// <summary>
        /// Taken from the navigation state in Update, unlike ProjectId and BoreholeId from Init;
        /// QAQC lookups and DisplayBoxMaskEditing use these.
        /// </summary>
        private string _projectId;
        private string _boreholeId;

        private bool _loaded;

        /// <summary>
        /// Makes FetchBoxDetail dispatch at most once, whether it is reached from Start or from the
        /// loader's action.
        /// </summary>
        private bool _detailFetched;

        public string ProjectId { get; private set; }

        public string BoreholeId { get; private set; }

        public string BoxId { get; private set; }

        public bool IsNotOverlayed { get; set; }

        public LoaderViewModel Loader { get; }

        /// <summary>
        /// Keyed by configured-layer instance, but AddLayer and RemoveLayer look entries up by
        /// Product.UniqueId; each value is the same object held in BoxLayers.
        /// </summary>
        private readonly IDictionary<MaskedConfiguredLayer, MaskingBoxLayer> _layerMap = new Dictionary<MaskedConfiguredLayer, MaskingBoxLayer>();

        public ObservableCollection<MaskingBoxLayer> BoxLayers { get; } = new ObservableCollection<MaskingBoxLayer>();

        public int DisplayGrouping { get; set; } = -1;

        private bool _isVisible;

        /// <summary>
        /// Quality, container size and rotation are cached here because AddLayer applies them to
        /// every layer it creates or updates.
        /// </summary>
        private Mitatix.App.Common.Services.Image.DisplayQuality _quality = Mitatix.App.Common.Services.Image.DisplayQuality.None;

        private double _containerWidth;

        private double _containerHeight;

        private double _containerAspectRatio;

        private int _rotation;


        /// <summary>
        /// The _canShow flags come from the selected filter's name and the nullable flags from QAQC
        /// metadata; the Show properties below combine one of each.
        /// </summary>
        private bool _canShowNotPassedQAQC;
        private bool? _passedQAQC;
        private bool _canShowPassedQAQC;
        private bool _canShowRejected;
        private bool? _isRejected;
        private string _rejectReason;
        private bool _canShowEdited;
        private bool? _isEdited;


        public TrayMaskEditingImageViewModel(IStore<AppState> store, IImagePathProvider pathProvider, IMvxViewModelLoader viewModelLoader, ICoreMaskImageService coreMaskImageService) : base(store)
        {
            _pathProvider = pathProvider;
            _viewModelLoader = viewModelLoader;
            _store = store;
            _coreMaskImageService = coreMaskImageService;
            // The loader starts out loading, without a spinner, and is given FetchBoxDetail as its
            // action.
            Loader = new LoaderViewModel(FetchBoxDetail)
            {
                LoadingMessage = "Loading Tray...",
                IsLoading = true,
                ShowSpinner = false
            };
        }

        /// <summary>
        /// Required initialiser used to hold local storage for post-constructor initialisation.
        /// </summary>
        public virtual void Init(string projectId, string boreholeId, string boxId)
        {
            // These ids feed the fetch in Start and the box-state selector in Update, so Init has
            // to run before Start.
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
        }

        public override void Start()
        {
            base.Start();
            FetchBoxDetail();
        }

        /// <summary>
        /// Dispatches the fetch data action for this component's Container
        /// </summary>
        private void FetchBoxDetail()
        {
            if (_detailFetched)
            {
                return;
            }
            _detailFetched = true;
            // Asks the store for this box's detail; Update picks up the result once it appears in
            // the box state.
            Dispatch(ProjectFinder.Project.Mosaic.Boxes.ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, BoxId));
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        private void DisplayBoxMaskEditing()
        {
            // Pairs the Init BoxId with the borehole id from navigation state, not with
            // BoreholeId.
            Dispatch(Messages.ActionCreator.UserRequestToEditBoxMaskTrayImage(BoxId, _boreholeId));
        }

        protected override void Update(AppState appState)
        {
            var state = appState.MaskingState;

            var boxState = AppStateSelectors.GetBoxState(appState, ProjectId, BoreholeId, BoxId);

            // Without box state nothing is updated, including the navigation ids and the rotation.
            if (boxState == null)
            {
                return;
            }

            _projectId = appState.NavigationState.ProjectId;

            _boreholeId = appState.NavigationState.BoreholeId;
            // Rotation is stored before the products check so later container-size updates already
            // use it.
            _rotation = boxState.Rotation;

            // With no products, the current layers and loader status are left as they are.
            if (boxState.BoxProducts == null || boxState.BoxProducts.Count == 0)
            {
                return;
            }

            // The single | evaluates both DidChange calls even when the first returns true, so
            // each keyed date is checked on every pass.
            if (DidChange(boxState.ChangedDate, "boxState.ChangedDate") | DidChange(Selectors.GetDefaultLayerConfig(state).LayersChangedDate, "state.GetDefaultLayerConfig().LayersChangedDate"))
            {

                var overlayState = Selectors.GetLayerConfigForBox(state, BoxId);
                ShowLayersForProducts(overlayState.ConfiguredLayers, boxState.BoxProducts);
                SetLoaderStatus(overlayState, boxState);
            }

            // The overlay flag is copied and announced only when it differs, which avoids needless
            // change notifications.
            if (state.OverlayState.NotOverlay != IsNotOverlayed)
            {
                IsNotOverlayed = state.OverlayState.NotOverlay;
                RaisePropertyChanged(() => IsNotOverlayed);
            }

            var updateQaqcState = QualityAssuranceStateSelectors.GetBoreholeQAQCStateUpdateObject(state.QualityAssurance, _projectId, _boreholeId);
            // The same non-short-circuit | is used here; icons are recomputed when the QAQC fetch,
            // the override or the selected filter date changes.
            if (DidChange(updateQaqcState.LastUpdated("state.QualityAssurance.Fetch.ChangedDate")) |
                DidChange(state.QualityAssurance.Override.ChangedDate, "state.QualityAssurance.Override.ChangedDate") |
                DidChange(state.BoxDisplayFilterState.SelectedFilterChangedDate, "state.BoxDisplayFilterState.SelectedFilterChangedDate"))
            {
                var updateMetaData = Selectors.GetSensorQAQCMetaDataForBox(state, _projectId, _boreholeId, BoxId);

                var editingState = appState.NavigationState.CurrentlyEditing;
                SetQaqcStatusIcons(updateMetaData, editingState, state.BoxDisplayFilterState.SelectedFilter);
            }

            if (DidChange(state.QualityAssurance.TrayMaskOverride.ChangedDate, "state.QualityAssurance.TrayMaskOverride.ChangedDate"))
            {
                UpdateQaqcQuickPass(state.QualityAssurance.TrayMaskOverride);
            }
        }

        /// <summary>
        /// Stops loading and clears the error once every layer has its image. Otherwise it mirrors
        /// the box's IsLoading flag, and when loading has ended it turns off retry and shows the
        /// box's download error or the default message.
        /// </summary>
        private void SetLoaderStatus(MaskingOverlayState overlayState, BoxState boxState)
        {
            if (IsDisplayingAllImages(overlayState))
            {
                Loader.IsLoading = false;
                Loader.ErrorMessage = null;
                return;
            }

            Loader.IsLoading = boxState.IsLoading;
            if (!Loader.IsLoading)
            {
                Loader.CanRetry = false;
                Loader.ErrorMessage = boxState.ImageDownloadErrorMessage ?? NoLayersErrorMessage;
            }
        }

        private bool IsDisplayingAllImages(MaskingOverlayState overlayState)
        {
            // Counts as fully loaded only when every configured layer has a mask URI, or, for a
            // layer without an overlay (box masking), its image URI. For example, 3 configured
            // layers with 2 masks resolved keeps the loader active.
            return overlayState.ConfiguredLayers.Count() == BoxLayers.Count(x => (x.ForMaskedConfiguredLayer.HasOverlay ? x.MaskUri : x.ImageUri) != null);
        }

        /// <summary>
        /// Setting true for the first time sets _loaded; the setter raises no property change.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                if (_isVisible && !_loaded)
                {
                    _loaded = true;
                }
            }
        }

        /// <summary>
        /// Returns early, leaving the previous icon state in place, when either the filter or the
        /// metadata is null. Otherwise it gives each layer its sensor's entry (null when none
        /// matches), resets all flags, and then fills them from the editing mode and the filter
        /// name.
        /// </summary>
        public void SetQaqcStatusIcons(BoxQAQCMetaDataDto metaData, NavigationState.EditingState editingState, Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters.BoxDisplayFilter selectedBoxDisplayFilter)
        {
            if (selectedBoxDisplayFilter == null)
            {
                return;
            }


           if ( metaData == null)
           {
               return;
           }

                foreach (var box in BoxLayers)
                {
                    var sensorMetaData = metaData.sensor.FirstOrDefault(x => x.sensorId == box.ForConfiguredLayer.Sensor);
                    box.SetQaqcStatusIcons(sensorMetaData, editingState, selectedBoxDisplayFilter);
                    box.UpdateMaskErrors();
                }


                _canShowNotPassedQAQC = false;
                _canShowPassedQAQC = false;
                _canShowRejected = false;
                _canShowEdited = false;

                _passedQAQC = null;
                _isRejected = null;
                _isEdited = null;


                // Editing states other than these two leave the nullable flags null, so none of
                // the Show properties can be true.
                switch (editingState)
                {
                    // Box mask editing mode?
                    case NavigationState.EditingState.BoxMaskEditing:
                    {
                        _passedQAQC = metaData.boxMaskQAQC;
                        // Counts as edited when any sensor entry has a box QAQCer; the core branch
                        // below checks coreMasker in the same way.
                        _isEdited = metaData.sensor.FirstOrDefault(x => x.boxQaqcer != null) != null;

                        break;
                    }
                    // Core mask editing mode?
                    case NavigationState.EditingState.CoreMaskEditing:
                    {
                        _passedQAQC = metaData.coreMaskQAQC;
                        _isRejected = metaData.coreMaskRejected;
                        _isEdited = metaData.sensor.FirstOrDefault(x => x.coreMasker != null) != null;
                        // The reject reason is read from the first sensor entry only.
                        _rejectReason = metaData.sensor.FirstOrDefault()?.coreMaskRejectedReason;

                        break;
                    }
                }


                // Names must match exactly, and any other filter name leaves every _canShow flag
                // false. For example, with "Ready for Edit" in core editing, coreMaskRejected true
                // shows the rejected icon, but the passed icon stays hidden even if coreMaskQAQC
                // is true.
                if (selectedBoxDisplayFilter.Name == "Not passed QAQC")
                {
                    _canShowNotPassedQAQC = true;
                    _canShowPassedQAQC = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "Ready for Edit")
                {
                    _canShowRejected = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "Ready for QAQC")
                {
                    _canShowNotPassedQAQC = true;
                    _canShowPassedQAQC = true;
                    _canShowEdited = true;
                }
                else if (selectedBoxDisplayFilter.Name == "All")
                {
                    _canShowNotPassedQAQC = true;
                    _canShowPassedQAQC = true;
                    _canShowRejected = true;
                    _canShowEdited = true;
                }



            // Notifies after all the fields are set, because the four Show properties are computed
            // from them.
            RaisePropertyChanged(() => ShowNotPassedQAQC);
            RaisePropertyChanged(() => ShowPassedQAQC);
            RaisePropertyChanged(() => ShowRejected);
            RaisePropertyChanged(() => ShowEdited);
        }

        /// <summary>
        /// Needs an explicit false; a null value, meaning no QAQC result for this mode, hides the
        /// icon.
        /// </summary>
        public bool ShowNotPassedQAQC => _passedQAQC == false && _canShowNotPassedQAQC;

        public bool ShowPassedQAQC => _passedQAQC == true && _canShowPassedQAQC;

        public bool ShowRejected => _isRejected == true && _canShowRejected;

        public string RejectReason => _rejectReason;

        public bool ShowEdited => _isEdited == true && _canShowEdited;

        /// <summary>
        /// Adds or updates layers in ascending Order. A layer whose product is missing still gets
        /// an entry with null URIs, and a missing or absent overlay leaves an empty BoxProduct for
        /// the mask path instead of null.
        /// </summary>
        private void ShowLayersForProducts(IEnumerable<MaskedConfiguredLayer> configuredLayers, IReadOnlyDictionary<string, BoxProduct> boxStateBoxProducts)
        {
            if (configuredLayers == null)
            {
                return;
            }

            foreach (var configuredLayer in configuredLayers.OrderBy(x => x.Order).ToArray())
            {
                if (!boxStateBoxProducts.ContainsKey(configuredLayer.Product.UniqueId))
                {
                    AddLayer(configuredLayer, null, null);
                    continue;
                }

                BoxProduct boxProduct = boxStateBoxProducts[configuredLayer.Product.UniqueId];
                var overlayBoxProduct = new BoxProduct();
                if (configuredLayer.Overlay != null && boxStateBoxProducts.ContainsKey(configuredLayer.Overlay.UniqueId))
                {
                    overlayBoxProduct = boxStateBoxProducts[configuredLayer.Overlay.UniqueId];
                }

                var imageFilePath = GetPath(boxProduct);
                var maskFilePath = GetPath(overlayBoxProduct);

                AddLayer(configuredLayer, imageFilePath, maskFilePath);
            }

            // Remove layers that are no longer configured.
            var layersToRemove = new List<MaskedConfiguredLayer>();
            // AddLayer has just re-keyed every matching entry to the current instance, so any key
            // that is still not contained belongs to a product that is no longer configured.
            foreach (var existingConfiguredLayer in _layerMap.Keys)
            {
                if (!configuredLayers.Contains(existingConfiguredLayer))
                {
                    layersToRemove.Add(existingConfiguredLayer);
                }
            }

            foreach (var layerToRemove in layersToRemove)
            {
                RemoveLayer(layerToRemove);
            }

            // New layers are appended, so index 0 is the earliest added layer still present; it is
            // made fully opaque once any layer has an image.
            if (BoxLayers.Count(x => x.ImageUri != null) > 0)
            {
                BoxLayers[0].ForConfiguredLayer.Opacity = 1;
            }
        }

        private void RemoveLayer(MaskedConfiguredLayer layerToRemove)
        {
            // Matched by Product.UniqueId, the same rule that AddLayer uses.
            var key = _layerMap.Keys.FirstOrDefault(x => x.Product.UniqueId == layerToRemove.Product.UniqueId);
            if (key != null)
            {
                MaskingBoxLayer layer = _layerMap[key];
                _layerMap.Remove(key);
                BoxLayers.Remove(layer);
            }
        }

        /// <summary>
        /// Matches by Product.UniqueId so that a new configuration instance for the same product
        /// reuses its layer. For example, an existing layer for a product with ImageUri A that
        /// receives path B keeps its object and takes B and the new mask path. Dimensions and
        /// rotation are re-applied to a matched layer on every call.
        /// </summary>
        private void AddLayer(MaskedConfiguredLayer configuredLayer, string imageFilePath, string maskFilePath)
        {
            var key = _layerMap.Keys.FirstOrDefault(x => x.Product.UniqueId == configuredLayer.Product.UniqueId);

            if (key != null)
            {
                // check if the layer has changed a property we care about - if so update the MaskingBoxLayer

                var layer = _layerMap[key];
                if (layer.ImageUri != imageFilePath || layer.MaskUri != maskFilePath)
                {
                    layer.ForMaskedConfiguredLayer = configuredLayer;
                    layer.ImageUri = imageFilePath;
                    layer.MaskUri = maskFilePath;
                }
                // if the configuration has changed, remove the layer and store it under the new configuration
                if (key != configuredLayer)
                {
                    _layerMap.Remove(key);
                    _layerMap[configuredLayer] = layer;
                    layer.ForMaskedConfiguredLayer = configuredLayer;
                }
                layer.UpdateContainerDimensions(_containerHeight, _containerWidth, _containerAspectRatio, _rotation);
            }
            else
            {
                // didn't have a match, add a new layer
                var actionContainer = new MaskingBoxLayerActionContainer(_store, BoxId, configuredLayer.Product.Sensor);
                var layerViewModel = new MaskingBoxLayer(actionContainer, _coreMaskImageService)
                {
                    ImageUri = imageFilePath,
                    MaskUri = maskFilePath,
                    ForMaskedConfiguredLayer = configuredLayer,
                };
                layerViewModel.UpdateContainerDimensions(_containerHeight, _containerWidth, _containerAspectRatio, _rotation);
                layerViewModel.SetImageQuality(_quality);
                _layerMap[configuredLayer] = layerViewModel;
                BoxLayers.Add(layerViewModel);
            }
        }

        /// <summary>
        /// Sets the image to be displayed at the requested quality.
        /// </summary>
        internal void SetImageQuality(Mitatix.App.Common.Services.Image.DisplayQuality displayQuality)
        {
            // The quality is stored so AddLayer can apply it to layers created after this call.
            _quality = displayQuality;
            foreach (var box in BoxLayers)
            {
                box.SetImageQuality(_quality);
            }
        }

        /// <summary>
        /// Stores the tray's container size so layers added later get it too, and passes it with
        /// the current rotation to every layer shown.
        /// </summary>
        internal void UpdateImageContainerDimensions(double height, double width, double aspectRatio)
        {
            _containerHeight = height;
            _containerWidth = width;
            _containerAspectRatio = aspectRatio;
            foreach (var layer in BoxLayers)
            {
                layer.UpdateContainerDimensions(_containerHeight, _containerWidth, _containerAspectRatio, _rotation);
            }
        }

        /// <summary>
        /// Passes the tray mask override to every layer shown, each of which updates its own
        /// quick-pass state.
        /// </summary>
        private void UpdateQaqcQuickPass(TrayMaskQaqcOverrideState trayMaskOverride)
        {
            foreach (var box in BoxLayers)
            {
                box.UpdateQaqcQuickPass(trayMaskOverride);
            }
        }

        /// <summary>
        /// Prefers the HD path when HdId is non-blank and HdModified is set. Otherwise it returns
        /// NotAvailableUri when Modified is unset, the thumbnail when Normal is false, and the
        /// normal path when it is true. For example, HdId "" with Modified set and Normal true
        /// gives NormalPath.
        /// </summary>
        private string GetPath(BoxProduct boxProduct)
        {
            if (string.IsNullOrWhiteSpace(boxProduct.HdId) || boxProduct.HdModified.HasValue == false)
            {
                if (boxProduct.Modified.HasValue == false)
                {
                    return NotAvailableUri;
                }

                if (boxProduct.Normal == false)
                {
                    return _pathProvider.ThumbPath(BoxId, boxProduct);
                }

                return _pathProvider.NormalPath(BoxId, boxProduct);
            }

            return _pathProvider.HdPath(BoxId, boxProduct);
        }
    }
}
