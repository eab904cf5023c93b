/*
 * Drives one boundary (zone) column for a borehole in a report mosaic, turning a boundary data
 * provider's zones into display items placed within a visible depth window. Setting Config,
 * BoreholeId or ProjectId rebuilds the provider through InitializeProvider once all three are
 * present. Update then takes an AppState, copies the navigation IDs and refreshes the provider. It
 * recomputes the background, on-core and annotation flags, and refills Boundaries only when
 * DidChange approves the provider's ChangedDate. ChangeDepthLimits, ChangeVisibleDepth and PanBy
 * move the window and recompute each zone's start and end fractions, while the commands dispatch
 * store messages or call the exporter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport {
    /// <summary>
    /// Several members required by the implemented interfaces return null, return false or ignore
    /// their input here, such as Model, SeriesToSelect, SelectNamedData and ShowSettingsCommand.
    /// </summary>
    public class BoundaryDataReportViewModel : MvxComponent<AppState>, IBoundaryItem, IBoreholeItem, IBoreholeDepthItem {
        private readonly IReportExporter _reportExporter;
        /// <summary>
        /// The visible window in depth units; it changes only through ChangeVisibleDepth, and PanBy
        /// keeps it inside the _minDepth.._maxDepth limits.
        /// </summary>
        private double _visibleStartDepth;
        private double _visibleEndDepth;
        /// <summary>
        /// The outer depth limits are written only by ChangeDepthLimits and are read by PanBy,
        /// ZoomRatio and the percentage guard in UpdateDepthPercentages.
        /// </summary>
        private double _minDepth;
        private double _maxDepth;
        private IBoreholeItemDelegate _delegate;
        private string _clientId;
        private string _projectId;
        private string _boreholeId;
        private BoundaryViewConfig _config;
        /// <summary>
        /// A fresh GUID for each provider that InitializeProvider builds, passed to DidChange in
        /// Update and used to seed InstanceId the first time.
        /// </summary>
        private string _providerRandomId;
        private string _title;
        private double _endDepth;
        private double _startDepth;
        private double _hoverDepth;
        private readonly IBoundaryDataProviderFactory _providerFactory;
        private IBoundaryDataProvider _provider;
        private bool _hasData;
        private bool _hideView;
        /// <summary>
        /// Starts empty so Clear and Count never meet null; Update clears and refills this same
        /// instance, so bound views see collection changes rather than a new reference.
        /// </summary>
        private ObservableCollection<CrossReportDisplayItem> _boundaries = new ObservableCollection<CrossReportDisplayItem>();
        private bool _canAnnotate;
        private bool _isBackground;
        /// <summary>
        /// The annotation group found by the last Update; EditCommand sends it as it stands.
        /// </summary>
        private AnnotationGroupDefinition _group;
        private bool _isOnCore;
        private bool _didResize;
        private bool _allowExport;
        private bool _hasProjectView = true;
        private bool _isImportedReport;
        private int _order;
        private int _displayOrder;
        private bool _isDragging;
        private bool _isDropTarget;
        private int _width = 70;
        private int _leftMargin;
        private bool _isVisible = true;
        private string _instanceId;
        private string _fileId;
        private bool _showTooltip;

        /// <summary>
        /// Receives UserChangedVisibleDepth from PanBy and DataLoaded from Update; both calls are
        /// skipped while it is null.
        /// </summary>
        public IBoreholeItemDelegate Delegate {
            get => _delegate;
            set {
                if (Equals(_delegate, value)) {
                    return;
                }
                _delegate = value;
                RaisePropertyChanged(() => Delegate);
            }
        }

        public string ClientId {
            get => _clientId;
            set {
                // The comparison ignores case, so a value that differs only in letter case raises
                // no notification.
                if (string.Equals(_clientId, value, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        /// <summary>
        /// Written from the navigation state in Update; because the commands below read it, their
        /// properties are re-raised so bindings fetch a fresh command.
        /// </summary>
        public string ProjectId {
            get => _projectId;
            private set {
                if (_projectId == value) {
                    return;
                }
                _projectId = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => ProjectId);
                // A changed project ID drops the current provider and builds a new one for the new
                // project.
                InitializeProvider();
            }
        }

        /// <summary>
        /// Update returns at once while this is null, so a caller must set it before anything
        /// loads.
        /// </summary>
        public string BoreholeId {
            get => _boreholeId;
            set {
                if (_boreholeId == value) {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => BoreholeId);
                InitializeProvider();
            }
        }

        /// <summary>
        /// A new config also re-raises ExportCommand, whose handler passes the config to the
        /// exporter.
        /// </summary>
        public BoundaryViewConfig Config {
            get => _config;
            set {
                if (_config == value) {
                    return;
                }
                _config = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => Config);
                InitializeProvider();
            }
        }

        /// <summary>
        /// Throws away any existing provider and its displayed zones, then builds a new one only
        /// when Config, BoreholeId and ProjectId are all present. No data is pulled here; the next
        /// Update reads Title, HasData and Boundaries from the new provider.
        /// </summary>
        private void InitializeProvider() {
            if (_provider != null) {
                // Clearing first means an incomplete or failed rebuild leaves an empty column
                // instead of the previous provider's zones.
                _provider = null;
                Clear();
            }
            if (Config == null || string.IsNullOrWhiteSpace(BoreholeId) || string.IsNullOrWhiteSpace(ProjectId)) {
                return;
            }

            _providerRandomId = Guid.NewGuid().ToString();
            // InstanceId is seeded only while it is null, so it stays the same across later
            // provider rebuilds and matches what ViewAsZonesCommand sends for removal.
            if (InstanceId == null) {
                InstanceId = _providerRandomId;
            }
            _provider = _providerFactory.GetProvider(Config, ProjectId, BoreholeId);
            // The factory may return null; Update then stops before it touches the provider.
            if (_provider != null) {
                _provider.ShowDialogAction = ShowDialog;
            }
            // FileId, and through it BoundaryId, follows the config even when no provider was
            // obtained.
            FileId = Config.ProviderId;
        }

        /// <summary>
        /// Filled from the provider in Update and reset to null by Clear; ReportName and AliasName
        /// mirror it.
        /// </summary>
        public string Title {
            get => _title;
            private set {
                if (string.Equals(_title, value, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
                _title = value;
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => ReportName);
                RaisePropertyChanged(() => AliasName);
                RaisePropertyChanged(() => Title);
            }
        }


        /// <summary>
        /// StartDepth and EndDepth span the loaded zones and change only when Update loads a
        /// non-empty set, so they keep their old values otherwise.
        /// </summary>
        public double EndDepth {
            get => _endDepth;
            private set {
                if (_endDepth == value) {
                    return;
                }
                _endDepth = value;
                RaisePropertyChanged(() => EndDepth);
            }
        }

        public double StartDepth {
            get => _startDepth;
            private set {
                if (_startDepth == value) {
                    return;
                }
                _startDepth = value;
                RaisePropertyChanged(() => StartDepth);
            }
        }

        public ObservableCollection<CrossReportDisplayItem> Boundaries {
            get => _boundaries;
            private set {
                if (Equals(_boundaries, value)) {
                    return;
                }
                _boundaries = value;
                RaisePropertyChanged(() => DataLoaded);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => Boundaries);
            }
        }

        /// <summary>
        /// These setters raise no notification; views see window changes through the per-zone
        /// percentages that ChangeVisibleDepth recomputes.
        /// </summary>
        public double VisibleStartDepth {
            get => _visibleStartDepth;
            private set => _visibleStartDepth = value;
        }

        public double VisibleEndDepth {
            get => _visibleEndDepth;
            private set => _visibleEndDepth = value;
        }

        public double HoverDepth => _hoverDepth;

        /// <summary>
        /// Rejects the whole move, with no clamping, if either edge would leave the limits.
        /// Example: limits 0..100 and window 10..40; a pan of +70 gives end 110 &gt; 100 and is
        /// ignored, while -5 gives 5..35 and is applied. Only this path notifies the delegate of a
        /// user change.
        /// </summary>
        public void PanBy(double panDepthChange) {
            if (VisibleStartDepth + panDepthChange < _minDepth) {
                return;
            }
            if (VisibleEndDepth + panDepthChange > _maxDepth) {
                return;
            }
            ChangeVisibleDepth(VisibleStartDepth + panDepthChange, VisibleEndDepth + panDepthChange);
            Delegate?.UserChangedVisibleDepth(this);
        }

        /// <summary>
        /// Set as each zone's ViewPropertiesAction in Update, so a zone's properties request goes
        /// to whichever provider is current when it fires.
        /// </summary>
        private void ShowProperties(CrossReportDisplayItem zone) {
            _provider.ShowProperties(zone);
        }

        /// <summary>
        /// The provider is not created here; it waits for Config, BoreholeId and ProjectId to be
        /// set.
        /// </summary>
        public BoundaryDataReportViewModel(IStore<AppState> store, IBoundaryDataProviderFactory factory, IReportExporter reportExporter) : base(store) {
            _providerFactory = factory;
            _reportExporter = reportExporter;
        }

        private void Clear() {
            Boundaries.Clear();
            Title = null;
        }

        /// <summary>
        /// Works through a chain of early exits: no borehole, no project, no provider, or provider
        /// without data. Each exit leaves Boundaries as they were. Beyond these, the zones are
        /// rebuilt only when DidChange reports a change.
        /// </summary>
        protected override void Update(AppState state) {
            if (BoreholeId == null) {
                return;
            }

            // Copied on every call; the ProjectId setter rebuilds the provider only when the value
            // really differs.
            ClientId = state.NavigationState.ClientId;
            ProjectId = state.NavigationState.ProjectId;
            if (ProjectId == null) {
                return;
            }

            if (_provider == null) {
                return;
            }

            Title = _provider.Title;
            _provider.Refresh();

            // When the provider has no data the method stops here, so earlier zones stay on
            // screen.
            HasData = _provider.HasData;
            if (!HasData) {
                return;
            }

            var projectState = AppStateSelectors.GetProject(state, ProjectId);
            // True when the selected workspace's cross report uses this config's provider; a
            // missing workspace or cross report gives false.
            IsBackground = projectState.SelectedWorkspace?.CrossReport?.ProviderId == Config.ProviderId;
            RaisePropertyChanged(() => IsBackground);
            // The same test against the workspace's boundary layer decides whether this data is
            // currently shown on the core.
            IsOnCore = projectState.SelectedWorkspace?.BoundaryLayerConfig?.ProviderId == Config.ProviderId;
            RaisePropertyChanged(() => IsOnCore);

            // A project whose annotation state or group definitions are not loaded yet has no group.
            state.AnnotationState.ProjectAnnotationStates.TryGetValue(ProjectId, out var metadata);
            // The group is the first definition whose _id equals this config's ProviderId.
            _group = metadata?.AnnotationGroupDefinitions?.FirstOrDefault(x => x._id == Config.ProviderId);
            // Annotating needs both a matching group and the permission; a missing PermissionSet
            // counts as no permission.
            CanAnnotate = _group != null && projectState.PermissionSet?.CanAnnotate == true;
            RaisePropertyChanged(() => CanAnnotate);
            // The provider's ChangedDate is passed together with _providerRandomId, the GUID made
            // for the current provider instance.
            if (!DidChange(_provider.ChangedDate, _providerRandomId)) {
                return;
            }

            // True only for the first fill, when the column is still empty and the provider has
            // zones; the flag is reset after a delay below.
            HideView = Boundaries.Count == 0 && _provider.Boundaries.Count() > 0;

            Boundaries.Clear();
            // Zones are added in ascending From order, and each one gets its properties callback
            // and its fractions for the current window before it is added.
            foreach (var display in _provider.Boundaries.OrderBy(x => x.From)) {
                display.ViewPropertiesAction = ShowProperties;
                UpdateDepthPercentages(display);
                Boundaries.Add(display);

            }

            if (HideView) {
                // The continuation may run off the UI thread, so the reset of HideView is sent
                // back through the main-thread dispatcher about 800 ms later.
                Task.Delay(800).ContinueWith(t => Dispatcher.RequestMainThreadAction(() => HideView = false));
            }

            // Example: zones 5..12 and 10..30 give StartDepth 5 and EndDepth 30.
            if (Boundaries.Any()) {
                StartDepth = Boundaries.Min(x => x.From);
                EndDepth = Boundaries.Max(x => x.To);
            }
            // The delegate hears about the load only after the collection is filled and the depth
            // span is set.
            Delegate?.DataLoaded(this);

            RaisePropertyChanged(() => DataLoaded);
        }

        public bool HasData {
            get => _hasData;
            set {
                if (_hasData == value) {
                    return;
                }
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }


        public bool HideView {
            get => _hideView;
            set {
                if (_hideView == value) {
                    return;
                }
                _hideView = value;
                RaisePropertyChanged(() => HideView);
            }
        }

        /// <summary>
        /// Derived from the count, so it is re-raised at the end of Update and whenever the
        /// collection reference changes.
        /// </summary>
        public bool DataLoaded => Boundaries.Count > 0;

        public bool CanAnnotate {
            get => _canAnnotate;
            set {
                if (_canAnnotate == value) {
                    return;
                }
                _canAnnotate = value;
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => CanAnnotate);
            }
        }

        public bool IsBackground {
            get => _isBackground;
            set {
                if (_isBackground == value) {
                    return;
                }
                _isBackground = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => IsBackground);
            }
        }

        /// <summary>
        /// A new command is built on every read. It toggles the zones as background: with
        /// IsBackground it removes this instance, and otherwise it shows a copy of the config
        /// carrying only title, provider ID, type, props and sensor.
        /// </summary>
        public ICommand ViewAsZonesCommand => new MvxCommand(() => {
            if (IsBackground) {
                Dispatch(new RemoveCrossReportMessage(InstanceId, BoreholeId));
            } else {
                var config = new BoundaryViewConfig {
                    Title = Config.Title,
                    ProviderId = Config.ProviderId,
                    ProviderType = Config.ProviderType,
                    ProviderProps = Config.ProviderProps,
                    Sensor = Config.Sensor,
                };
                Dispatch(new ShowCrossReportMessage(ProjectId, config));
            }
        });

        /// <summary>
        /// CanAnnotate is checked again when the command runs, and the group sent is the one found
        /// by the last Update.
        /// </summary>
        public ICommand EditCommand => new MvxCommand(() => {
            if (!CanAnnotate) {
                return;
            }
            Dispatch(new StartAnnotatingWithGroupMessage(_group, _boreholeId));
        });

        public bool IsOnCore {
            get => _isOnCore;
            set {
                if (_isOnCore == value) {
                    return;
                }
                _isOnCore = value;
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => IsOnCore);
            }
        }

        /// <summary>
        /// Removal is keyed by Title and project; adding sends a config copy with half opacity.
        /// </summary>
        public ICommand ShowOnCoreCommand => new MvxCommand(() => {
            if (IsOnCore) {
                Dispatch(new RemoveBoundaryLayerMessage(Title, _projectId));
            } else {
                var config = new BoundaryViewConfig {
                    Opacity = 0.5,
                    Title = Config.Title,
                    ProviderId = Config.ProviderId,
                    ProviderType = Config.ProviderType,
                    ProviderProps = Config.ProviderProps,
                    Sensor = Config.Sensor,
                };
                Dispatch(new ShowBoundaryLayerMessage(_projectId, config));
            }
        });

        public bool HasProjectView {
            get => _hasProjectView;
            set {
                if (_hasProjectView == value) {
                    return;
                }
                _hasProjectView = value;
                RaisePropertyChanged(() => HasProjectView);
            }
        }

        /// <summary>
        /// The explore message is sent only when a config exists, but navigation to the project
        /// reports view happens either way.
        /// </summary>
        public ICommand CompareInProjectCommand => new MvxCommand(() => {
            if (Config != null) {
                Dispatch(new ExploreSpecificReportMessage(_projectId, BoreholeId, Config.UniqueId));
            }
            ShowViewModel<ProjectReportsViewModel>();
        });

        /// <summary>
        /// Only stores the limits and recomputes nothing. UpdateDepthPercentages does nothing while
        /// max is zero or negative, so limits with a positive max must arrive before zone fractions
        /// are computed.
        /// </summary>
        public void ChangeDepthLimits(double min, double max) {
            _maxDepth = max;
            _minDepth = min;
        }

        /// <summary>
        /// No bounds check and no delegate call happen here; PanBy adds both around this method.
        /// </summary>
        public void ChangeVisibleDepth(double start, double end) {
            VisibleStartDepth = start;
            VisibleEndDepth = end;
            UpdateZoneDepths();
        }

        /// <summary>
        /// Returns the depth's position as a fraction of the visible window. Example: window
        /// 100..200 and depth 150 give 0.5, while depths outside the window give values below 0 or
        /// above 1.
        /// </summary>
        private double GetDepthPercentage(double depth) {
            var visibleTotalDepth = VisibleEndDepth - VisibleStartDepth;
            return (depth - VisibleStartDepth) / visibleTotalDepth;
        }

        private void UpdateDepthPercentages(CrossReportDisplayItem display) {
            if (_maxDepth <= 0) {
                return;
            }
            // A temporary from or to value, when it is not null, takes the place of the stored
            // depth.
            display.StartPercentage = GetDepthPercentage(display.TempFrom ?? display.From);
            display.EndPercentage = GetDepthPercentage(display.TempTo ?? display.To);
        }

        private void UpdateZoneDepths() {
            foreach (var boundaries in Boundaries) {
                UpdateDepthPercentages(boundaries);
            }
        }

        public bool DidResize {
            get => _didResize;
            set {
                if (_didResize == value) {
                    return;
                }
                _didResize = value;
                RaisePropertyChanged(() => DidResize);
            }
        }

        /// <summary>
        /// CanBeExported mirrors this flag, so both it and ExportCommand are re-raised.
        /// </summary>
        public bool AllowExport {
            get => _allowExport;
            set {
                if (_allowExport == value) {
                    return;
                }
                _allowExport = value;
                RaisePropertyChanged(() => CanBeExported);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => AllowExport);
            }
        }

        public bool CanBeExported => AllowExport;

        /// <summary>
        /// Export runs only when it is allowed and at least one zone is loaded, and it passes the
        /// current config.
        /// </summary>
        public ICommand ExportCommand => new MvxCommand(() => {
            if (!CanBeExported || !DataLoaded) {
                return;
            }
            _reportExporter.Export(_config);
        });

        public bool IsImportedReport {
            get => _isImportedReport;
            set {
                if (_isImportedReport == value) {
                    return;
                }
                _isImportedReport = value;
                RaisePropertyChanged(() => IsImportedReport);
            }
        }

        public int Order {
            get => _order;
            set {
                if (_order == value) {
                    return;
                }
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public int DisplayOrder {
            get => _displayOrder;
            set {
                if (_displayOrder == value) {
                    return;
                }
                _displayOrder = value;
                RaisePropertyChanged(() => DisplayOrder);
            }
        }

        public bool IsDragging {
            get => _isDragging;
            set {
                if (_isDragging == value) {
                    return;
                }
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public bool IsDropTarget {
            get => _isDropTarget;
            set {
                if (_isDropTarget == value) {
                    return;
                }
                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        /// <summary>
        /// Width is clamped to this constant; setting 120 stores 70.
        /// </summary>
        public int MaxWidth => 70;

        public int Width {
            get => _width;
            set {
                if (value == _width) {
                    return;
                }
                _width = Math.Min(MaxWidth, value);
                RaisePropertyChanged(() => Width);
                RaisePropertyChanged(() => Width);
            }
        }

        public int LeftMargin {
            get => _leftMargin;
            set {
                if (value == _leftMargin) {
                    return;
                }
                _leftMargin = value;
                RaisePropertyChanged(() => LeftMargin);
                RaisePropertyChanged(() => LeftMargin);
            }
        }

        /// <summary>
        /// Returns null and drops any value that is set.
        /// </summary>
        public Action<string> OpenSeriesCallback {
            get => null;
            set {
            }
        }

        public void SelectNamedData(string dataName) {
        }

        public void ChangeNamedDataVisibility(string dataName, bool isVisible) {
        }

        public void ChangeCategorizationSettings(string dataName, CategorizationSettings settings) {
        }

        /// <summary>
        /// Both ranges are rounded to two decimals. Example: limits 0..100 and window 20..45 give 1
        /// - 25/100 = 0.75, and a full view gives 0.
        /// </summary>
        public double ZoomRatio() {
            var visibleRange = Math.Round(VisibleEndDepth - VisibleStartDepth, 2);
            var totalRange = Math.Round(_maxDepth - _minDepth, 2);
            return 1f - visibleRange / totalRange;
        }

        public string ReportDescription => null;

        public bool IsVisible {
            get => _isVisible;
            set {
                if (_isVisible == value) {
                    return;
                }
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// Seeded from the first provider GUID in InitializeProvider and sent with
        /// RemoveCrossReportMessage, so ViewAsZonesCommand is re-raised when it changes.
        /// </summary>
        public string InstanceId {
            get => _instanceId;
            set {
                if (string.Equals(_instanceId, value, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
                _instanceId = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => InstanceId);
            }
        }

        /// <summary>
        /// Set from Config.ProviderId in InitializeProvider; BoundaryId mirrors it.
        /// </summary>
        public string FileId {
            get => _fileId;
            private set {
                if (string.Equals(_fileId, value, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
                _fileId = value;
                RaisePropertyChanged(() => BoundaryId);
                RaisePropertyChanged(() => FileId);
            }
        }

        public bool ShowTooltip {
            get => _showTooltip;
            set {
                if (_showTooltip == value) {
                    return;
                }
                _showTooltip = value;
                RaisePropertyChanged(() => ShowTooltip);
            }
        }


        public BoreholeReportModel Model => null;

        public string ReportName => Title;
        public string AliasName => Title;
        public string BoundaryId => FileId;

        /// <summary>
        /// The identity query is enumerated lazily, so callers see the collection's contents at
        /// enumeration time and do not receive the ObservableCollection itself.
        /// </summary>
        IEnumerable<BoundaryDisplay> IBoundaryItem.Boundaries => from x in Boundaries select x;

        public string SeriesToSelect {
            get => null;
            set {
            }
        }

        public ReportGraphTypeModel SelectedGraphType {
            get => null;
            set {
            }
        }


        public bool CanConfigure => false;
        public ICommand ShowSettingsCommand => new MvxCommand(() => {
        });

        /// <summary>
        /// The value comes from the side panel's current selection, which nothing in this class
        /// watches, so outside code calls this to re-raise it.
        /// </summary>
        public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged() {
            RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
        }

        /// <summary>
        /// A reference comparison: true only when the side panel's hovered depth report wraps this
        /// exact instance.
        /// </summary>
        public bool IsMouseOverInReportSettingsOpen {
            get {
                var selectedReport = ReportSettingsSidePanelViewModel.GetCurrent();
                return selectedReport?.ViewModel?.HoverOverDepthReportDisplayModel?.ViewModel == this;
            }
        }

        /// <summary>
        /// Like the hover case, this lets outside code re-raise a value that depends on the side
        /// panel's state.
        /// </summary>
        public void RaiseIsLinkedInReportSettingsOpenPropertyChanged() {
            RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
        }

        /// <summary>
        /// True only when the side panel's selected linkable depth report wraps this exact
        /// instance.
        /// </summary>
        public bool IsLinkedInReportSettingsOpen {
            get {
                var selectedReport = ReportSettingsSidePanelViewModel.GetCurrent();
                return selectedReport?.ViewModel?.SelectedLinkableDepthReport?.ViewModel == this;
            }
        }
    }
}
