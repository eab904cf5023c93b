/*
 * Shows one box's background image for segment depth editing, with a segments child and a
 * view-only depth points child on top. Init must run first, since it sets BoxId and loads both
 * children, and Start, Update and IsVisible all use them. Each store Update reads the box state
 * and updates rotation. It then picks the background layer and sets the loader's loading or error
 * state. When spatial-group filter sensors and the borehole's image-product catalogue are both
 * present, the background is chosen in this order: a matching configured layer, then a matching
 * catalogue subsection, then, with a warning, the lowest-order configured background layer. The
 * last inputs are cached so that changing FilterSensors can redo this choice without a new store
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentDepthEditingImageViewModel : MvxComponent<AppState>, IDisposable
    {
        /// <summary>
        /// Shown in Loader.ErrorMessage when loading has finished without a background layer and
        /// the box state carries no image download error message.
        /// </summary>
        private const string NoLayersErrorMessage = "The data is not available yet.";
        public const string NotAvailableUri = null;

        private readonly IImagePathProvider _pathProvider;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private BoxLayer _backgroundLayer;
        /// <summary>
        /// Sensors of the selected spatial group. Null turns spatial-group matching off, which
        /// clears the warning and uses the default background.
        /// </summary>
        private IReadOnlyList<Sensor> _filterSensors;

        /// <summary>
        /// These three hold the inputs of the last ShowLayersForProducts call that got past its
        /// empty-products check, so a FilterSensors change can re-run the selection with them.
        /// </summary>
        private IEnumerable<ConfiguredLayer> _lastConfiguredLayers;
        private IReadOnlyDictionary<string, BoxProduct> _lastBoxProducts;
        private ImageProductSensor[] _lastImageProductSensors;

        public string BoxId { get; private set; }

        public IReadOnlyList<Sensor> FilterSensors
        {
            get => _filterSensors;
            set
            {
                // This is a reference check, so assigning a new list with the same sensors still
                // re-runs background selection.
                if (ReferenceEquals(_filterSensors, value))
                    return;
                _filterSensors = value;
                RaisePropertyChanged(() => FilterSensors);

                // Re-selection only happens once products have been seen; before that, the next
                // store Update applies the filter.
                if (_lastConfiguredLayers != null && _lastBoxProducts != null)
                    ShowLayersForProducts(_lastConfiguredLayers, _lastBoxProducts, _lastImageProductSensors);

                // Only the segments child receives the filter; the depth points child does not.
                if (SegmentsViewModel != null)
                    SegmentsViewModel.FilterSensors = value;
            }
        }

        private string _spatialGroupWarning;

        public string SpatialGroupWarning
        {
            get => _spatialGroupWarning;
            private set
            {
                // The comparison is ordinal, and null and empty count as different values here,
                // although both make HasSpatialGroupWarning false.
                if (string.Equals(_spatialGroupWarning, value, StringComparison.Ordinal))
                    return;
                _spatialGroupWarning = value;
                RaisePropertyChanged(() => HasSpatialGroupWarning);
                RaisePropertyChanged(() => SpatialGroupWarning);
            }
        }

        public bool HasSpatialGroupWarning => !string.IsNullOrEmpty(SpatialGroupWarning);

        public LoaderViewModel Loader { get; }

        private int _rotation;

        public int Rotation
        {
            get => _rotation;
            private set
            {
                if (_rotation == value)
                    return;

                _rotation = value;
                RaisePropertyChanged(() => Rotation);
            }
        }

        private SegmentsViewModel _segmentsViewModel;

        public SegmentsViewModel SegmentsViewModel
        {
            get => _segmentsViewModel;
            private set
            {
                if (Equals(_segmentsViewModel, value))
                    return;

                _segmentsViewModel = value;

                RaisePropertyChanged(() => SegmentsViewModel);
            }
        }

        private DepthPointsViewModel _depthPointsViewModel;

        public DepthPointsViewModel DepthPointsViewModel
        {
            get => _depthPointsViewModel;
            private set
            {
                if (Equals(_depthPointsViewModel, value))
                    return;

                _depthPointsViewModel = value;

                RaisePropertyChanged(() => DepthPointsViewModel);
            }
        }

        public SegmentDepthEditingImageViewModel(
            IStore<AppState> store,
            IImagePathProvider pathProvider,
            IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // The loader starts in the loading state with retry off and a no-op retry action.
            // Update turns loading off once a background exists, or sets an error message.
            Loader = new LoaderViewModel(() => { })
            {
                CanRetry = false,
                LoadingMessage = null,
                IsLoading = true
            };
            _viewModelLoader = viewModelLoader;
            _pathProvider = pathProvider;
        }

        /// <summary>
        /// Both children are loaded with the same "boxId" bundle entry, and this throws if either
        /// cannot be created.
        /// </summary>
        public virtual void Init(string boxId)
        {
            BoxId = boxId;

            DepthPointsViewModel =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest<DepthPointsViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    { "boxId", boxId }
                }), null), null) as DepthPointsViewModel;
            if (DepthPointsViewModel == null)
                throw new Exception("Could not load DepthPointsViewModel");

            // Depth points are shown here but not editable.
            DepthPointsViewModel.ViewOnly = true;
            AddChild(DepthPointsViewModel);

            SegmentsViewModel =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest<SegmentsViewModel>(new MvxBundle(new Dictionary<string, string>
                                                               {
                                                                   { "boxId", boxId }
                                                               }), null), null) as SegmentsViewModel;
            if (SegmentsViewModel == null)
                throw new Exception("Could not load SegmentsViewModel");

            AddChild(SegmentsViewModel);
        }

        public override void Start()
        {
            base.Start();
            FetchBoxDetail();
        }
        
        /// <summary>
        /// The _detailFetched flag limits Start to one dispatch. IsVisible has its own flag, so
        /// this view model dispatches FetchBoxDetail at most twice.
        /// </summary>
        private void FetchBoxDetail()
        {
            if (_detailFetched)
                return;

            _detailFetched = true;

            // _projectId and _boreholeId are only filled in by the first Update; until then they
            // hold null.
            Dispatch(ActionCreator.FetchBoxDetail(_projectId, _boreholeId, BoxId));
        }

        public override void OnResume()
        {
            // Re-raising this makes bindings read the image URI again when the view resumes.
            RaisePropertyChanged(() => DefaultImageUri);
            base.OnResume();
        }

        private bool _detailFetched;
        private bool _initialized;
        private bool _disposed;
        private bool _didFetchOnVisible;

        private string _projectId;
        private string _boreholeId;

        /// <summary>
        /// The navigation ids are captured once, on the first Update; later navigation changes do
        /// not alter them.
        /// </summary>
        private void Initialization(AppState appState)
        {
            if (!_initialized)
            {
                _initialized = true;
                _projectId = appState.NavigationState.ProjectId;
                _boreholeId = appState.NavigationState.BoreholeId;
            }
        }
        /// <summary>
        /// Dispose only sets the flag; nothing else reads it in this class.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        protected override void Update(AppState appState)
        {
            Initialization(appState);

            var boxState = appState.GetBoxState(BoxId);
            // With no state for this box yet, nothing changes and the loader keeps its current
            // state.
            if (boxState == null)
                return;

            // If DidChange reports no change for the box's ChangedDate, the rest of the update is
            // skipped, so the layers and loader are only recomputed when the box state has
            // changed.
            if (!DidChange(boxState.ChangedDate)) return;

            if (Rotation != boxState.Rotation)
            {
                Rotation = boxState.Rotation;
            }

            var boreholeState = appState.GetBoreholeState(_projectId, _boreholeId);
            // When the borehole state is missing, the sensors argument is null, and spatial-group
            // matching is skipped.
            ShowLayersForProducts(appState.GetLayerConfigForBox(BoxId).VisibleLayers, boxState.BoxProducts, boreholeState?.ImageProducts.Sensors);

            // IsDisplayingImages reflects the layer chosen by the call above, so the loader state
            // is decided after selection.
            if (IsDisplayingImages)
            {
                Loader.IsLoading = false;
                Loader.ErrorMessage = null;
            }
            else
            {
                if (boxState.IsLoading)
                {
                    Loader.IsLoading = true;
                }
                else
                {
                    Loader.ErrorMessage = boxState.ImageDownloadErrorMessage ?? NoLayersErrorMessage;
                }
            }
        }

        public bool IsDisplayingImages => BackgroundLayer != null;

        private void ShowLayersForProducts(
            IEnumerable<ConfiguredLayer> configuredLayers,
            IReadOnlyDictionary<string, BoxProduct> boxStateBoxProducts,
            ImageProductSensor[] imageProductSensors = null)
        {
            // Null or empty products return before the cache is written, so the background, the
            // warning and the previous cached inputs all stay as they were.
            if (boxStateBoxProducts == null || boxStateBoxProducts.Count == 0)
                return;

            _lastConfiguredLayers = configuredLayers;
            _lastBoxProducts = boxStateBoxProducts;
            _lastImageProductSensors = imageProductSensors;

            // Layers are sorted ascending by Order before filtering, so the first element is the
            // lowest-order background layer. Null configured layers give null here.
            var orderedBackgrounds = configuredLayers?
                .OrderBy(x => x.Order)
                .Where(x => x.Product.IsBackground)
                .ToList();

            if (orderedBackgrounds == null || orderedBackgrounds.Count == 0)
                return;

            // Spatial group filtering is active — try to find a product that matches the current spatial group.
            if (_filterSensors != null && imageProductSensors != null)
            {
                // First preference: a configured background layer whose sensor is in the selected spatial group.
                if (TryApplyConfiguredLayerBackground(orderedBackgrounds, boxStateBoxProducts))
                    return;

                // Second fallback: scan imageProductSensors directly for a background product that matches the
                // selected spatial group's sensors.
                if (TryApplySubSectionBackground(imageProductSensors, boxStateBoxProducts))
                    return;

                // Nothing found that matches the selected spatial group. Warn the user and fall through to the
                // default behaviour (first configured background layer).
                SetSpatialGroupWarning("No background image available for the current spatial group. Falling back to primary box image.");
            }
            else
            {
                // The warning is cleared whenever filtering is off or the borehole catalogue is
                // missing.
                SetSpatialGroupWarning(null);
            }

            // This is reached when filtering is off, or when both matching attempts failed and the
            // warning has been set.
            ApplyDefaultBackground(orderedBackgrounds, boxStateBoxProducts);
        }

        /// <summary>
        /// Scans the ordered background layers for one whose sensor is in <see cref="_filterSensors"/> and
        /// whose box product exists. Returns true if a matching background was applied.
        /// </summary>
        private bool TryApplyConfiguredLayerBackground(
            List<ConfiguredLayer> orderedBackgrounds,
            IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // Layers are matched by sensor only, taking the lowest order first. If that layer has
            // no product or no path, the method returns false without trying later layers with a
            // matching sensor.
            var match = orderedBackgrounds.FirstOrDefault(l => _filterSensors.Contains(l.Sensor));
            if (match == null)
                return false;

            var key = match.Product?.UniqueId;
            if (key == null)
                return false;

            if (!boxProducts.TryGetValue(key, out var boxProduct))
                return false;

            // GetHighestResPath gives null when the product has no Modified value, and that counts
            // as no match.
            var path = GetHighestResPath(boxProduct);
            if (path == null)
                return false;

            SetBackgroundLayer(path);
            SetSpatialGroupWarning(null);
            return true;
        }

        /// <summary>
        /// Iterates all background sections in imageProductSensors whose owning sensor is in
        /// <see cref="_filterSensors"/>, building the product key from ProductId + Sensor and looking
        /// it up in boxProducts. Returns true if a background product was found and applied.
        /// </summary>
        private bool TryApplySubSectionBackground(
            ImageProductSensor[] imageProductSensors,
            IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // Walk every sensor/section/subsection in the full image-product catalogue, keeping only
            // background subsections whose sensor is part of the currently selected spatial group.
            var subSections = imageProductSensors
                .Where(s => s != null && s.Name != null && _filterSensors.Contains(s.Name.ToEnum(Sensor.Hyperspectral)))
                .SelectMany(s => s.Sections)
                .Where(sec => sec.IsBackground)
                .SelectMany(sec => sec.SubSections);

            // The first subsection with a product and a usable path wins. This path clears any
            // earlier warning.
            foreach (var subSection in subSections)
            {
                // The box-product key is "<ProductId>_<SensorValue>".
                var key = $"{subSection.ProductId}_{(int)subSection.Sensor}";
                // For example, ProductId "abc" with a sensor value of 3 gives the key "abc_3".
                if (!boxProducts.TryGetValue(key, out var boxProduct))
                    continue;

                var path = GetHighestResPath(boxProduct);
                if (path == null)
                    continue;

                SetBackgroundLayer(path);
                SetSpatialGroupWarning(null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fallback: picks the image for the first (lowest-order) configured background layer.
        /// </summary>
        private void ApplyDefaultBackground(
            List<ConfiguredLayer> orderedBackgrounds,
            IReadOnlyDictionary<string, BoxProduct> boxProducts)
        {
            // First() cannot throw here because the caller already returned on an empty list. A
            // missing id or product leaves the previous background in place.
            var productId = orderedBackgrounds.First().Product?.UniqueId;
            if (productId == null)
                return;

            if (!boxProducts.TryGetValue(productId, out var boxProduct))
                return;

            // A null path leaves no layer if none was shown yet, because SetBackgroundLayer's
            // equality check matches null. Otherwise it replaces the layer with one whose ImageUri
            // is null.
            var imagePath = GetHighestResPath(boxProduct);
            SetBackgroundLayer(imagePath);
        }

        private void SetBackgroundLayer(string path)
        {
            // When the path is unchanged, the existing layer object is kept, so no property change
            // is raised and the view does not reload the image.
            if (BackgroundLayer?.ImageUri == path)
                return;

            var layer = new BoxLayer() { ImageUri = path };
            // A new layer always starts at High quality, whatever was last passed to
            // SetImageQuality.
            layer.SetImageQuality(DisplayQuality.High);
            BackgroundLayer = layer;
        }

        private void SetSpatialGroupWarning(string message)
        {
            if (SpatialGroupWarning == message)
                return;
            SpatialGroupWarning = message;
            RaisePropertyChanged(() => SpatialGroupWarning);
            RaisePropertyChanged(() => HasSpatialGroupWarning);
        }

        /// <summary>
        /// A product without a Modified value yields null, meaning no image. The Normal flag
        /// chooses the normal path over the thumbnail path.
        /// </summary>
        private string GetHighestResPath(BoxProduct boxProduct)
        {
            var timestamp = boxProduct.Modified;
            if (timestamp == null)
                return null;

            if (boxProduct.Normal)
            {
                return _pathProvider.NormalPath(BoxId, boxProduct);
            }
            else
            {
                return _pathProvider.ThumbPath(BoxId, boxProduct);
            }
        }

        public BoxLayer BackgroundLayer
        {
            get => _backgroundLayer;
            private set
            {
                // IsDisplayingImages and DefaultImageUri are derived from this property, so they
                // are raised along with it.
                if (Equals(_backgroundLayer, value))
                    return;
                _backgroundLayer = value;
                RaisePropertyChanged(() => IsDisplayingImages);
                RaisePropertyChanged(() => DefaultImageUri);
                RaisePropertyChanged(() => BackgroundLayer);
                RaisePropertyChanged(() => DefaultImageUri);
            }
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                // Forwarding visibility to the children needs Init to have run; otherwise these
                // properties are still null.
                SegmentsViewModel.IsVisible = value;
                RaisePropertyChanged(() => BackgroundLayer);
                RaisePropertyChanged(() => DefaultImageUri);
                DepthPointsViewModel.IsVisible = value;

                // The first time the view becomes visible, a box detail fetch is dispatched,
                // separately from the one dispatched in Start.
                if (_isVisible && !_didFetchOnVisible)
                {
                    _didFetchOnVisible = true;
                    Dispatch(ActionCreator.FetchBoxDetail(_projectId, _boreholeId, BoxId));
                }
            }
        }

        /// <summary>
        /// This is null when no background layer has been chosen.
        /// </summary>
        public string DefaultImageUri => BackgroundLayer?.ImageUri;

        private DisplayQuality _quality = DisplayQuality.None;


        /// <summary>
        /// The quality is stored and applied to the current layer only. A layer created later by
        /// SetBackgroundLayer starts at High instead.
        /// </summary>
        internal void SetImageQuality(DisplayQuality displayQuality)
        {
            _quality = displayQuality;
            BackgroundLayer?.SetImageQuality(_quality);
        }

    }
}
