/*
 * Shows one core tray (box) as a stack of image layers and keeps it in step with a Redux-style
 * AppState store and with other trays through a messenger. Update reads the box display state,
 * picks a background layer and overlay layers according to DisplayGrouping, and chooses which
 * sensor's segments are active for depth lookups. Child view models for depth points, tray
 * boundaries and spectral images are loaded on demand and attached or detached by
 * EnsureSubViewsInit whenever visibility or the related flags change. Hovering turns a position
 * into a depth and broadcasts it, and other trays of the same box show a matching indicator. The
 * hover subscription exists only while the tray is visible, because IsVisible drives OnResume and
 * OnPause.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using MvvmCross.Core.ViewModels;
using System;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    /// <summary>
    /// Each instance serves one box, named by the ids passed to Init. Most state-driven work
    /// happens in Update, and most user-driven work happens in the hover and selection members.
    /// </summary>
    public class TraySideBySideImageViewModel : MvxComponent<AppState>
    {
        public const string NotAvailableUri = null;
        private readonly IDepthCalculationService _depthCalculationService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private MvxSubscriptionToken _hoverDepthChanged;
        private Point _selectedPoint;
        private FocusPointInfo _focusPointInfo;
        private bool _isPaused;

        /// <summary>
        /// This key labels segments that carry no sensors. It is also the fallback active key
        /// whenever no other key applies.
        /// </summary>
        private const string BaseSensorKey = "Base";

        public TraySideBySideImageViewModel(IStore<AppState> store, IDepthCalculationService depthCalculation,
            IMvxMessenger messenger, IMvxViewModelLoader viewModelLoader)
            : base(store)
        {
            // The loader is given FetchBoxDetail as its load callback and starts in the loading
            // state. It keeps showing "Loading Tray..." until Update copies state.IsBusy into it.
            Loader = new LoaderViewModel(FetchBoxDetail)
            {
                LoadingMessage = "Loading Tray...",
                IsLoading = true,
                ShowSpinner = false,
                CanRetry = false
            };

            _depthCalculationService = depthCalculation;
            _messenger = messenger;
            _viewModelLoader = viewModelLoader;
        }

        public string ProjectId { get; private set; }

        public string BoreholeId { get; private set; }

        public string BoxId { get; private set; }

        public LoaderViewModel Loader { get; }
        public ObservableCollection<LayerHolder> Layers { get; } = new ObservableCollection<LayerHolder>();
        /// <summary>
        /// This returns null unless depth points are both selected and the tray is visible, so
        /// bindings drop the child while the backing field may still hold a loaded instance.
        /// </summary>
        public DepthPointsViewModel DepthPointsViewModel { get {
                if(!ShowDepthPointsSelected || !IsVisible)
                    return null;
                return _depthPointsVM;
            } }
        public TrayBoundaryViewModel TrayBoundaryViewModel
        {
            get
            {
                if (!IsVisible || !ShowBoundaryLayer)
                    return null;
                return _boundaryVM;
            }
        }
        public SpectralBoxImageViewModel SpectralBoxImageViewModel
        {
            get
            {
                if (!IsVisible || !ShowSpectralBoxImage)
                    return null;
                return _spectralBoxImageViewModel;
            }
        }

        /// <summary>
        /// -1 lets every layer through the filter in Update. -2 shows boundary backgrounds with a
        /// core-log background, and -3 shows the spectral image over the group-0 background. Any
        /// other value keeps only layers whose DisplayGroup equals it. Setting it does not rebuild
        /// Layers by itself; the filter is applied on the next Update that reaches the layer
        /// rebuild.
        /// </summary>
        private int _displayGrouping = -1;

        public int DisplayGrouping
        {
            get => _displayGrouping;
            set
            {
                if (_displayGrouping == value) return;
                _displayGrouping = value;
                RaisePropertyChanged(() => DisplayGrouping);
            }
        }

        /// <summary>
        /// -1 stands for no depth. HasDepth and Depth treat any value within 0.1 of it as
        /// unavailable.
        /// </summary>
        private double _depth = -1;
        /// <summary>
        /// Holds the box's segments grouped by sensor key. _segments is the single group currently
        /// used for depth and point lookups.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyCollection<ISegment>> _segmentsBySensorKey =
            new Dictionary<string, IReadOnlyCollection<ISegment>>();
        private IReadOnlyCollection<ISegment> _segments = new List<ISegment>();
        private string _activeSensorKey = BaseSensorKey;

        /// <summary>
        /// The ids must be set before EnsureSubViewsInit, because each child view model is
        /// requested with a bundle holding BoxId, and fetches dispatch these ids.
        /// </summary>
        public virtual void Init(string projectId, string boreholeId, string boxId)
        {
            ProjectId = projectId;
            BoxId = boxId;
            BoreholeId = boreholeId;
            EnsureSubViewsInit();
        }

        /// <summary>
        /// This reconciles the three child view models with the current flags and can be called any
        /// number of times. The depth-point and boundary children are created once and kept after
        /// removal, so showing them again re-adds the same instance. The spectral child is
        /// discarded on removal, as HandleSpectralBoxImage decides.
        /// </summary>
        private void EnsureSubViewsInit()
        {
            if (ShowDepthPointsSelected && IsVisible)
            {
                if (this._depthPointsVM == null)
                {
                    // The loader builds the child from a request carrying only the box id. A null
                    // or wrongly typed result throws, so a tray with depth points enabled cannot
                    // run without its child.
                    this._depthPointsVM = _viewModelLoader.LoadViewModel(
                        new MvxViewModelRequest<DepthPointsViewModel>(
                            new MvxBundle(new Dictionary<string, string>() {{"boxId", BoxId}}), null), null) as
                        DepthPointsViewModel;
                    if (this._depthPointsVM == null)
                    {
                        throw new Exception("Could not load DepthPointsViewModel");
                    } 

                    // Depth points are shown here for reading only.
                    this._depthPointsVM.ViewOnly = true;
                }

                // This runs on every call, not only on creation, so the child follows later
                // visibility changes.
                this._depthPointsVM.IsVisible = this._isVisible;

                if (!HasChild(_depthPointsVM))
                    AddChild(_depthPointsVM);
            }
            else
            {
                // The field is not cleared, so the loaded instance is reused next time.
                if (_depthPointsVM != null)
                    RemoveChild(_depthPointsVM);
            }

            if (IsVisible && ShowBoundaryLayer)
            {
                if (this._boundaryVM == null)
                {
                    this._boundaryVM = _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest<TrayBoundaryViewModel>(
                                new MvxBundle(new Dictionary<string, string>() {{"boxId", BoxId}}), null), null) as
                        TrayBoundaryViewModel;
                    if (this._boundaryVM == null)
                    {
                        throw new Exception("Could not load TrayBoundaryViewModel");
                    } 
                }

                // Boundary backgrounds belong to grouping mode -2. This is re-evaluated on each
                // call, so a changed DisplayGrouping takes effect on the next reconciliation.
                _boundaryVM.ShowBoundaryBackgrounds = DisplayGrouping == -2;
                // A newly created boundary view model has not yet received the sensor key that
                // UpdateActiveSegments pushes, so it is applied here too.
                ApplyActiveSensorsToBoundaryViewModel();

                if (!HasChild(_boundaryVM))
                    AddChild(_boundaryVM);
            }
            else
            {
                if(_boundaryVM != null)
                    RemoveChild(_boundaryVM);
            }

            HandleSpectralBoxImage();
        }

        private TrayBoundaryViewModel _boundaryVM;
        public SpectralBoxImageViewModel _spectralBoxImageViewModel;
        /// <summary>
        /// Copied from settings on each Update. It selects which of the two spectral loading
        /// strategies HandleSpectralBoxImage uses.
        /// </summary>
        private bool _acceleratedSpectralLoadingEnabled;

        private void HandleSpectralBoxImage()
        {
            if (_acceleratedSpectralLoadingEnabled)
            {
                AcceleratedSpectralBoxLoading();
                return;
            }

            NormalSpectralBoxLoading();
        }

        /// <summary>
        /// In this strategy the spectral child is created whenever it is requested, even while the
        /// tray is hidden, and is only removed when ShowSpectralBoxImage turns off.
        /// ShowSpectralImage is set only when the child is created, so a later DisplayGrouping
        /// change is not passed on here.
        /// </summary>
        private void AcceleratedSpectralBoxLoading()
        {
            if (ShowSpectralBoxImage && this._spectralBoxImageViewModel == null)
            {
                if (this._spectralBoxImageViewModel == null)
                {
                    this._spectralBoxImageViewModel = _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest<SpectralBoxImageViewModel>(
                                new MvxBundle(new Dictionary<string, string>() { { "boxId", BoxId } }), null), null) as
                        SpectralBoxImageViewModel;
                }
                if (this._spectralBoxImageViewModel == null)
                {
                    throw new Exception("Could not load SpectralBoxImageViewModel");
                }

                _spectralBoxImageViewModel.IsVisible = _isVisible;
                _spectralBoxImageViewModel.ShowSpectralImage = DisplayGrouping == -3;

                if (!HasChild(_spectralBoxImageViewModel))
                    AddChild(_spectralBoxImageViewModel);
            }
            else if (!ShowSpectralBoxImage && this._spectralBoxImageViewModel != null)
            {
                RemoveChild(_spectralBoxImageViewModel);
                _spectralBoxImageViewModel = null;
            }

            // Because creation does not wait for visibility, the child's IsVisible is synced on
            // every call after the create or remove step.
            if (_spectralBoxImageViewModel != null && _spectralBoxImageViewModel.IsVisible != _isVisible)
            {
                _spectralBoxImageViewModel.IsVisible = _isVisible;
            }
        }

        /// <summary>
        /// In this strategy the spectral child exists only while the tray is visible and the image
        /// is requested. Hiding the tray discards it, so showing it again loads a fresh instance.
        /// </summary>
        private void NormalSpectralBoxLoading()
        {
            if (ShowSpectralBoxImage && IsVisible && this._spectralBoxImageViewModel == null)
            {
                if (this._spectralBoxImageViewModel == null)
                {
                    this._spectralBoxImageViewModel = _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest<SpectralBoxImageViewModel>(
                                new MvxBundle(new Dictionary<string, string>() { { "boxId", BoxId } }), null), null) as
                        SpectralBoxImageViewModel;
                }
                if (this._spectralBoxImageViewModel == null)
                {
                    throw new Exception("Could not load SpectralBoxImageViewModel");
                }

                _spectralBoxImageViewModel.IsVisible = _isVisible;
                _spectralBoxImageViewModel.ShowSpectralImage = DisplayGrouping == -3;

                if (!HasChild(_spectralBoxImageViewModel))
                    AddChild(_spectralBoxImageViewModel);
            }
            else if (!ShowSpectralBoxImage || !IsVisible)
            {
                if (_spectralBoxImageViewModel != null)
                {
                    RemoveChild(_spectralBoxImageViewModel);
                    _spectralBoxImageViewModel = null;
                }
            }
        }

        private void FetchBoxDetail()
        {
            // Guarded so the Loader callback and FocusPointInfo together dispatch at most once per
            // instance. This flag is separate from _didFetchOnVisible, which guards the dispatch
            // in IsVisible.
            if (_detailFetched) return;

            _detailFetched = true;
            Dispatch(ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, BoxId));
        }

        public override void OnPause()
        {
            base.OnPause();
            // Hover messages are received only between OnResume and OnPause, so a paused or hidden
            // tray ignores other trays' hovers.
            if (_hoverDepthChanged != null)
            {     
                _messenger.Unsubscribe<HoverOverBoxAtPoint>(_hoverDepthChanged);
                _hoverDepthChanged.Dispose();
                _hoverDepthChanged = null;
            }
            _isPaused = true;
        }

        public override void OnResume()
        {
            // Hover updates are delivered on the main thread because the handler sets bound
            // properties.
            _hoverDepthChanged = _messenger.SubscribeOnMainThread<HoverOverBoxAtPoint>(HandleBoxHoverDepthChanged);
            _isPaused = false;
            base.OnResume();
        }

        #region Dimensions

        public ImageDimensions Dimensions
        {
            get { return _dimensions; }
            set
            {
                if (Equals(_dimensions, value)) return;
                _dimensions = value;
                RaisePropertyChanged(() => Dimensions);
            }
        }

        public int Rotation
        {
            get => _rotation;
            set
            {
                if (_rotation == value) return;
                _rotation = value;
                RaisePropertyChanged(() => Rotation);
            }
        }

        public bool IsAnnotating
        {
            get => _isAnnotating;
            set
            {
                if (_isAnnotating == value) return;
                _isAnnotating = value;
                RaisePropertyChanged(() => IsAnnotating);
            }
        }

        private bool _showBoundaryLayer;
        private bool _isVisible;
        private bool _detailFetched;
        private ImageDimensions _dimensions;
        private int _rotation;
        private bool _isAnnotating;
        private bool _showDepthPointsSelected;
        private bool _didFetchOnVisible;

        public bool ShowBoundaryLayer
        {
            get => _showBoundaryLayer;
            set
            {
                if (_showBoundaryLayer == value) return;
                _showBoundaryLayer = value;
                RaisePropertyChanged(() => ShowBoundaryLayer);
            }
        }

        private bool _showSpectralBoxImage;
        public bool ShowSpectralBoxImage
        {
            get => _showSpectralBoxImage;
            set
            {
                if (_showSpectralBoxImage == value) return;
                _showSpectralBoxImage = value;
                RaisePropertyChanged(() => ShowSpectralBoxImage);
            }
        }

        /// <summary>
        /// Runs on each store update. It toggles the boundary and spectral children from project
        /// and borehole state first. Box display properties are refreshed only when the box's
        /// ChangedDate differs, and layers are rebuilt only when LayersChangedDate differs.
        /// </summary>
        protected override void Update(AppState appState)
        {
            var projectState = appState.GetProject(ProjectId);
            var boreholeState = appState.GetBoreholeState(ProjectId, BoreholeId);

            // The boundary layer is shown exactly when the selected workspace has a boundary layer
            // configuration. Children are reconciled only when that answer flips.
            if (ShowBoundaryLayer != (projectState?.SelectedWorkspace?.BoundaryLayerConfig != null))
            {
                ShowBoundaryLayer = projectState?.SelectedWorkspace?.BoundaryLayerConfig != null;
                EnsureSubViewsInit();
                RaisePropertyChanged(() => TrayBoundaryViewModel);
            }

            var isAnnotatingOnCore = appState.IsAnnotatingOnCore();
            if (IsAnnotating != isAnnotatingOnCore)
            {
                // Annotating is allowed only once a boundary view model exists. While it is
                // missing, IsAnnotating stays false and this branch is re-entered on every update.
                IsAnnotating = _boundaryVM != null ? isAnnotatingOnCore : false;
                RaisePropertyChanged(() => IsAnnotating);
            }

            // This is read before the spectral check below, so the EnsureSubViewsInit call there
            // uses the current strategy.
            _acceleratedSpectralLoadingEnabled = appState.SettingsState.AcceleratedSpectralLoadingEnabled;

            if (ShowSpectralBoxImage != boreholeState.SpectralClassification.ShowClassification)
            {
                ShowSpectralBoxImage = boreholeState.SpectralClassification.ShowClassification;
                EnsureSubViewsInit();
                RaisePropertyChanged(() => SpectralBoxImageViewModel);
            }

            var state = appState.GetBoxDisplayState(BoxId);
            // Until the box has display state, only the flags above are kept up to date.
            if (state == null) return;

            // The rest of the display refresh is skipped while the box state's ChangedDate is
            // unchanged.
            if (!DidChange(state.ChangedDate)) return;

            XmlDescription = state.XmlNote;
            Dimensions = state.Dimensions;
            if (Rotation != state.Rotation) Rotation = state.Rotation;

            // Segments are regrouped before the layers, so the sensor key chosen at the end is
            // matched against the current groups.
            RebuildSegmentsBySensorKey(state.SegmentsState);

            Loader.IsLoading = state.IsBusy;
            // An error is shown only when loading has finished without images. For example, IsBusy
            // false and HasImages false shows ImageDownloadErrorMessage, while either one true
            // clears it.
            Loader.ErrorMessage = Loader.IsLoading || state.HasImages
                ? null
                : state.ImageDownloadErrorMessage;

            // A separately named change check, so property refreshes above can happen without
            // forcing the layer list to be rebuilt.
            if (!DidChange(state.LayersChangedDate, "LayersChangedDate")) return;

            // The background is cleared first because the loop below treats a null BackgroundLayer
            // as "the next matching layer becomes the background".
            BackgroundLayer = null;
            Layers.Clear();

            // In spectral mode the group-0 layer is the background. The loop below then adds only
            // layers whose DisplayGroup is -3 as overlays.
            if (DisplayGrouping == -3)
            {
                var layer = state.Layers.FirstOrDefault(x => x.ForConfiguredLayer.DisplayGroup == 0);
                if (layer != null)
                    BackgroundLayer = layer.WithQuality(_quality);
            }

            // In boundary mode the group-0 layer is the background and the tray is flagged as
            // core-log only.
            if (DisplayGrouping == -2)
            {
                var layer = state.Layers.FirstOrDefault(x => x.ForConfiguredLayer.DisplayGroup == 0);
                if (layer != null)
                {
                    BackgroundLayer = layer.WithQuality(_quality);
                    CoreLogOnly = true;
                }
            }

            // The first layer that passes the filter fills an empty background, and the rest
            // become overlays. For example, with groups [0, 2, 2] and DisplayGrouping 2, the first
            // group-2 layer is the background and the second is an overlay. With -1, the group-0
            // layer is the background and both group-2 layers are overlays.
            foreach (var layer in state.Layers.Where(x => DisplayGrouping == -1 || x.ForConfiguredLayer.DisplayGroup == DisplayGrouping))
            {
                if (BackgroundLayer == null)
                {
                    BackgroundLayer = layer.WithQuality(_quality);
                    continue;
                }
                // Every layer is wrapped at the current quality, so SetImageQuality can later
                // change them all in place.
                Layers.Add(new LayerHolder(){Layer = layer.WithQuality(_quality)});
            }

            IsDisplayingImages = true;
            // The active segments follow the sensors of the layers now shown, so depth lookups
            // match the displayed imagery.
            UpdateActiveSensorKey(GetSensorKeyForCurrentLayers());
        }

        /// <summary>
        /// Segments without sensors go under BaseSensorKey. Others are keyed by their sensor array
        /// key. A null input leaves the map empty and the active segments empty.
        /// </summary>
        private void RebuildSegmentsBySensorKey(IEnumerable<ISegment> segments)
        {
            _segmentsBySensorKey.Clear();

            var segmentList = segments?.ToList() ?? new List<ISegment>();
            foreach (var group in segmentList.GroupBy(
                x => x.Sensors == null || x.Sensors.Count == 0 ? BaseSensorKey : x.Sensors.SensorArrayKey()))
            {
                _segmentsBySensorKey[group.Key] = group.ToList();
            }

            UpdateActiveSegments();
        }

        private void UpdateActiveSensorKey(string sensorKey)
        {
            // A blank key falls back to BaseSensorKey.
            var desiredSensorKey = string.IsNullOrWhiteSpace(sensorKey) ? BaseSensorKey : sensorKey;

            if (_activeSensorKey == desiredSensorKey)
            {
                // When the key is unchanged, the active segments are only refreshed if they are
                // empty while groups exist.
                if (_segments.Count == 0 && _segmentsBySensorKey.Count > 0)
                    UpdateActiveSegments();

                return;
            }

            _activeSensorKey = desiredSensorKey;
            UpdateActiveSegments();
        }

        /// <summary>
        /// Lookup order is the active key, then BaseSensorKey, then the first group the dictionary
        /// enumerates, and finally an empty list when there are no groups.
        /// </summary>
        private void UpdateActiveSegments()
        {
            IReadOnlyCollection<ISegment> activeSegments;
            if (!_segmentsBySensorKey.TryGetValue(_activeSensorKey, out activeSegments) &&
                !_segmentsBySensorKey.TryGetValue(BaseSensorKey, out activeSegments) &&
                _segmentsBySensorKey.Count > 0)
            {
                activeSegments = _segmentsBySensorKey.Values.First();
            }

            _segments = activeSegments ?? new List<ISegment>();
            ApplyActiveSensorsToBoundaryViewModel();
        }

        /// <summary>
        /// Picks the segment group that best matches the sensors of the background and overlay
        /// layers. Sensors equal to 0 are ignored and duplicates are dropped.
        /// </summary>
        private string GetSensorKeyForCurrentLayers()
        {
            var sensors = new List<Sensor>();

            if (BackgroundLayer?.ForConfiguredLayer != null)
                sensors.Add(BackgroundLayer.ForConfiguredLayer.Sensor);

            foreach (var holder in Layers)
            {
                var configuredLayer = holder.Layer?.ForConfiguredLayer;
                if (configuredLayer != null)
                    sensors.Add(configuredLayer.Sensor);
            }

            var uniqueSensors = sensors.Where(x => x != 0).Distinct().ToList();
            if (uniqueSensors.Count == 0)
            {
                // When no layer names a sensor, the base group is preferred, then any group, then
                // BaseSensorKey when there are no groups at all.
                return _segmentsBySensorKey.ContainsKey(BaseSensorKey)
                    ? BaseSensorKey
                    : _segmentsBySensorKey.Keys.FirstOrDefault() ?? BaseSensorKey;
            }

            var matchingSegmentKeys = new HashSet<string>();
            foreach (var entry in _segmentsBySensorKey)
            {
                // Groups are built by sensor key, so the group's first segment stands for the
                // whole group's sensors.
                var segmentSensors = entry.Value.FirstOrDefault()?.Sensors;
                if (segmentSensors != null && segmentSensors.Any())
                {
                    foreach (var layerSensor in uniqueSensors)
                    {
                        if (segmentSensors.Contains(layerSensor))
                        {
                            matchingSegmentKeys.Add(entry.Key);
                            break;
                        }
                    }

                    continue;
                }

                // A group whose segments have no sensors always counts as a match, under
                // BaseSensorKey.
                matchingSegmentKeys.Add(BaseSensorKey);
            }

            // BaseSensorKey sorts first because false orders before true, and the other keys
            // follow in ordinal order. For example, matches {"B", "A", "Base"} give "Base", and
            // {"B", "A"} give "A".
            var bestMatch = matchingSegmentKeys
                .OrderBy(key => key != BaseSensorKey)
                .ThenBy(key => key, System.StringComparer.Ordinal)
                .FirstOrDefault();

            // There is no match only when every group has sensors and none of them is shown. In
            // that case the same fallback as above applies.
            if (bestMatch != null) return bestMatch;

            return _segmentsBySensorKey.ContainsKey(BaseSensorKey)
                ? BaseSensorKey
                : _segmentsBySensorKey.Keys.FirstOrDefault() ?? BaseSensorKey;
        }

        /// <summary>
        /// When no boundary view model is loaded this does nothing. EnsureSubViewsInit reapplies
        /// the key once one is created.
        /// </summary>
        private void ApplyActiveSensorsToBoundaryViewModel()
        {
            if (_boundaryVM != null)
                _boundaryVM.SetActiveSensorKey(_activeSensorKey);
        }

        public bool CoreLogOnly
        {
            get => _coreLogOnly;
            set
            {
                if (_coreLogOnly == value) return;
                _coreLogOnly = value;
                RaisePropertyChanged(() => CoreLogOnly);
            }
        }

        private bool _isDisplayingImages;
        private bool _coreLogOnly;
        private CachedBoxLayer _backgroundLayer;

        public bool IsDisplayingImages
        {
            get => _isDisplayingImages;
            set
            {
                if (_isDisplayingImages == value) return;
                _isDisplayingImages = value;

                // DepthPointsIsVisible is derived from this flag, so its change is raised as well.
                RaisePropertyChanged(() => DepthPointsIsVisible);
                RaisePropertyChanged(() => IsDisplayingImages);
            }
        }

        public bool DepthPointsIsVisible => IsDisplayingImages && ShowDepthPointsSelected;

        #endregion

        public bool ShowDepthPointsSelected
        {
            get { return _showDepthPointsSelected; }
            set
            {
                if (_showDepthPointsSelected == value) return;
                // The children are reconciled before DepthPointsViewModel is raised, so its getter
                // returns the newly loaded instance.
                _showDepthPointsSelected = value;
                RaisePropertyChanged(() => DepthPointsIsVisible);
                RaisePropertyChanged(() => ShowDepthPointsSelected);
                EnsureSubViewsInit();
                RaisePropertyChanged(() => DepthPointsViewModel);
            }
        }

        /// <summary>
        /// Showing or hiding the tray reconciles the children, fetches box details on the first
        /// show, and subscribes or unsubscribes hover messages. The child getters are raised last
        /// so bindings see the reconciled instances.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if(_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                EnsureSubViewsInit();
                if (_isVisible && _didFetchOnVisible == false)
                {
                    _didFetchOnVisible = true;
                    // This dispatch happens once per instance on first visibility, independently
                    // of the _detailFetched guard in FetchBoxDetail.
                    Dispatch(ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, BoxId));
                }

                if (_isVisible) OnResume();
                else OnPause();

                RaisePropertyChanged(() => DepthPointsViewModel);
                RaisePropertyChanged(() => TrayBoundaryViewModel);
                RaisePropertyChanged(() => SpectralBoxImageViewModel);
            }
        }

        public CachedBoxLayer BackgroundLayer
        {
            get => _backgroundLayer;
            set
            {
                if (Equals(_backgroundLayer, value)) return;
                _backgroundLayer = value;
                RaisePropertyChanged(() => BackgroundLayer);
            }
        }

        public bool ShowLayers => true;

        /// <summary>
        /// A depth counts as present when it is more than 0.1 away from -1. For example, -1 gives
        /// false and 12.34 gives true.
        /// </summary>
        public bool HasDepth => (Math.Abs(_depth - -1) > 0.1);

        /// <summary>
        /// One decimal place at most, so 12.34 displays as "12.3" and 12.0 as "12".
        /// </summary>
        public string Depth => (Math.Abs(_depth - -1) > 0.1) ?
            _depth.ToString("0.#") : "Not Available";

        private string _xmlDescription;
        private bool _showDepthIndicator;
        private bool _showPointIndicator;
        private double _segmentSize;
        private double _hoverPointX;
        private double _hoverPointY;
        /// <summary>
        /// Images start at low quality, and SetImageQuality can raise it later.
        /// </summary>
        private DisplayQuality _quality = DisplayQuality.Low;
        private Action<Point> _depthUpdated;
        private DepthPointsViewModel _depthPointsVM;

        /// <summary>
        /// Any non-null value is published as a cursor coordinate and also triggers the one-time
        /// detail fetch. This includes the cleared value that HoverOut assigns.
        /// </summary>
        public FocusPointInfo FocusPointInfo
        {
            get => _focusPointInfo;
            set
            {
                if (Equals(_focusPointInfo, value)) return;
                _focusPointInfo = value;
                RaisePropertyChanged(() => FocusPointInfo);

                if (value != null)
                {
                    var msg = new TrayViewCursorCoordinate(this, value, true);
                    _messenger.Publish(msg);

                    FetchBoxDetail();
                }
            }
        }

        public bool HasDescription => !string.IsNullOrEmpty(XmlDescription);
        /// <summary>
        /// The default point (0,0) means "nothing selected", so a selection exactly at the origin
        /// reads as none.
        /// </summary>
        public bool HasSelectedPoint => SelectedPoint != default(Point);

        public Point SelectedPoint
        {
            get => _selectedPoint;
            set
            {
                if(Point.Equals(_selectedPoint, value)) return;
                _selectedPoint = value;
                RaisePropertyChanged(() => HasSelectedPoint);
                RaisePropertyChanged(() => SelectedPoint);

                // The property still changes while annotating, but other components are not told
                // about the selected point.
                if (IsAnnotating) return;
                var msg = new PointSelectedOnBox(this, BoxId, _selectedPoint.X, _selectedPoint.Y);
                _messenger.Publish(msg);
            }
        }

        public string XmlDescription
        {
            get => _xmlDescription;
            set
            {
                if (string.Equals(_xmlDescription, value)) return;
                _xmlDescription = value;
                RaisePropertyChanged(() => HasDescription);
                RaisePropertyChanged(() => XmlDescription);
            }
        }

        /// <summary>
        /// The hover position is given as fractions of the image. The depth comes from the active
        /// sensor's segments, and the message carries the active sensor key so receivers can tell
        /// whether the coordinates apply to them.
        /// </summary>
        public void SetCurrentHoverLocation(Point hoverPercentage)
        {
            if (_segments == null) return;

            _depth = _depthCalculationService.GetDepth(hoverPercentage.X, hoverPercentage.Y, _segments);
            
            var msg = new HoverOverBoxAtPoint(this, BoxId, hoverPercentage.X, hoverPercentage.Y, _depth, new double[]{_depth}, _activeSensorKey);
            _messenger.Publish(msg);

            RaisePropertyChanged(() => Depth);
            RaisePropertyChanged(() => HasDepth);
        }

        public bool ShowDepthIndicator
        {
            get => _showDepthIndicator;
            set
            {
                if (_showDepthIndicator == value) return;
                _showDepthIndicator = value;
                RaisePropertyChanged(() => ShowDepthIndicator);
            }
        }

        public bool ShowPointIndicator
        {
            get => _showPointIndicator;
            set
            {
                if (_showPointIndicator == value) return;
                _showPointIndicator = value;
                RaisePropertyChanged(() => ShowPointIndicator);
            }
        }

        /// <summary>
        /// Publishes a hover-end for this box and then clears local indicators. Other trays of the
        /// same box clear theirs in HandleBoxHoverDepthChanged, while this instance skips its own
        /// message.
        /// </summary>
        public void NotifyHoverOut()
        {
            _messenger.Publish(HoverOverBoxAtPoint.CreateHoverEnd(this, BoxId));
            HoverOut();
        }

        /// <summary>
        /// All indicator properties are reset. Focus info is replaced by one with the same layers
        /// but null values, so the layer entries remain while their values are cleared.
        /// </summary>
        public void HoverOut()
        {
            ShowDepthIndicator = false;
            ShowPointIndicator = false;
            HoverPointX = 0;
            HoverPointY = 0;
            SegmentSize = 0;
            if (FocusPointInfo != null)
            {
                FocusPointInfo cleared = new FocusPointInfo();
                foreach (var pointColourInfo in FocusPointInfo.DataPoints)
                {
                    cleared.Add(pointColourInfo.Layer, null);
                }
                FocusPointInfo = cleared;
            }
        }

        private void HandleBoxHoverDepthChanged(HoverOverBoxAtPoint obj)
        {
            // A hover-end only clears trays of the same box other than the sender.
            if (obj.IsHoverEnd)
            {
                if (obj.BoxId == BoxId && obj.Sender != this)
                {
                    HoverOut();
                }
                return;
            }
            // A hover over another box removes any indicator left on this one.
            if (obj.BoxId != BoxId)
            {
                RemoveIndicator();                
                return;
            }
            // For its own hover the tray only reports the point through DepthUpdated and shows no
            // indicator.
            if (obj.Sender == this)
            {
                DepthUpdated?.Invoke(new Point(obj.PercentageX, obj.PercentageY));
                RemoveIndicator();
                return;
            }
            // When the sender used a different sensor's segments, its fractions are not reused.
            // The depth is mapped onto this tray's segments instead.
            if (!string.IsNullOrWhiteSpace(obj.SensorKey) &&
                !string.Equals(obj.SensorKey, _activeSensorKey, System.StringComparison.Ordinal))
            {
                HoverOverAtDepth(obj.Depth);
                return;
            }

            DepthUpdated?.Invoke(new Point(obj.PercentageX, obj.PercentageY));

            HoverPointX = obj.PercentageX;
            HoverPointY = obj.PercentageY;
            // On matching sensors the indicator is placed at the sender's exact coordinates with a
            // fixed band width of 0.2.
            SegmentSize = 0.2;
            ShowDepthIndicator = true;
            ShowPointIndicator = true;
        }

        private void RemoveIndicator()
        {
            // The guard also avoids replacing FocusPointInfo, which would publish a cursor message
            // for every hover over another box.
            if (ShowDepthIndicator)
            {
                HoverOut();
            }
        }

        /// <summary>
        /// Maps a depth back to a position through the active segments. A null result means the
        /// depth is outside this tray, which clears the indicators. Otherwise a depth band is shown
        /// without a point marker.
        /// </summary>
        public void HoverOverAtDepth(double objHoverDepth)
        {
            if (_segments == null) return;

            var point = _depthCalculationService.GetPoint(objHoverDepth, _segments);

            if (point == null)
            {
                HoverOut();
                return;
            }

            HoverPointX = point.Value.PercX;
            HoverPointY = point.Value.PercY;
            SegmentSize = point.Value.PercWidth;

            ShowDepthIndicator = true;
            ShowPointIndicator = false;
        }

        public double HoverPointX
        {
            get => _hoverPointX;
            set
            {
                if(_hoverPointX == value) return;
                _hoverPointX = value;
                RaisePropertyChanged(() => HoverPointX);
            }   
        }

        public double HoverPointY
        {
            get => _hoverPointY;
            set
            {
                if(_hoverPointY == value) return;
                _hoverPointY = value;
                RaisePropertyChanged(() => HoverPointY);
            }   
        }

        public double SegmentSize
        {
            get => _segmentSize;
            set
            {
                if(_segmentSize == value) return;
                _segmentSize = value;
                RaisePropertyChanged(() => SegmentSize);
            }   
        }

        /// <summary>
        /// A callback set from outside, invoked with the hover fractions whenever this tray's own
        /// or a matching hover is handled.
        /// </summary>
        public Action<Point> DepthUpdated
        {
            get => _depthUpdated;
            set
            {
                if (Equals(_depthUpdated, value)) return;
                _depthUpdated = value;
                RaisePropertyChanged(() => DepthUpdated);
            }
        }

        /// <summary>
        /// A downgrade from High to None is allowed. Only Low to None is refused. With no
        /// background layer the new quality is only stored and is used at the next layer rebuild in
        /// Update.
        /// </summary>
        internal void SetImageQuality(DisplayQuality displayQuality)
        {
            if (_quality == displayQuality) return;
            // Do not downgrade from low quality to none
            if (_quality == DisplayQuality.Low && displayQuality == DisplayQuality.None) return;

            _quality = displayQuality;
            if (BackgroundLayer == null) return;

            BackgroundLayer = BackgroundLayer.WithQuality(_quality);
            foreach (var layer in Layers)
            {
                // Overlays are updated in place, while the background is replaced by a re-wrapped
                // copy.
                layer.ChangeDisplayQuality(_quality);
            }
        }
    }
}
