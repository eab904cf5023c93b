/*
 * Drives the overlay for one tray image. On each store Update it reads the box, borehole and
 * project state, rebuilds segment groups keyed by sensor, and rebuilds the image layers. It
 * creates or removes child view models for depth points, tray boundary and spectral image as
 * visibility and settings flags change. Hover positions are turned into depths through the depth
 * calculation service and published on the messenger, and hover messages from other overlays drive
 * the depth and point indicators here. Init must run before Start, since Start reads
 * ShowThumbnails and the ids set there. OnResume opens the messenger subscriptions and OnPause
 * closes them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class TrayOverlayImageViewModel : MvxComponent<AppState>
    {
        public const string NotAvailableUri = null;

        /// <summary>
        /// Converts between hover percentages and depths against a group of segments. It is used in
        /// both directions: hover point to depth, and depth to indicator point.
        /// </summary>
        private readonly IDepthCalculationService _depthCalculationService;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// These three tokens are created in OnResume and disposed and nulled in OnPause, so a null
        /// token means that subscription is not active.
        /// </summary>
        private MvxSubscriptionToken _pointPinnedToken;
        private MvxSubscriptionToken _pointRemovedToken;
        private MvxSubscriptionToken _hoverDepthChanged;
        /// <summary>
        /// default(Point), which is (0,0), is read as "no selection" by HasSelectedPoint.
        /// </summary>
        private Point _selectedPoint;
        private FocusPointInfo _focusPointInfo;
        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        /// <summary>
        /// Set by OnPause and cleared by OnResume. HandleSpectralPointPinned checks it and drops
        /// pins while it is set.
        /// </summary>
        private bool _isPaused;
        /// <summary>
        /// Key for segments that carry no sensors. It is also the fallback whenever no other sensor
        /// key applies, and RebuildSegmentsBySensorKey always creates an entry for it.
        /// </summary>
        private const string BaseSensorKey = "Base";
        private bool _isVisible;
        private string _projectName;
        private string _boreholeName;
        private string _boxName;
        private DepthPointsViewModel _depthPointsVM;
        private TrayBoundaryViewModel _boundaryVM;
        private SpectralBoxImageViewModel _spectralBoxImageViewModel;
        private bool _showSpectralBoxImage;
        /// <summary>
        /// Copied from settings on every Update, before the null-state guard. It decides which
        /// spectral loading path HandleSpectralBoxImage takes.
        /// </summary>
        private bool _acceleratedSpectralLoadingEnabled;
        /// <summary>
        /// Makes FetchBoxDetail dispatch at most once for this instance, whichever caller reaches
        /// it first.
        /// </summary>
        private bool _detailFetched;
        private ImageDimensions _dimensions;
        /// <summary>
        /// -1 marks "no depth". HasDepth compares against it with a 0.1 tolerance.
        /// </summary>
        private double _depth = -1;
        /// <summary>
        /// -1 shows all layers and -2 selects the classification background case in
        /// HandleLayersChanged. Any other value filters layers by their configured DisplayGroup.
        /// </summary>
        private int _displayGrouping = -1;
        private bool _isAnnotating;
        private bool _showBoundaryLayer;
        private bool _coreLogOnly;
        private bool _isDisplayingImages;
        private bool _showDepthPointsSelected;
        /// <summary>
        /// A one-time flag for the fetch in the IsVisible setter. It is separate from
        /// _detailFetched, so the setter dispatches its own fetch even after FetchBoxDetail has
        /// already run.
        /// </summary>
        private bool _didFetchOnVisible;
        private CachedBoxLayer _backgroundLayer;
        /// <summary>
        /// Set in Init: "0.#" in thumbnail mode, so 12.345 shows as 12.3, and "0.###" otherwise, so
        /// it shows as 12.345.
        /// </summary>
        private string _depthFormat;
        private bool _showThumbnails;
        private string _xmlDescription;
        private bool _imageSizeChanged;
        private Action _zoomToFullExtentAction;
        private bool _showDepthIndicator;
        private bool _showPointIndicator;
        private double _hoverPointX;
        private double _hoverPointY;
        private double _segmentSize;
        private Action<Point> _depthUpdated;
        /// <summary>
        /// Replaced as a whole on each SetCurrentHoverLocation call. It holds one entry per active
        /// sensor key that produced a depth.
        /// </summary>
        private List<DepthDisplayEntry> _depthEntries = new List<DepthDisplayEntry>();
        /// <summary>
        /// Cleared and refilled by RebuildSegmentsBySensorKey. After a rebuild it always holds at
        /// least the Base entry.
        /// </summary>
        private readonly Dictionary<string, SpatialSegmentGroup> _segmentsBySensorKey = new Dictionary<string, SpatialSegmentGroup>();
        private readonly DepthIndicatorColourResolver _depthIndicatorColourResolver = new DepthIndicatorColourResolver();
        private DisplayQuality _quality;
        /// <summary>
        /// Ordered list of sensor keys used for depth lookups. The first key is the primary one. It
        /// is only reassigned through UpdateActiveSensorKey, which never stores an empty array.
        /// </summary>
        private string[] _activeSensorKeys = { BaseSensorKey };
        private string _measureDistance;

        /// <summary>
        /// Together with IsAnnotating, decides PanVisible and EditVisible.
        /// </summary>
        private bool _forwardMessages = true;

        private bool _measuring;

        /// <summary>
        /// Callback run by Init and by OnPause.
        /// </summary>
        private Action _pausing;

        private double _pixelSize;

        public ObservableCollection<LayerHolder> Layers { get; } = new ObservableCollection<LayerHolder>();
        public ObservableCollection<DepthIndicatorDisplayModel> DepthIndicators { get; } = new ObservableCollection<DepthIndicatorDisplayModel>();
        public ObservableCollection<PinnedPoint> PinnedPoints { get; } = new ObservableCollection<PinnedPoint>();

        public string ProjectId
        {
            get { return _projectId; }
            private set
            {
                // The id setters compare case-insensitively, so an id that differs only in letter
                // case is treated as unchanged and raises nothing.
                if (string.Equals(_projectId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        public string BoreholeId
        {
            get { return _boreholeId; }
            private set
            {
                if (string.Equals(_boreholeId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        public string BoxId
        {
            get { return _boxId; }
            private set
            {
                if (string.Equals(_boxId, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _boxId = value;
                RaisePropertyChanged(() => BoxId);
            }
        }

        public string BoxName
        {
            get { return _boxName; }
            private set
            {
                if (string.Equals(_boxName, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _boxName = value;
                // MeasureCommand builds a new command on every read, so raising it here makes
                // bindings pick up a fresh instance after a name change.
                RaisePropertyChanged(() => MeasureCommand);
                RaisePropertyChanged(() => BoxName);
            }
        }

        public string BoreholeName
        {
            get { return _boreholeName; }
            private set
            {
                if (string.Equals(_boreholeName, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _boreholeName = value;
                RaisePropertyChanged(() => MeasureCommand);
                RaisePropertyChanged(() => BoreholeName);
            }
        }

        public string ProjectName
        {
            get { return _projectName; }
            private set
            {
                if (string.Equals(_projectName, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _projectName = value;
                RaisePropertyChanged(() => MeasureCommand);
                RaisePropertyChanged(() => ProjectName);
            }
        }

        public LoaderViewModel Loader { get; }

        public DepthPointsViewModel DepthPointsViewModel
        {
            get
            {
                // Returns null unless depth points are selected and the overlay is visible. The
                // cached _depthPointsVM is kept even while this returns null, so showing it again
                // reuses the same instance.
                if (!ShowDepthPointsSelected || !IsVisible)
                {
                    return null;
                }
                return _depthPointsVM;
            }
        }

        public TrayBoundaryViewModel TrayBoundaryViewModel
        {
            get
            {
                // Depends on ShowBoundaryLayer alone. Unlike the depth points and spectral
                // getters, it does not check IsVisible.
                if (!ShowBoundaryLayer)
                {
                    return null;
                }
                return _boundaryVM;
            }
        }

        public SpectralBoxImageViewModel SpectralBoxImageViewModel
        {
            get
            {
                // Returns null while the overlay is hidden, whichever spectral loading path
                // created the child.
                if (!IsVisible)
                {
                    return null;
                }
                return _spectralBoxImageViewModel;
            }
        }

        public int DisplayGrouping
        {
            get { return _displayGrouping; }
            // Changing the grouping does not rebuild anything by itself. It takes effect in the
            // next HandleLayersChanged or EnsureSubViewsInit run, which read it.
            set
            {
                if (_displayGrouping == value)
                {
                    return;
                }
                _displayGrouping = value;
                RaisePropertyChanged(() => DisplayGrouping);
            }
        }

        /// <summary>
        /// A new command instance is built on every read. It runs Measure.
        /// </summary>
        public ICommand MeasureCommand => new MvxCommand(Measure);

        /// <summary>
        /// Leaves measuring mode and tells the view through PanSelected, the same steps
        /// ZoomToFullExtent ends with.
        /// </summary>
        public ICommand PanCommand => new MvxCommand(() =>
        {
            Measuring = false;
            PanSelected?.Invoke();
        });

        public bool ShowSpectralBoxImage
        {
            get { return _showSpectralBoxImage; }
            private set
            {
                if (_showSpectralBoxImage == value)
                {
                    return;
                }
                _showSpectralBoxImage = value;
                RaisePropertyChanged(() => ShowSpectralBoxImage);
            }
        }

        public TrayOverlayImageViewModel(IStore<AppState> store,
            IDepthCalculationService depthCalculation,
            IMvxMessenger messenger,
            IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // The loader starts in the loading state, without a spinner or retry. Its action is
            // FetchBoxDetail, which dispatches nothing after its first call.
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


        /// <summary>
        /// Sets the ids first, because EnsureSubViewsInit passes BoxId to every child it creates.
        /// In thumbnail mode the overlay starts hidden and uses the coarser depth format.
        /// </summary>
        public virtual void Init(string projectId, string boreholeId, string boxId, bool showThumbnails = false)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
            BoxId = boxId;
            Pausing?.Invoke();
            ShowThumbnails = showThumbnails;
            // Writes the field directly rather than through IsVisible, so Init causes no fetch, no
            // base resume or pause, and no child property notifications.
            _isVisible = !ShowThumbnails;
            _depthFormat = ShowThumbnails ? "0.#" : "0.###";

            EnsureSubViewsInit();
        }

        /// <summary>
        /// Full-size overlays fetch box detail at start. Thumbnails wait until the IsVisible setter
        /// first turns them visible and dispatches the fetch there.
        /// </summary>
        public override void Start()
        {
            base.Start();
            if (!ShowThumbnails)
            {
                FetchBoxDetail();
            }
        }

        /// <summary>
        /// Brings the child view models in line with the current flags and can be called
        /// repeatedly. Children are created lazily through the view model loader with a boxId
        /// bundle, and creation throws if the loader returns something of another type. The depth
        /// points and boundary children are only detached when hidden and stay cached for reuse.
        /// The spectral child's lifetime is decided in HandleSpectralBoxImage.
        /// </summary>
        private void EnsureSubViewsInit()
        {
            if (ShowDepthPointsSelected && IsVisible)
            {
                if (_depthPointsVM == null)
                {
                    _depthPointsVM = _viewModelLoader.LoadViewModel(
                        new MvxViewModelRequest<DepthPointsViewModel>(
                            new MvxBundle(new Dictionary<string, string>
                            {
                                {"boxId", BoxId}
                            }), null), null) as DepthPointsViewModel;
                    if (_depthPointsVM == null)
                    {
                        throw new Exception("Could not load DepthPointsViewModel");
                    }
                    // The overlay's depth points child is always read-only.
                    _depthPointsVM.ViewOnly = true;
                }
                // Refreshed on every call, not just on creation, so a reused child follows the
                // current visibility.
                _depthPointsVM.IsVisible = _isVisible;
                if (!HasChild(_depthPointsVM))
                {
                    AddChild(_depthPointsVM);
                }
            }
            else if (_depthPointsVM != null)
            {
                RemoveChild(_depthPointsVM);
            }
            if (IsVisible && ShowBoundaryLayer)
            {
                if (_boundaryVM == null)
                {
                    _boundaryVM = _viewModelLoader.LoadViewModel(
                        new MvxViewModelRequest<TrayBoundaryViewModel>(
                            new MvxBundle(new Dictionary<string, string>
                            {
                                {"boxId", BoxId}
                            }), null), null) as TrayBoundaryViewModel;
                    if (_boundaryVM == null)
                    {
                        throw new Exception("Could not load TrayBoundaryViewModel");
                    }
                }
                // Boundary backgrounds show for both -1 (all layers) and -2 (classification), and
                // are hidden for any specific display group.
                _boundaryVM.ShowBoundaryBackgrounds = DisplayGrouping < 0;
                // Called on every pass, so a newly created boundary child receives the current
                // active sensor key before it is attached.
                ApplyActiveSensorsToBoundaryViewModel();
                if (!HasChild(_boundaryVM))
                {
                    AddChild(_boundaryVM);
                }
            }
            else if (_boundaryVM != null)
            {
                RemoveChild(_boundaryVM);
            }
            HandleSpectralBoxImage();
        }

        /// <summary>
        /// The accelerated path keeps the spectral child while the overlay is hidden. The normal
        /// path drops it as soon as the overlay is hidden.
        /// </summary>
        private void HandleSpectralBoxImage()
        {
            if (_acceleratedSpectralLoadingEnabled)
            {
                AcceleratedSpectralBoxLoading();
            }
            else
            {
                NormalSpectralBoxLoading();
            }
        }

        /// <summary>
        /// Creates the spectral child whenever ShowSpectralBoxImage is set, even while this overlay
        /// is hidden, and removes and nulls it once the flag clears. Only the child's IsVisible
        /// follows _isVisible.
        /// </summary>
        private void AcceleratedSpectralBoxLoading()
        {
            // Because of the null check in this condition, an existing child is not reconfigured
            // here. Its ShowSpectralImage is set only when it is created.
            if (ShowSpectralBoxImage && _spectralBoxImageViewModel == null)
            {
                if (_spectralBoxImageViewModel == null)
                {
                    _spectralBoxImageViewModel =
                        _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest<SpectralBoxImageViewModel>(
                                new MvxBundle(new Dictionary<string, string> { { "boxId", BoxId } }), null),
                            null) as SpectralBoxImageViewModel;
                }
                if (_spectralBoxImageViewModel == null)
                {
                    throw new Exception("Could not load SpectralBoxImageViewModel");
                }
                _spectralBoxImageViewModel.IsVisible = _isVisible;
                // The spectral image shows only for -1 (all layers), unlike boundary backgrounds,
                // which also show for -2.
                _spectralBoxImageViewModel.ShowSpectralImage = DisplayGrouping == -1;
                if (!HasChild(_spectralBoxImageViewModel))
                {
                    AddChild(_spectralBoxImageViewModel);
                }
            }
            else if (!ShowSpectralBoxImage && _spectralBoxImageViewModel != null)
            {
                RemoveChild(_spectralBoxImageViewModel);
                _spectralBoxImageViewModel = null;
            }

            // Runs on every call, so an existing child follows visibility changes without being
            // recreated.
            if (_spectralBoxImageViewModel != null && _spectralBoxImageViewModel.IsVisible != _isVisible)
            {
                _spectralBoxImageViewModel.IsVisible = _isVisible;
            }
        }

        private void NormalSpectralBoxLoading()
        {
            // The child is only created when the flag is set and the overlay is visible. If either
            // condition is false the child is removed and nulled, so the next visible pass creates
            // a fresh one.
            if (ShowSpectralBoxImage && IsVisible && _spectralBoxImageViewModel == null)
            {
                if (_spectralBoxImageViewModel == null)
                {
                    _spectralBoxImageViewModel =
                        _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest<SpectralBoxImageViewModel>(
                                new MvxBundle(new Dictionary<string, string> { { "boxId", BoxId } }), null),
                            null) as SpectralBoxImageViewModel;
                }
                if (_spectralBoxImageViewModel == null)
                {
                    throw new Exception("Could not load SpectralBoxImageViewModel");
                }
                _spectralBoxImageViewModel.IsVisible = _isVisible;
                _spectralBoxImageViewModel.ShowSpectralImage = DisplayGrouping == -1;
                if (!HasChild(_spectralBoxImageViewModel))
                {
                    AddChild(_spectralBoxImageViewModel);
                }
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
            // The flag is set before the dispatch, so repeated calls, including from Loader and
            // FocusPointInfo, dispatch exactly once.
            if (_detailFetched)
            {
                return;
            }
            _detailFetched = true;
            Dispatch(ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, BoxId));
        }

        public override void OnClose()
        {
            base.OnClose();
            // Resets the view's zoom when the overlay closes.
            ZoomToFullExtentAction?.Invoke();
        }

        /// <summary>
        /// Releases the three messenger subscriptions made in OnResume, marks the overlay paused
        /// and runs the Pausing callback. The IsVisible setter calls base.OnPause directly rather
        /// than this override, so hiding the overlay does not release these subscriptions.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (_pointPinnedToken != null)
            {
                _messenger.Unsubscribe<SpectralPointPinnedEvent>(_pointPinnedToken);
                _pointPinnedToken?.Dispose();
                _pointPinnedToken = null;
            }
            if (_pointRemovedToken != null)
            {
                _messenger.Unsubscribe<SpectralPointRemovedEvent>(_pointRemovedToken);
                _pointRemovedToken?.Dispose();
                _pointRemovedToken = null;
            }
            if (_hoverDepthChanged != null)
            {
                _messenger.Unsubscribe<HoverOverBoxAtPoint>(_hoverDepthChanged);
                _hoverDepthChanged?.Dispose();
                _hoverDepthChanged = null;
            }
            _isPaused = true;
            Pausing?.Invoke();
        }

        public override void OnResume()
        {
            // Each resume subscribes anew and overwrites the token fields.
            _pointPinnedToken = _messenger.Subscribe<SpectralPointPinnedEvent>(HandleSpectralPointPinned);
            _pointRemovedToken = _messenger.Subscribe<SpectralPointRemovedEvent>(HandleSpectralPointRemoved);
            // Hover messages are delivered on the main thread, where the handler changes
            // DepthIndicators and bound properties.
            _hoverDepthChanged = _messenger.SubscribeOnMainThread<HoverOverBoxAtPoint>(HandleBoxHoverDepthChanged);
            _isPaused = false;
            base.OnResume();
        }

        public ImageDimensions Dimensions
        {
            get { return _dimensions; }
            set
            {
                if (Equals(_dimensions, value))
                {
                    return;
                }
                _dimensions = value;
                RaisePropertyChanged(() => Dimensions);
            }
        }

        private int _rotation;

        public int Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation == value)
                {
                    return;
                }
                _rotation = value;
                RaisePropertyChanged(() => Rotation);
            }
        }

        public bool IsAnnotating
        {
            get { return _isAnnotating; }
            set
            {
                if (_isAnnotating == value)
                {
                    return;
                }
                // PanVisible, EditVisible and Panning are derived from this flag, so all three are
                // raised with it.
                _isAnnotating = value;
                RaisePropertyChanged(() => PanVisible);
                RaisePropertyChanged(() => EditVisible);
                RaisePropertyChanged(() => Panning);
                RaisePropertyChanged(() => IsAnnotating);
            }
        }

        public bool PanVisible
        {
            // Hidden only while annotating with ForwardMessages on. For example, IsAnnotating=true
            // and ForwardMessages=true gives PanVisible=false and EditVisible=true. Any other
            // combination gives the reverse.
            get { return !IsAnnotating || !ForwardMessages; }
        }

        public bool EditVisible
        {
            get { return !PanVisible; }
        }

        public bool Panning
        {
            // True when pan controls are visible and measuring is off.
            get { return PanVisible && !Measuring; }
        }

        public bool ShowBoundaryLayer
        {
            get { return _showBoundaryLayer; }
            set
            {
                if (_showBoundaryLayer == value)
                {
                    return;
                }
                _showBoundaryLayer = value;
                RaisePropertyChanged(() => ShowBoundaryLayer);
            }
        }

        protected override void Update(AppState appState)
        {
            // Any of these four lookups may return null until the data has loaded. The guard below
            // stops the update in that case.
            var boxState = appState.GetBoxDisplayState(BoxId);
            var boxInfo = appState.GetBoxState(BoxId);
            var boreholeState = appState.GetBoreholeState(BoreholeId);
            var projectState = appState.GetProject(ProjectId);

            // Copied before the guard, so it is current even before the box state exists.
            _acceleratedSpectralLoadingEnabled = appState.SettingsState.AcceleratedSpectralLoadingEnabled;

            // Compares the flag with whether a boundary config exists. Only a change rebuilds
            // children and re-raises TrayBoundaryViewModel, so EnsureSubViewsInit does not run on
            // every store update.
            if (ShowBoundaryLayer != (projectState?.SelectedWorkspace?.BoundaryLayerConfig != null))
            {
                ShowBoundaryLayer =  projectState?.SelectedWorkspace?.BoundaryLayerConfig != null;
                EnsureSubViewsInit();
                RaisePropertyChanged(()=>TrayBoundaryViewModel);
            }

            // The annotating flag is synced before the guard, so it follows the store even when
            // this box's state is missing.
            var wasAnnotating = appState.IsAnnotatingOnCore();
            if (IsAnnotating != wasAnnotating)
            {
                IsAnnotating = wasAnnotating;
                RaisePropertyChanged(() => IsAnnotating);
            }

            // The names, the spectral flag, the display state and the layers all need every one of
            // these four states. Until all are present, only the boundary and annotating flags
            // above are applied.
            if (boxState == null || boxInfo == null || boreholeState == null || projectState == null)
            {
                return;
            }

            ProjectName = projectState.Name;

            BoreholeName = boreholeState.Name;

            BoxName = boxInfo.Name;

            // The spectral image follows the borehole's classification toggle. Children are
            // rebuilt only when the value flips.
            if (ShowSpectralBoxImage != boreholeState.SpectralClassification.ShowClassification)
            {
                ShowSpectralBoxImage = boreholeState.SpectralClassification.ShowClassification;
                EnsureSubViewsInit();
                RaisePropertyChanged(() => SpectralBoxImageViewModel);
            }

            // The display state runs before the layers. That order rebuilds the segment groups
            // first, so HandleLayersChanged then matches sensor keys against the current groups.
            if (DidChange(boxState.ChangedDate))
            {
                HandleBoxDisplayStateChanged(boxState);
            }

            // Layers are rebuilt only when LayersChangedDate changes, which is checked under its
            // own name. A display-only change therefore leaves Layers untouched.
            if (DidChange(boxState.LayersChangedDate, nameof(BoxDisplayState.LayersChangedDate)))
            {
                HandleLayersChanged(boxState);
            }
        }

        private void HandleBoxDisplayStateChanged(BoxDisplayState boxState)
        {
            XmlDescription = boxState.XmlNote;
            Dimensions = boxState.Dimensions;
            if (Rotation != boxState.Rotation)
            {
                Rotation = boxState.Rotation;
            }

            // Rebuilt on every display change, so the segment groups always reflect the latest
            // SegmentsState before any later hover lookup.
            RebuildSegmentsBySensorKey(boxState.SegmentsState);
            Loader.IsLoading = boxState.IsBusy;
            // The download error shows only when the box is idle and has no images. For example,
            // IsBusy=false with HasImages=false shows ImageDownloadErrorMessage, while IsBusy=true
            // or HasImages=true clears it to null.
            Loader.ErrorMessage = Loader.IsLoading || boxState.HasImages ? null : boxState.ImageDownloadErrorMessage;
        }

        /// <summary>
        /// Groups segments by sensor array key, with segments that have no sensors under Base. For
        /// example, segments A (no sensors) and B and C (same sensors, key K) give Base:[A] and
        /// K:[B,C]. Null input gives only an empty Base group. Base is added even when empty, so
        /// fallbacks to it always find an entry.
        /// </summary>
        private void RebuildSegmentsBySensorKey(IEnumerable<ISegment> segments)
        {
            _segmentsBySensorKey.Clear();
            var allSegments = segments?.ToList() ?? new List<ISegment>();
            foreach (var grouping in allSegments.GroupBy(x =>
                x.Sensors == null || x.Sensors.Count == 0
                    ? BaseSensorKey
                    : x.Sensors.SensorArrayKey()))
            {
                _segmentsBySensorKey[grouping.Key] = new SpatialSegmentGroup(grouping.Key, grouping.ToList());
            }

            if (!_segmentsBySensorKey.ContainsKey(BaseSensorKey))
            {
                _segmentsBySensorKey[BaseSensorKey] = new SpatialSegmentGroup(BaseSensorKey, new List<ISegment>());
            }

            // Re-applies the active keys, because the groups they refer to may have changed.
            UpdateActiveSegments();
        }

        private void UpdateActiveSensorKey(string[] sensorKeys)
        {
            // A null or empty input becomes {Base}, and blank keys are dropped. If every key was
            // blank the result is empty, and the next check turns that into {Base} too, so
            // _activeSensorKeys is never empty.
            var normalized = sensorKeys == null || sensorKeys.Length == 0
                ? new[] {BaseSensorKey}
                : sensorKeys.Where(key => !string.IsNullOrWhiteSpace(key)).ToArray();
            if (normalized.Length == 0)
            {
                normalized = new[] {BaseSensorKey};
            }

            // The comparison is order-sensitive. {"K","Base"} counts as a change from {"Base","K"}
            // because the first key is the primary one.
            if (_activeSensorKeys.SequenceEqual(normalized))
            {
                return;
            }

            _activeSensorKeys = normalized;
            UpdateActiveSegments();
        }

        private void UpdateActiveSegments()
        {
            // Takes the primary key, falling back to the Base group when it has no segment group,
            // then pushes the active keys to the boundary child.
            var activeKey = _activeSensorKeys.FirstOrDefault() ?? BaseSensorKey;
            if (!_segmentsBySensorKey.TryGetValue(activeKey, out var group))
            {
                _segmentsBySensorKey.TryGetValue(BaseSensorKey, out group);
            }

            ApplyActiveSensorsToBoundaryViewModel();
        }

        /// <summary>
        /// Works out which segment groups match the sensors of the displayed layers. It collects
        /// sensors from the background layer and each layer holder, dropping sensor values that
        /// cast to 0. With no sensors left the result is {Base}. Otherwise a group matches if its
        /// SensorGrouping is null, which counts as Base, or if it contains any of those sensors. If
        /// nothing matches, the empty result becomes {Base} in UpdateActiveSensorKey.
        /// </summary>
        private string[] GetSensorKeysForCurrentLayers()
        {
            var candidates = new List<Sensor>();

            if (BackgroundLayer?.ForConfiguredLayer != null)
            {
                candidates.Add(BackgroundLayer.ForConfiguredLayer.Sensor);
            }

            foreach (var holder in Layers)
            {
                var configuredLayer = holder.Layer?.ForConfiguredLayer;
                if (configuredLayer != null)
                {
                    candidates.Add(configuredLayer.Sensor);
                }
            }

            var distinctLayerSensors = candidates.Where(x => (int) x != 0).Distinct().ToList();
            if (distinctLayerSensors.Count == 0)
            {
                return new[] {BaseSensorKey};
            }

            var matches = new HashSet<string>();
            foreach (var segmentsForKey in _segmentsBySensorKey.Values)
            {
                if (segmentsForKey.SensorGrouping == null)
                {
                    matches.Add(BaseSensorKey);
                    continue;
                }

                foreach (var sensor in distinctLayerSensors)
                {
                    if (segmentsForKey.SensorGrouping.Contains(sensor))
                    {
                        matches.Add(segmentsForKey.SensorKey);
                        break;
                    }
                }
            }

            // false sorts before true, so Base comes first and the remaining keys follow in
            // ordinal order. For example, {"b","Base","a"} becomes {"Base","a","b"}.
            return matches
                .OrderBy(key => key != BaseSensorKey)
                .ThenBy(key => key, StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>
        /// Sends the boundary child the first active key whose group has at least one segment. For
        /// example, with active {Base, K}, an empty Base and K holding segments, it picks K. If no
        /// key has segments it falls back to the first active key.
        /// </summary>
        private void ApplyActiveSensorsToBoundaryViewModel()
        {
            if (_boundaryVM == null)
            {
                return;
            }

            foreach (var sensorKey in _activeSensorKeys)
            {
                if (!_segmentsBySensorKey.TryGetValue(sensorKey, out var segmentGroup))
                {
                    continue;
                }

                if (!segmentGroup.Segments.Any())
                {
                    continue;
                }

                _boundaryVM.SetActiveSensorKey(sensorKey);
                return;
            }

            _boundaryVM.SetActiveSensorKey(_activeSensorKeys.FirstOrDefault());
        }

        /// <summary>
        /// The first layer that passes the DisplayGrouping filter becomes the background, and later
        /// ones are wrapped in LayerHolders. All of them use the current quality. The sensor keys
        /// are recomputed last, because GetSensorKeysForCurrentLayers reads the BackgroundLayer and
        /// Layers filled here.
        /// </summary>
        private void HandleLayersChanged(BoxDisplayState boxState)
        {
            // The background is cleared first so the loop's "first match becomes background" rule
            // starts over. The loop relies on every layer having a ForConfiguredLayer whenever
            // DisplayGrouping is not -1.
            BackgroundLayer = null;
            Layers.Clear();
            foreach (var cachedBoxLayer in boxState.Layers.Where(x =>
                DisplayGrouping == -1 || x.ForConfiguredLayer.DisplayGroup == DisplayGrouping))
            {
                if (BackgroundLayer == null)
                {
                    BackgroundLayer = cachedBoxLayer.WithQuality(_quality);
                    continue;
                }

                Layers.Add(new LayerHolder() {Layer = cachedBoxLayer.WithQuality(_quality)});
            }

            // Reset on each rebuild. Only the -2 case below turns it back on.
            CoreLogOnly = false;
            //If CLASSIFICATION_GROUP is the selected image, date_model should be the background.
            if (DisplayGrouping == -2)
            {
                // With -2, the filter above keeps only layers whose DisplayGroup is -2. The
                // background is then replaced by the first layer in DisplayGroup 0, if one exists,
                // and CoreLogOnly marks that case.
                var colourImage = boxState.Layers.FirstOrDefault(x => x.ForConfiguredLayer.DisplayGroup == 0);
                if (colourImage != null)
                {
                    BackgroundLayer = colourImage.WithQuality(_quality);
                    CoreLogOnly = true;
                }
            }
            // Set even when no layer passed the filter. From here on, depth points may become
            // visible through DepthPointsIsVisible.
            IsDisplayingImages = true;

            var activeSensorKeys = GetSensorKeysForCurrentLayers();
            UpdateActiveSensorKey(activeSensorKeys);
        }

        public bool CoreLogOnly
        {
            get { return _coreLogOnly; }
            set
            {
                if (_coreLogOnly == value)
                {
                    return;
                }
                _coreLogOnly = value;
                RaisePropertyChanged(() => CoreLogOnly);
            }
        }

        public bool IsDisplayingImages
        {
            get { return _isDisplayingImages; }
            set
            {
                if (_isDisplayingImages == value)
                {
                    return;
                }
                _isDisplayingImages = value;
                RaisePropertyChanged(() => DepthPointsIsVisible);
                RaisePropertyChanged(() => IsDisplayingImages);
            }
        }

        public bool DepthPointsIsVisible
        {
            // Both flags are required. IsDisplayingImages only becomes true after the first layer
            // rebuild.
            get { return IsDisplayingImages && ShowDepthPointsSelected; }
        }

        public bool ShowDepthPointsSelected
        {
            get { return _showDepthPointsSelected; }
            set
            {
                if (_showDepthPointsSelected == value)
                {
                    return;
                }
                _showDepthPointsSelected = value;
                RaisePropertyChanged(() => DepthPointsIsVisible);
                RaisePropertyChanged(() => ShowDepthPointsSelected);
                // The child is created or detached before DepthPointsViewModel is raised, so
                // bindings read the updated child.
                EnsureSubViewsInit();
                RaisePropertyChanged(() => DepthPointsViewModel);
            }
        }

        /// <summary>
        /// Showing the overlay may create children, triggers a one-time detail fetch and resumes
        /// the base component. Hiding it detaches children and pauses the base component. The base
        /// methods are called directly, so the messenger subscriptions made in the OnResume
        /// override are left in place. The child view model properties are raised last, after
        /// EnsureSubViewsInit has settled them.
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

                RaisePropertyChanged(() => IsVisible);
                EnsureSubViewsInit();

                if (_isVisible && !_didFetchOnVisible)
                {
                    _didFetchOnVisible = true;
                    Dispatch(ActionCreator.FetchBoxDetail(ProjectId, BoreholeId, BoxId));
                }

                if (_isVisible)
                {
                    base.OnResume();
                }
                else
                {
                    base.OnPause();
                }

                RaisePropertyChanged(() => DepthPointsViewModel);
                RaisePropertyChanged(() => TrayBoundaryViewModel);
                RaisePropertyChanged(() => SpectralBoxImageViewModel);
            }
        }

        public CachedBoxLayer BackgroundLayer
        {
            get { return _backgroundLayer; }
            set
            {
                if (Equals(_backgroundLayer, value))
                {
                    return;
                }
                _backgroundLayer = value;
                RaisePropertyChanged(() => BackgroundLayer);
            }
        }

        public bool ShowLayers => true;

        /// <summary>
        /// True unless _depth is within 0.1 of -1. For example, _depth=-1 gives |0| &gt; 0.1, which
        /// is false, and _depth=12.3 gives true.
        /// </summary>
        public bool HasDepth => Math.Abs(_depth - -1.0) > 0.1;

        public string Depth
        {
            get
            {
                // A single active sensor shows the bare depth. With several, each line is "label:
                // depth". For example, with "0.###" and entries Base=12.3456 and K=12.5, the
                // result is "Base: 12.346", then a newline, then "K: 12.5". No entries shows "Not
                // Available".
                if (_depthEntries.Count == 1)
                {
                    return _depthEntries[0].Depth.ToString(_depthFormat);
                }
                if (_depthEntries.Count > 1)
                {
                    return string.Join(Environment.NewLine,
                        _depthEntries.Select(entry => $"{entry.Label}: {entry.Depth.ToString(_depthFormat)}"));
                }

                return "Not Available";
            }
        }

        public FocusPointInfo FocusPointInfo
        {
            get { return _focusPointInfo; }
            set
            {
                if (Equals(_focusPointInfo, value))
                {
                    return;
                }
                _focusPointInfo = value;
                RaisePropertyChanged(() => FocusPointInfo);
                // A non-null value publishes a cursor coordinate message and makes sure box detail
                // has been requested. FetchBoxDetail does nothing if it already ran.
                if (value != null)
                {
                    var message = new TrayViewCursorCoordinate(this, value, true);
                    _messenger.Publish(message);
                    FetchBoxDetail();
                }
            }
        }

        public bool HasDescription => !string.IsNullOrEmpty(XmlDescription);

        public bool HasSelectedPoint
        {
            // A selection exactly at (0,0) reads as no selection.
            get { return SelectedPoint != default(Point); }
        }

        public Point SelectedPoint
        {
            get { return _selectedPoint; }
            set
            {
                if (Point.Equals(_selectedPoint, value))
                {
                    return;
                }
                _selectedPoint = value;
                RaisePropertyChanged(() => HasSelectedPoint);
                RaisePropertyChanged(() => SelectedPoint);
                // Selections made while annotating are kept locally but not published to other
                // listeners.
                if (!IsAnnotating)
                {
                    var message = new PointSelectedOnBox(this, BoxId, _selectedPoint.X, _selectedPoint.Y);
                    _messenger.Publish(message);
                }
            }
        }

        public bool ShowThumbnails
        {
            get { return _showThumbnails; }
            private set
            {
                if (_showThumbnails == value)
                {
                    return;
                }

                _showThumbnails = value;
                RaisePropertyChanged(() => ShowThumbnails);
            }
        }

        public string XmlDescription
        {
            get { return _xmlDescription; }
            set
            {
                // A description that differs only in letter case is treated as unchanged.
                if (string.Equals(_xmlDescription, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                _xmlDescription = value;
                RaisePropertyChanged(() => HasDescription);
                RaisePropertyChanged(() => XmlDescription);
            }
        }

        public bool ImageSizeChanged
        {
            get { return _imageSizeChanged; }
            set
            {
                if (_imageSizeChanged == value)
                {
                    return;
                }
                _imageSizeChanged = value;
                RaisePropertyChanged(() => ImageSizeChanged);
            }
        }

        /// <summary>
        /// Looks up a depth in each active sensor's segment group, skipping results equal to -1.
        /// For example, with active {Base, K}, Base returning 10.2 and K returning -1, there is one
        /// entry: _depth=10.2 and Depth shows "10.2". With no entries, _depth goes back to -1. The
        /// message carries the primary depth, every depth and the primary key, and it also comes
        /// back to this instance, where HandleBoxHoverDepthChanged recognises it as its own.
        /// </summary>
        public void SetCurrentHoverLocation(Point hoverPercentage)
        {
            var entries = new List<DepthDisplayEntry>();
            foreach (var key in _activeSensorKeys)
            {
                if (_segmentsBySensorKey.TryGetValue(key, out var segmentGroup))
                {
                    var depth = _depthCalculationService.GetDepth(hoverPercentage.X, hoverPercentage.Y, segmentGroup.Segments);
                    if (depth != -1.0)
                    {
                        entries.Add(new DepthDisplayEntry(segmentGroup.SensorKey, depth));
                    }
                }
            }

            _depthEntries = entries;
            _depth = _depthEntries.FirstOrDefault()?.Depth ?? -1.0;

            var allDepths = _depthEntries.Select(entry => entry.Depth).ToArray();
            var primarySensorKey = _activeSensorKeys.FirstOrDefault() ?? BaseSensorKey;
            var message = new HoverOverBoxAtPoint(this, BoxId, hoverPercentage.X, hoverPercentage.Y, _depth, allDepths, primarySensorKey);
            _messenger.Publish(message);
            RaisePropertyChanged(() => Depth);
            RaisePropertyChanged(() => HasDepth);
        }

        public ICommand ZoomToFullExtentCommand => new MvxCommand(ZoomToFullExtent);

        private void ZoomToFullExtent()
        {
            // Clears the size-changed flag, resets the zoom and then leaves measuring for panning,
            // in that order.
            ImageSizeChanged = false;
            ZoomToFullExtentAction?.Invoke();
            Measuring = false;
            PanSelected?.Invoke();
        }

        public Action ZoomToFullExtentAction
        {
            get { return _zoomToFullExtentAction; }
            set
            {
                if (Equals(_zoomToFullExtentAction, value))
                {
                    return;
                }
                _zoomToFullExtentAction = value;
                // Raised together with ZoomToFullExtentCommand so that bindings re-read the
                // command, which creates a new instance on each read.
                RaisePropertyChanged(() => ZoomToFullExtentCommand);
                RaisePropertyChanged(() => ZoomToFullExtentAction);
            }
        }

        public bool ShowDepthIndicator
        {
            get { return _showDepthIndicator; }
            set
            {
                if (_showDepthIndicator == value)
                {
                    return;
                }
                _showDepthIndicator = value;
                RaisePropertyChanged(() => ShowDepthIndicator);
            }
        }

        public bool ShowPointIndicator
        {
            get { return _showPointIndicator; }
            set
            {
                if (_showPointIndicator == value)
                {
                    return;
                }
                _showPointIndicator = value;
                RaisePropertyChanged(() => ShowPointIndicator);
            }
        }

        public void NotifyHoverOut()
        {
            // The hover-end message reaches other overlays on the same box, which clear their
            // indicators. This instance ignores its own message, so it clears itself directly.
            _messenger.Publish(HoverOverBoxAtPoint.CreateHoverEnd(this, BoxId));
            HoverOut();
        }

        /// <summary>
        /// Resets both indicators, their position and size, and the depth indicator list. If a
        /// focus point exists it is replaced by one that keeps the same layers with null values.
        /// Setting a non-null FocusPointInfo publishes a cursor coordinate message and calls
        /// FetchBoxDetail.
        /// </summary>
        public void HoverOut()
        {
            ShowDepthIndicator = false;
            ShowPointIndicator = false;
            HoverPointX = 0;
            HoverPointY = 0;
            SegmentSize = 0;
            DepthIndicators.Clear();
            RaisePropertyChanged(() => HasDepthIndicators);
            if (FocusPointInfo != null)
            {
                var info = new FocusPointInfo();
                foreach (var dataPoint in FocusPointInfo.DataPoints)
                {
                    info.Add(dataPoint.Layer, null);
                }
                FocusPointInfo = info;
            }
        }

        /// <summary>
        /// Handles four cases. A hover end from another sender on this box clears the indicators. A
        /// hover on another box removes any indicator shown here. This overlay's own hover reports
        /// the point through DepthUpdated and removes any indicator. A hover from another overlay
        /// on the same box reports the point and shows a point indicator there.
        /// </summary>
        private void HandleBoxHoverDepthChanged(HoverOverBoxAtPoint obj)
        {
            if (obj.IsHoverEnd)
            {
                if (obj.BoxId == BoxId && !ReferenceEquals(obj.Sender, this))
                {
                    HoverOut();
                }
                return;
            }
            if (obj.BoxId != BoxId)
            {
                RemoveIndicator();
                return;
            }
            if (ReferenceEquals(obj.Sender, this))
            {
                DepthUpdated?.Invoke(new Point(obj.PercentageX, obj.PercentageY));
                RemoveIndicator();
                return;
            }
            DepthUpdated?.Invoke(new Point(obj.PercentageX, obj.PercentageY));
            DepthIndicators.Clear();
            RaisePropertyChanged(() => HasDepthIndicators);
            HoverPointX = obj.PercentageX;
            HoverPointY = obj.PercentageY;
            // Fixed indicator size for hovers mirrored from another overlay on the same box.
            SegmentSize = 0.200;
            ShowDepthIndicator = true;
            ShowPointIndicator = true;
        }

        private void RemoveIndicator()
        {
            // Skips HoverOut when no indicator is shown, which avoids needless property changes
            // and a rebuilt focus point on every hover over another box.
            if (!ShowDepthIndicator)
            {
                return;
            }
            HoverOut();
        }

        /// <summary>
        /// Converts a depth back into a point in each active sensor's segment group. The colour
        /// index only advances for keys that produced a point. For example, with active {Base, K}
        /// where Base has no point at that depth, K gets colour index 0. If no key produced a
        /// point, everything is cleared through HoverOut.
        /// </summary>
        public void HoverOverAtDepth(double objHoverDepth)
        {
            DepthIndicators.Clear();
            var colourIndex = 0;
            foreach (var key in _activeSensorKeys)
            {
                if (_segmentsBySensorKey.TryGetValue(key, out var segmentGroup))
                {
                    var point = _depthCalculationService.GetPoint(objHoverDepth, segmentGroup.Segments);
                    if (!point.HasValue)
                    {
                        continue;
                    }
                    var info = point.Value;
                    DepthIndicators.Add(new DepthIndicatorDisplayModel
                    {
                        PercentX = info.PercX,
                        PercentY = info.PercY,
                        SegmentSize = info.PercWidth,
                        Colour = _depthIndicatorColourResolver.ResolveColour(colourIndex, segmentGroup.SensorKey)
                    });
                    colourIndex++;
                }
            }
            if (DepthIndicators.Count == 0)
            {
                HoverOut();
                return;
            }
            ShowDepthIndicator = true;
            // Depth-driven hovers show only the depth bands, not the single point indicator used
            // for mirrored hovers.
            ShowPointIndicator = false;
            RaisePropertyChanged(() => HasDepthIndicators);
        }

        /// <summary>
        /// Backed by the collection's count. Callers raise it after changing DepthIndicators.
        /// </summary>
        public bool HasDepthIndicators => DepthIndicators.Count > 0;

        public double HoverPointX
        {
            get { return _hoverPointX; }
            set
            {
                if (_hoverPointX == value)
                {
                    return;
                }
                _hoverPointX = value;
                RaisePropertyChanged(() => HoverPointX);
            }
        }

        public double HoverPointY
        {
            get { return _hoverPointY; }
            set
            {
                if (_hoverPointY == value)
                {
                    return;
                }
                _hoverPointY = value;
                RaisePropertyChanged(() => HoverPointY);
            }
        }

        public double SegmentSize
        {
            get { return _segmentSize; }
            set
            {
                if (_segmentSize == value)
                {
                    return;
                }
                _segmentSize = value;
                RaisePropertyChanged(() => SegmentSize);
            }
        }

        public Action<Point> DepthUpdated
        {
            get { return _depthUpdated; }
            set
            {
                if (Equals(_depthUpdated, value))
                {
                    return;
                }
                _depthUpdated = value;
                RaisePropertyChanged(() => DepthUpdated);
            }
        }

        private void HandleSpectralPointRemoved(SpectralPointRemovedEvent obj)
        {
            // Removals are applied even while paused, unlike pins.
            if (obj.BoxId != BoxId)
            {
                return;
            }
            RemovePointAt(obj.X, obj.Y);
        }

        private void HandleSpectralPointPinned(SpectralPointPinnedEvent obj)
        {
            if (obj.BoxId != BoxId)
            {
                return;
            }

            // Pins arriving while paused are dropped, not queued.
            if (_isPaused)
                return;

            var point = new PinnedPoint
            {
                Colour = obj.Colour,
                X = obj.X,
                Y = obj.Y
            };
            // Any pin at exactly the same coordinates is replaced, so re-pinning a point updates
            // its colour without creating a duplicate.
            RemovePointAt(obj.X, obj.Y);
            PinnedPoints.Add(point);
        }

        private void RemovePointAt(double x, double y)
        {
            // Matches exact double equality and removes only the first match.
            var point = PinnedPoints.FirstOrDefault(o => o.X == x && o.Y == y);
            if (point != null)
            {
                PinnedPoints.Remove(point);
            }
        }

        public class PinnedPoint
        {
            /// <summary>
            /// Fixed marker size, the same for every pin.
            /// </summary>
            public double PinnedPointSize { get; } = 0.05;
            public double X { get; set; }
            public double Y { get; set; }

            public IHaveColour Colour { get; set; }
        }

        internal void SetImageQuality(DisplayQuality displayQuality)
        {
            // The change from Low to None is ignored, so once a Low quality is set it is never
            // downgraded to None.
            if (_quality == displayQuality)
            {
                return;
            }

            if (_quality == DisplayQuality.Low && displayQuality == DisplayQuality.None)
            {
                return;
            }

            _quality = displayQuality;

            // Without a background there are no layers to update yet. The stored quality is
            // applied when HandleLayersChanged next builds them.
            if (BackgroundLayer == null)
            {
                return;
            }

            BackgroundLayer = BackgroundLayer.WithQuality(_quality);

            foreach (var layerHolder in Layers)
            {
                // Existing holders are updated in place, while the background layer is replaced
                // with a re-qualified copy.
                layerHolder.ChangeDisplayQuality(_quality);
            }
        }

        public string MeasureDistance
        {
            get { return _measureDistance; }
            set
            {
                // Values that differ only in letter case are treated as unchanged.
                if (string.Equals(_measureDistance, value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                _measureDistance = value;
                RaisePropertyChanged(() => MeasureDistance);
            }
        }

        public bool ForwardMessages
        {
            get { return _forwardMessages; }
            set
            {
                if (_forwardMessages == value) return;
                _forwardMessages = value;
                // PanVisible, EditVisible and Panning are derived from this flag, so all three are
                // raised with it.
                RaisePropertyChanged(() => PanVisible);
                RaisePropertyChanged(() => EditVisible);
                RaisePropertyChanged(() => Panning);
                RaisePropertyChanged(() => ForwardMessages);
            }
        }

        public bool Measuring
        {
            get { return _measuring; }
            set
            {
                if (_measuring == value) return;
                _measuring = value;
                // Panning is derived from this flag, so it is raised with it.
                RaisePropertyChanged(() => Panning);
                RaisePropertyChanged(() => Measuring);
            }
        }

        private void Measure()
        {
            // Enters measuring mode and dispatches a telemetry start event tagged with the
            // project, borehole and box names. These are null if no full state has arrived through
            // Update yet.
            Measuring = true;
            Dispatch(TelemetryActionCreator.StartEvent("Tray Image Measure",
                new Dictionary<string, IComparable>
                {
                    {"Project", ProjectName},
                    {"Borehole", BoreholeName},
                    {"Box", BoxName}
                }));
        }

        /// <summary>
        /// Invoked by PanCommand and ZoomToFullExtent after Measuring is cleared.
        /// </summary>
        public Action PanSelected { get; set; }

        /// <summary>
        /// Run from Init and from the OnPause override. It is not run when the IsVisible setter
        /// pauses the base component.
        /// </summary>
        public Action Pausing
        {
            get { return _pausing; }
            set
            {
                if (Equals(_pausing, value))
                {
                    return;
                }
                _pausing = value;
                RaisePropertyChanged(() => Pausing);
            }
        }

        public double PixelSize
        {
            get { return _pixelSize; }
            set
            {
                if (_pixelSize == value)
                {
                    return;
                }
                _pixelSize = value;
                RaisePropertyChanged(() => PixelSize);
            }
        }
    }
}
