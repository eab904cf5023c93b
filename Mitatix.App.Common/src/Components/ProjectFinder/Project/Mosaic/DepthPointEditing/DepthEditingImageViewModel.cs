/*
 * Chooses the background image for one box in the depth-point editor and drives a loader, a
 * rotation and a spatial-group warning for the view. Init stores the box id and loads a child
 * DepthPointsViewModel. Update runs on store changes, reads the box, layer configuration and
 * borehole sensor data, and passes them to ShowLayersForProducts. That method caches its inputs so
 * that setting FilterSensors can redo the choice without a store update. With a sensor filter and
 * borehole sensor data, it tries a matching configured layer, then matching background
 * sub-sections, and otherwise falls back to the first configured background with a warning. Init
 * must run before IsVisible is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Annotations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using static Mitatix.App.Common.Annotations.PropertyExpressionConstants;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    public class DepthEditingImageViewModel : MvxComponent<AppState>
    {
        #region Statics

        /// <summary>
        /// Loader error text used when no image is shown, the box is not loading and the box state
        /// has no download error message.
        /// </summary>
        private const string NoLayersErrorMessage = "The data is not available yet.";
        public const string NotAvailableUri = null;

        #endregion

        private readonly IImagePathProvider _pathProvider;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private BoxLayer _backgroundLayer;
        private IReadOnlyList<Sensor> _filterSensors;
        /// <summary>
        /// Inputs of the last ShowLayersForProducts call that had box products. The FilterSensors
        /// setter replays them, so a filter change picks a new background from data already held.
        /// </summary>
        private IEnumerable<ConfiguredLayer> _lastConfiguredLayers;
        private IReadOnlyDictionary<string, BoxProduct> _lastBoxProducts;
        private ImageProductSensor[] _lastImageProductSensors;

        public DepthEditingImageViewModel(
            IStore<AppState> store,
            IImagePathProvider pathProvider,
            IMvxViewModelLoader viewModelLoader)
            : base(store)
        {
            // The loader starts in its loading state with retry disabled. Update later switches it
            // to showing an image or to an error.
            Loader = new LoaderViewModel(() => { })
            {
                CanRetry = false,
                LoadingMessage = null,
                IsLoading = true
            };
            _pathProvider = pathProvider;
            _viewModelLoader = viewModelLoader;
        }

        public string BoxId
        {
            get { return _boxId; }
            private set
            {
                if (string.Equals(_boxId, value, StringComparison.Ordinal)) return;
                _boxId = value;
                RaisePropertyChanged(PropertyExpressionConstants.BoxId);
            }
        }

        public LoaderViewModel Loader { get; }

        public int Rotation
        {
            get { return _rotation; }
            private set
            {
                if (_rotation == value) return;
                _rotation = value;
                RaisePropertyChanged(PropertyExpressionConstants.Rotation);
            }
        }

        public string SpatialGroupWarning
        {
            get { return _spatialGroupWarning; }
            private set
            {
                if (string.Equals(_spatialGroupWarning, value, StringComparison.Ordinal)) return;
                _spatialGroupWarning = value;
                // HasSpatialGroupWarning is derived from this value, so it is notified as well.
                RaisePropertyChanged(PropertyExpressionConstants.HasSpatialGroupWarning);
                RaisePropertyChanged(PropertyExpressionConstants.SpatialGroupWarning);
            }
        }

        public IReadOnlyList<Sensor> FilterSensors
        {
            get { return _filterSensors; }
            set
            {
                // object.Equals compares references for arrays and List<T>, so assigning a new
                // list with the same sensors still notifies and redoes the choice.
                if (Equals(_filterSensors, value)) return;
                _filterSensors = value;
                RaisePropertyChanged(PropertyExpressionConstants.FilterSensors);

                // Nothing is replayed until one update has delivered configured layers and box
                // products.
                if (_lastConfiguredLayers != null && _lastBoxProducts != null)
                {
                    ShowLayersForProducts(_lastConfiguredLayers, _lastBoxProducts, _lastImageProductSensors);
                }
            }
        }

        /// <summary>
        /// Must run before IsVisible is set, because that setter forwards to the
        /// DepthPointsViewModel created here.
        /// </summary>
        public virtual void Init(string boxId)
        {
            BoxId = boxId;

            // The child view model gets the same box id through the request bundle. If the loader
            // returns anything other than a DepthPointsViewModel, the cast gives null and Init
            // throws.
            DepthPointsViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<DepthPointsViewModel>(new MvxBundle(new Dictionary<string, string> { { "boxId", boxId } }), null), null) as DepthPointsViewModel;

            if (DepthPointsViewModel == null)
            {
                throw new Exception("Could not load DepthPointsViewModel");
            }

            AddChild(DepthPointsViewModel);
        }

        public DepthPointsViewModel DepthPointsViewModel
        {
            get { return _depthPointsViewModel; }
            private set
            {
                if (Equals(_depthPointsViewModel, value)) return;
                _depthPointsViewModel = value;
                RaisePropertyChanged(PropertyExpressionConstants.DepthPointsViewModel);
            }
        }

        public override void OnResume()
        {
            // DefaultImageUri may have updated while this was away, so notify.
            RaisePropertyChanged(() => DefaultImageUri);

            base.OnResume();
        }

        /// <summary>
        /// Rotation and the background are only recomputed when this box's ChangedDate counts as a
        /// change for DidChange. A missing box state leaves everything as it was.
        /// </summary>
        protected override void Update(AppState appState)
        {
            var boxState = appState.GetBoxState(BoxId);
            if (boxState == null) return;
            if (!DidChange(boxState.ChangedDate)) return;

            // The navigation ids are used to look up the borehole whose image-product sensors
            // drive the spatial-group filtering.
            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = appState.NavigationState.BoreholeId;

            if (Rotation != boxState.Rotation)
                Rotation = boxState.Rotation;

            //Get layer config
            var layerConfig = appState.GetLayerConfigForBox(BoxId);

            var boreholeState = appState.GetBoreholeState(_projectId, _boreholeId);

            // When there is no borehole state the sensor array is null, so ShowLayersForProducts
            // skips filtering and clears any warning.
            ShowLayersForProducts(layerConfig.VisibleLayers, boxState.BoxProducts, boreholeState?.ImageProducts.Sensors);

            // An image on screen always wins over loading or error. If the box is still loading,
            // the spinner stays. Otherwise an error is shown, using the box's download error if it
            // has one or the generic text if not.
            if (IsDisplayingImages)
            {
                Loader.IsLoading = false;
                Loader.ErrorMessage = null;
            }
            else if (boxState.IsLoading)
            {
                Loader.IsLoading = true;
            }
            else
            {
                Loader.ErrorMessage = boxState.ImageDownloadErrorMessage ?? NoLayersErrorMessage;
            }
        }

        public bool IsDisplayingImages => BackgroundLayer != null;

        /// <summary>
        /// Returns without changing anything when there are no box products or no background
        /// layers. In that case the previous background stays, and so does the cached input.
        /// </summary>
        private void ShowLayersForProducts(IEnumerable<ConfiguredLayer> configuredLayers, 
                                           IReadOnlyDictionary<string, BoxProduct> boxStateBoxProducts
                                           , ImageProductSensor[] imageProductSensors = null)
        {
            if (boxStateBoxProducts == null || boxStateBoxProducts.Count == 0)
            {
                // We haven't downloaded anything yet
                return;
            }
            // Caching happens only after the empty check, so an update without products does not
            // wipe out what a later FilterSensors change replays.
            _lastConfiguredLayers = configuredLayers;
            _lastBoxProducts = boxStateBoxProducts;
            _lastImageProductSensors = imageProductSensors;

            // Layers are sorted by Order before filtering. This makes "first" in the helpers mean
            // the lowest-ordered background layer.
            var orderedBackgrounds = configuredLayers?.OrderBy(x => x.Order).Where(x => x.Product.IsBackground).ToList();
            if (orderedBackgrounds == null || orderedBackgrounds.Count == 0)
            {
                return;
            }
            // Both the filter and the borehole sensor data are needed for spatial-group matching.
            // If either is missing, the warning is cleared and the default background is used.
            if (_filterSensors != null && imageProductSensors != null)
            {
                if (TryApplyConfiguredLayerBackground(orderedBackgrounds, boxStateBoxProducts))
                {
                    return;
                }

                if (TryApplySubSectionBackground(imageProductSensors, boxStateBoxProducts))
                {
                    return;
                }

                // Reached only when neither a configured layer nor a sub-section matched. The
                // default background is still applied below.
                SetSpatialGroupWarning("No background image available for the current spatial group. Falling back to primary box image.");
            }
            else
            {
                SetSpatialGroupWarning(null);
            }

            ApplyDefaultBackground(orderedBackgrounds, boxStateBoxProducts);
        }

        private bool TryApplyConfiguredLayerBackground(List<ConfiguredLayer> orderedBackgrounds,
                                                       IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // Only the first background layer whose sensor is in the filter is tried. If its
            // product id, its box product or its path is missing, the method returns false and
            // does not try the next matching layer.
            var layerBackground = orderedBackgrounds.FirstOrDefault(l => _filterSensors.Contains(l.Sensor));
            if (layerBackground == null)
            {
                return false;
            }

            var productUniqueId = layerBackground.Product?.UniqueId;
            if (productUniqueId == null)
            {
                return false;
            }

            if (!boxProducts.TryGetValue(productUniqueId, out var boxProduct))
            {
                return false;
            }

            var highestResImage = GetHighestResPath(boxProduct);
            if (highestResImage == null)
            {
                return false;
            }

            SetBackgroundLayer(highestResImage);
            SetSpatialGroupWarning(null);
            return true;
        }

        private bool TryApplySubSectionBackground(ImageProductSensor[] imageProductSensors,
                                                  IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // Walks the borehole sensors named in the filter, takes their background sections, and
            // flattens those into sub-sections. The first sub-section with a downloaded box
            // product and a usable path becomes the background.
            foreach (var subSection in imageProductSensors
                .Where(s => s != null
                            && s.Name != null
                            && _filterSensors.Contains(s.Name.ToEnum<Sensor>()))
                .SelectMany(s => s.Sections)
                .Where(sec => sec.IsBackground)
                .SelectMany(sec => sec.SubSections))
            {
                // The key is the product id and the sensor's integer value joined by an
                // underscore. For example, ProductId "p1" with a sensor whose enum value is 3
                // gives "p1_3".
                var subSectionUniqueId = $"{subSection.ProductId}_{(int)subSection.Sensor}";
                if (!boxProducts.TryGetValue(subSectionUniqueId, out var boxProduct))
                {
                    continue;
                }

                var highestResImage = GetHighestResPath(boxProduct);
                if (highestResImage == null)
                {
                    continue;
                }

                SetBackgroundLayer(highestResImage);
                return true;
            }
            return false;
        }

        private void ApplyDefaultBackground(List<ConfiguredLayer> orderedBackgrounds,
                                            IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // First cannot throw here, because ShowLayersForProducts returns earlier when the list
            // is empty.
            var layerBackground = orderedBackgrounds.First();
            var productUniqueId = layerBackground.Product?.UniqueId;
            if (productUniqueId == null)
            {
                return;
            }

            if (!boxProducts.TryGetValue(productUniqueId, out var boxProduct))
            {
                return;
            }

            var highestResImage = GetHighestResPath(boxProduct);
            SetBackgroundLayer(highestResImage);
        }

        /// <summary>
        /// An unchanged path is skipped, so re-running the selection with the same data raises no
        /// notifications and builds no new layer.
        /// </summary>
        private void SetBackgroundLayer(string path)
        {
            if (BackgroundLayer?.ImageUri == path)
            {
                return;
            }

            var layer = new BoxLayer
            {
                ImageUri = path
            };

            layer.SetImageQuality(DisplayQuality.High);

            BackgroundLayer = layer;
        }

        /// <summary>
        /// Returns null when the product has no Modified value. Otherwise it returns the
        /// normal-size path if Normal is set, and the thumbnail path if not.
        /// </summary>
        private string GetHighestResPath(BoxProduct boxProduct)
        {
            if (!boxProduct.Modified.HasValue)
            {
                return null;
            }

            if (!boxProduct.Normal)
                return _pathProvider.ThumbPath(BoxId, boxProduct);

            return _pathProvider.NormalPath(BoxId, boxProduct);
        }

        private void SetSpatialGroupWarning(string message)
        {
            if (SpatialGroupWarning == message) return;
            SpatialGroupWarning = message;
            RaisePropertyChanged(() => SpatialGroupWarning);
            RaisePropertyChanged(() => HasSpatialGroupWarning);
        }

        public bool HasSpatialGroupWarning => !string.IsNullOrEmpty(SpatialGroupWarning);

        public BoxLayer BackgroundLayer
        {
            get { return _backgroundLayer; }
            private set
            {
                // IsDisplayingImages and DefaultImageUri are computed from this layer, so both are
                // notified along with it.
                if (Equals(_backgroundLayer, value)) return;
                _backgroundLayer = value;
                RaisePropertyChanged(PropertyExpressionConstants.IsDisplayingImages);
                RaisePropertyChanged(PropertyExpressionConstants.DefaultImageUri);
                RaisePropertyChanged(PropertyExpressionConstants.BackgroundLayer);
                RaisePropertyChanged(() => DefaultImageUri);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Also sets the child's visibility, and re-notifies the background so that bound
                // views refresh when shown again.
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(PropertyExpressionConstants.IsVisible);
                DepthPointsViewModel.IsVisible = value;

                RaisePropertyChanged(() => BackgroundLayer);
                RaisePropertyChanged(() => DefaultImageUri);
            }
        }

        public string DefaultImageUri => BackgroundLayer?.ImageUri;
        private DepthPointsViewModel _depthPointsViewModel;
        private bool _isVisible;
        private string _boxId;
        private string _projectId;
        private string _boreholeId;
        private int _rotation;
        private DisplayQuality _quality = DisplayQuality.None;
        private string _spatialGroupWarning;

        /// <summary>
        /// Applies the quality to the current layer if there is one.
        /// </summary>
        internal void SetImageQuality(DisplayQuality displayQuality)
        {
            _quality = displayQuality;
            BackgroundLayer?.SetImageQuality(_quality);
        }
    }
}
