/*
 * Drives a screen that compares reports side by side across several boreholes, using the store's
 * project and settings state. Update takes a fresh copy of that state on every change. The first
 * time it runs, it builds the side panel, the borehole and report selection view models and the
 * workspace selector, and wires their callbacks. Selecting a borehole or a report creates one
 * column per pair through the report factory, and AddItem files each column into a
 * BoreholeReportHolder for its borehole, keyed by the report's UniqueId. Columns call back through
 * the delegate methods (data loaded, depth, series and visibility changes). Those methods update
 * the per-key state in _seriesStateDictionary and _seriesRanges, apply it to every column sharing
 * the key, and dispatch store messages. Horizontal layout comes from UpdateMargins, and vertical
 * alignment is handed to the current depth alignment strategy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.DepthStrategy;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.Models;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    /// <summary>
    /// Acts as the delegate for every column it adds (AddItem sets item.Delegate) and for the
    /// navigation bar (Start sets its Delegate), so column events and close requests from both come
    /// back here.
    /// </summary>
    public class ProjectReportsViewModel : MvxComponent<AppState>, IBoreholeItemDelegate, INavigationBarDelegate
    {
        /// <summary>
        /// Set from the project name on every Update; the ordinal equality check keeps repeated
        /// states with the same name from raising PropertyChanged.
        /// </summary>
        public string Title
        {
            get { return _Title; }
            private set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                    return;
                _Title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Created once in the Update setup branch; it hosts the borehole selection and report
        /// selection panels, and later the legend.
        /// </summary>
        public ProjectReportsSidePanelViewModel SidePanel
        {
            get { return _SidePanel; }
            private set
            {
                if (Equals(_SidePanel, value))
                    return;
                _SidePanel = value;
                RaisePropertyChanged(() => SidePanel);
            }
        }

        public NavigationBarViewModel NavigationBarContainer
        {
            get { return _NavigationBarContainer; }
            private set
            {
                if (Equals(_NavigationBarContainer, value))
                    return;
                _NavigationBarContainer = value;
                RaisePropertyChanged(() => NavigationBarContainer);
            }
        }

        /// <summary>
        /// Stays null until the first SingleSeriesSelection report is loaded, when LoadReport
        /// creates it and adds it to the side panel; callers such as ReportUnselected therefore use
        /// a null-conditional call.
        /// </summary>
        public ProjectLegendViewModel LegendViewModel
        {
            get { return _LegendViewModel; }
            private set
            {
                if (Equals(_LegendViewModel, value))
                    return;
                _LegendViewModel = value;
                RaisePropertyChanged(() => LegendViewModel);
            }
        }

        /// <summary>
        /// Built and initialised with the project id during the one-time setup in Update; OnClose
        /// removes it as a child and sets it to null.
        /// </summary>
        public WorkspaceSelectorViewModel WorkspaceSelector
        {
            get { return _WorkspaceSelector; }
            private set
            {
                if (Equals(_WorkspaceSelector, value))
                    return;
                _WorkspaceSelector = value;
                RaisePropertyChanged(() => WorkspaceSelector);
            }
        }

        /// <summary>
        /// Holds one holder per borehole that has received a column; list position is insertion
        /// order, while the on-screen order comes from each holder's Order as used by
        /// UpdateMargins.
        /// </summary>
        public ObservableCollection<BoreholeReportHolder> Items { get; } =
            new ObservableCollection<BoreholeReportHolder>();

        /// <summary>
        /// Text of the hover-depth readout; it reads "N/A" until a depth is reported and again
        /// whenever SetCurrentDepth receives -1.
        /// </summary>
        private string _currentDepth = "N/A";
        /// <summary>
        /// Column width applied to every holder; holders created later copy the current value in
        /// AddItem.
        /// </summary>
        private int _reportWidth = 280;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IReportViewModelFactory _reportFactory;
        /// <summary>
        /// Taken from the borehole selection's chosen option during setup and replaced by
        /// DepthAlignmentChanged; it is null until Update has run its setup branch.
        /// </summary>
        private IDepthAlignmentStrategy _depthAlignmentStrategy;
        private string _Title;
        private ProjectReportsSidePanelViewModel _SidePanel;
        private NavigationBarViewModel _NavigationBarContainer;
        private ProjectLegendViewModel _LegendViewModel;
        private WorkspaceSelectorViewModel _WorkspaceSelector;
        /// <summary>
        /// Becomes true after the one-time setup in Update, so later state changes do not rebuild
        /// the side panel and selection view models.
        /// </summary>
        private bool _loading;
        private ProjectReportsSelectionViewModel _reportSelectionVM;
        private ProjectReportsBoreholeSelectionViewModel _boreholeSelectionVM;
        /// <summary>
        /// Copy of the project from the latest Update; the load methods read it instead of the
        /// store, so they work on the state as of the last update.
        /// </summary>
        private ProjectState _projectState;
        private SettingsState _settingsState;
        /// <summary>
        /// Makes a routing request to the mosaic view act only once. It is cleared in OnResume, and
        /// also in Update when the borehole is not yet in state, so a later update can try again.
        /// </summary>
        private bool _didRoute = false;
        //This makes sure we received the start state not a pop actions state
        private bool _validStartState = false;
        private string _currentBoreholeId;
        /// <summary>
        /// Series selection and visibility per report key (the selection's UniqueId), shared by
        /// that report's columns in every borehole. Entries are seeded from the workspace graph in
        /// LoadReport, or created empty by SeriesSelected, SeriesVisibilityChanged or
        /// UpdateAllXRange.
        /// </summary>
        private Dictionary<string, ReportSeriesState> _seriesStateDictionary = new Dictionary<string, ReportSeriesState>();
        /// <summary>
        /// SeriesVisibilityChanged moves a name from one set to the other, and SeriesSelected
        /// empties both sets when the selected series changes.
        /// </summary>
        public class ReportSeriesState
        {
            public string SelectedSeriesName { get; set; }
            public ReportGraphTypeModel SelectedGraphType { get; set; }
            public HashSet<string> VisibleSeries { get; set; } = new HashSet<string>();
            public HashSet<string> HiddenSeries { get; set; } = new HashSet<string>();
        }

        /// <summary>
        /// Records the x range for one series; SetByUser marks a range that came from a constrained
        /// range in report selection, and UpdateAllXRange then prefers it over the range passed in.
        /// </summary>
        public class SeriesRange
        {
            public bool SetByUser { get; set; }
            public ReportRange Range { get; set; }
        }

        /// <summary>
        /// Keyed by series name rather than report key, so two reports whose selected series share
        /// a name also share one range entry.
        /// </summary>
        private Dictionary<string, SeriesRange> _seriesRanges = new Dictionary<string, SeriesRange>();

        /// <summary>
        /// Only stores dependencies; the child view models are built on the first Update, and the
        /// navigation bar in Start.
        /// </summary>
        public ProjectReportsViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader,
            IReportViewModelFactory factory) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _reportFactory = factory;
        }

        /// <summary>
        /// Builds the columns of a file-based report for one borehole. It needs downloaded report
        /// status, a resolved interval, a numeric product id, a sensor and a product entry, and it
        /// returns silently when any of them is missing. For each downloaded report file that
        /// matches the sensor and borehole, it builds a retrieval request and a view model through
        /// the factory. When nothing matches, it adds an empty placeholder column instead.
        /// </summary>
        private void LoadReport(string boreholeId, ReportSelectionModel reportSelectionModel)
        {
            SettingsState settingsState = _settingsState;
            ProjectState projectState = _projectState;
            string projectId = projectState._id;
            if (projectState.ProjectReportStatus.Downloaded())
            {
                // An explicit interval selection wins; otherwise the last listed interval is used.
                // With Intervals ["1m", "5m"] and no selection, "5m" is used, and with an empty
                // list the interval is null and nothing loads.
                string interval = reportSelectionModel.SelectedIntervalName ?? reportSelectionModel.Intervals.LastOrDefault();
                string productId = reportSelectionModel.ProductId;
                if (!string.IsNullOrWhiteSpace(interval) && !string.IsNullOrWhiteSpace(productId))
                {
                    // Sensor is nullable and read through .Value below, so a selection without a
                    // sensor produces no column here.
                    if (reportSelectionModel.Sensor != null)
                    {
                        int fileTypeId = -1;
                        // The product id also serves as the file type id, which filters mineral
                        // legends and is passed as FileTypeId; a non-numeric id loads nothing.
                        if (!int.TryParse(productId, out fileTypeId)) return;

                        Sensor sensor = reportSelectionModel.Sensor.Value;
                        //This is the products we downloaded DTO
                        ProjectReportProducts products = projectState.ProjectReportStatus?.ProductDictionary?.ContainsKey(productId) ?? false
                            ? projectState.ProjectReportStatus.ProductDictionary[productId]
                            : null;

                        //empty list or null
                        IEnumerable<BoreholeReportInfo> reports = products?.Intervals?.ContainsKey(interval) ?? false
                            ? projectState.ProjectReportStatus.ProductDictionary[productId].Intervals[interval]
                            : null;


                        // Reads products.Name before the null check on reports below, so nothing
                        // is loaded when the product is absent from the dictionary.
                        if (products == null)
                            return;
                        // A product whose name contains "Geozone" (case-sensitive) is shown as a
                        // Class report whatever its own ReportType says.
                        ReportType reportType = products.Name.Contains("Geozone") ?
                            ReportType.Class : products.ReportType;
                        //We preferably use the system given name for files by default.
                        string name = reportSelectionModel.OriginalName;
                        //We need to separate the events for when we zoom in to get spectral data
                        MineralLegendHolder mineralLegendHolder = null;
                        // For single-series reports, one legend holder per OriginalName lives in
                        // LegendViewModel, so every borehole's column of that report shares
                        // colours. Other report types get a fresh holder on each call.
                        if (reportType == ReportType.SingleSeriesSelection)
                        {
                            if (LegendViewModel == null)
                            {

                                // The first such report adds the legend panel to the side panel;
                                // ReportUnselected later removes only the subject's legend, not
                                // the panel.
                                LegendViewModel =
                                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectLegendViewModel>(null, null), null) as ProjectLegendViewModel;
                                SidePanel.AddViewModel(LegendViewModel, "Report Legend");
                            }
                            mineralLegendHolder = LegendViewModel?.GetLegendForSubject(name);
                            if (mineralLegendHolder == null)
                            {
                                mineralLegendHolder = new MineralLegendHolder();
                                // The new legend is seeded with the project's mineral groups only
                                // when at least one group exists.
                                if (projectState.SpectralClassification.ProjectMineralGroups.Object?.Any() ?? false)
                                {
                                    mineralLegendHolder.ChangeDefinedLegends(projectState
                                        .SpectralClassification.ProjectMineralGroups.Object);
                                }
                                LegendViewModel.AddLegendForSubject(name, mineralLegendHolder);
                            }
                        }
                        else
                        {
                            mineralLegendHolder = new MineralLegendHolder();
                        }
                        // The legend setup above has already run, so a subject legend can exist
                        // even when the interval has no reports and no column is added.
                        if (reports is null)
                            return;
                        Dictionary<string, IBoreholeItem> items =
                            new Dictionary<string, IBoreholeItem>();
                        // An unknown or null borehole gets neither a column nor a placeholder.
                        if (!projectState.Boreholes.ContainsKey(boreholeId))
                            return;
                        BoreholeState borehole = projectState.Boreholes[boreholeId];
                        if (borehole == null)
                            return;
                        string boreholeName = borehole?.Name;
                        string legendStateKey = GetKey(reportSelectionModel);
                        // Workspace graph settings seed the series state only the first time a key
                        // is seen; after that the dictionary, which this view model updates
                        // itself, takes over. The graph type is not copied here.
                        if (!_seriesStateDictionary.ContainsKey(legendStateKey))
                        {
                            WorkspaceReport workspaceReport = projectState.SelectedWorkspace?.Graphs
                                ?.FirstOrDefault(x => x.UniqueId == reportSelectionModel.UniqueId);
                            if (workspaceReport != null)
                            {
                                var r = new ReportSeriesState
                                {
                                    SelectedSeriesName = workspaceReport.SelectedSeries,
                                };
                                foreach (string s in workspaceReport.VisibleSeries)
                                {
                                    r.VisibleSeries.Add(s);
                                }

                                foreach (string s in workspaceReport.HiddenSeries)
                                {
                                    r.HiddenSeries.Add(s);
                                }

                                _seriesStateDictionary[legendStateKey] =
                                    r;

                            }
                        }

                        // The stored series is used only as a fallback; InitialSeries on the
                        // selection model takes precedence when the options are built below.
                        string seriesToOpen = _seriesStateDictionary.ContainsKey(legendStateKey)
                            ? (_seriesStateDictionary[legendStateKey])?.SelectedSeriesName
                            : (string) null;
                        // The interval list covers all boreholes and sensors, so it is narrowed to
                        // the requested borehole and the selected sensor.
                        foreach (BoreholeReportInfo report in reports.Where(x =>
                            x.SensorId == sensor && x.BoreholeId == boreholeId))
                        {
                            // Matches the downloaded file against the borehole's report catalogue
                            // by file group and file id to learn the chip flag and export
                            // permission; with no match, IsChipReport and CanBeExported are both
                            // false.
                            BoreholeReportModel reportModel =
                                borehole?.Reports.Categories?.SelectMany(c => c.Reports).SelectMany(x => x.Intervals)
                                    .SelectMany(x => x.ReportFileGroups).FirstOrDefault(x =>
                                        x.FileGroupIdString == report.FileGroupId && x.File.FileId == report.FileId);
                            DefaultRetrievalRequest request = new DefaultRetrievalRequest()
                            {
                                FileKey = report,
                                IsChipReport = reportModel?.IsChipReport() == true,
                                IsZeroNull = products.IsZeroNull(),
                                ReportType = reportType,
                            };
                            //Gives you the legend for the specific minerals based on the report type and filetype.
                            IEnumerable<MineralLegendItem> mineralLegendItems =
                                borehole?.MineralLegends?.Where(x => x.SensorId == report.SensorId &&
                                                                     x.ReportFileTypeId == fileTypeId)
                                    .Select(x => x.MineralLegendItem);

                            //Handle setting defined colours.

                            mineralLegendHolder?.AddToDefinedLegends(mineralLegendItems ?? Enumerable.Empty<IMineralColour>());


                            // The column name joins the selection name and the interval, so a
                            // selection "Report A" at interval "2m" is titled "Report A [2m]".
                            IBoreholeItem viewModel = _reportFactory.GetViewModelForReport(
                                new ReportDisplayOptions()
                                {
                                    Key = report,
                                    Name = $"{reportSelectionModel.Name} [{interval}]",
                                    Type = reportType,
                                    SensorId = report.SensorId,
                                    FileTypeId = fileTypeId,
                                    CanBeExported = reportModel?.CanBeExported ?? false,
                                    LegendHolder = mineralLegendHolder,
                                    BoreholeId = report.BoreholeId,
                                    SelectedSeries = reportSelectionModel.InitialSeries ?? seriesToOpen,
                                    RetrievalRequest = request,
                                    SelectedGraphType = reportSelectionModel.SelectedGraphType,
                                });

                            // Only BaseReportViewModel columns get InitializationDone and the
                            // open-series callback. The callback asks report selection to add a
                            // report for the chosen series, using the settings copy taken when
                            // this load started.
                            if (viewModel is BaseReportViewModel baseReportViewModel)
                            {
                                baseReportViewModel.InitializationDone();
                                viewModel.OpenSeriesCallback = series => _reportSelectionVM.AddReportForSeries(reportSelectionModel, series, settingsState);
                            }

                            // Keyed by borehole name, so a second matching file for the same
                            // borehole replaces the first; ordering by that key below is
                            // therefore over at most one entry.
                            items[boreholeName] = viewModel;
                        }


                        // AddItem drops the column if the report is no longer among the visible
                        // reports.
                        foreach (KeyValuePair<string, IBoreholeItem> kvp in
                            items.OrderBy(x => x.Key))
                        {
                            AddItem(kvp.Value, boreholeName, reportSelectionModel);
                        }

                        // The placeholder keeps the borehole's slot visible; Class reports get the
                        // narrower width of 70 instead of 280.
                        if (items.Count < 1)
                        {
                            AddItem(
                                new EmptyReportViewModel
                                {
                                    Title = reportSelectionModel.Name,
                                    ProjectId = projectId,
                                    BoreholeId = boreholeId,
                                    MaxWidth = reportType == ReportType.Class ? 70 : 280
                                }, boreholeName, reportSelectionModel);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Runs on every new AppState. The order matters: refresh the copies, close if the project
        /// is gone, close if navigation has left project exploration after a valid start, run the
        /// one-time setup, and finally handle a routing request.
        /// </summary>
        protected override void Update(AppState state)
        {
            _settingsState = state.SettingsState;
            _projectState = state.GetProject(state.NavigationState.ProjectId);
            if (_projectState == null)
            {
                Close(this);
                return;
            }


            // Before any exploration state has been seen, a non-exploration state is ignored
            // instead of closing the view.
            if (state.NavigationState.CurrentlyEditing != NavigationState.EditingState.ProjectExploration)
            {
                if (_validStartState)
                {
                    Close(this);
                }

                return;
            }

            _validStartState = true;

            Title = _projectState.Name ?? "";
            _currentBoreholeId = state.NavigationState.BoreholeId;
            if (!_loading)
            {
                // The side panel is created first because both selection view models are added to
                // it, and their callbacks are assigned before they are added.
                SidePanel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectReportsSidePanelViewModel>(null, null), null) as ProjectReportsSidePanelViewModel;
                AddChild(SidePanel);
                _boreholeSelectionVM =
                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectReportsBoreholeSelectionViewModel>(null, null), null) as
                        ProjectReportsBoreholeSelectionViewModel;
                _boreholeSelectionVM.BoreholeSelected = BoreholeSelected;
                _boreholeSelectionVM.BoreholeUnselected = BoreholeUnselected;
                _boreholeSelectionVM.BoreholeOrderChanged = BoreholeOrderChanged;

                _depthAlignmentStrategy = _boreholeSelectionVM.SelectedDepthAlignmentOption.Strategy;

                // Switching alignment option replaces the strategy and resets every holder's zoom
                // under the new strategy.
                _boreholeSelectionVM.DepthAlignmentChanged = option =>
                {
                    _depthAlignmentStrategy = option.Strategy;
                    _depthAlignmentStrategy.Reset(Items);
                };

                SidePanel.AddViewModel(_boreholeSelectionVM, "Borehole Selection");
                _reportSelectionVM =
                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectReportsSelectionViewModel>(null, null), null) as
                        ProjectReportsSelectionViewModel;
                _reportSelectionVM.ReportSelected = ReportSelected;
                _reportSelectionVM.ReportUnselected = ReportUnselected;
                _reportSelectionVM.ReportOrderChanged = ReportOrderChanged;
                _reportSelectionVM.ReportRangeChanged = ReportRangeChanged;
                _reportSelectionVM.SelectedGraphTypeChanged = SelectedGraphTypeChangedHandler;
                SidePanel.AddViewModel(_reportSelectionVM, "Report Selection");
                WorkspaceSelector =
                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<WorkspaceSelectorViewModel>(null, null), null) as WorkspaceSelectorViewModel;
                WorkspaceSelector.Init(_projectState._id);
                AddChild(WorkspaceSelector);
                _loading = true;
            }
            //Handle the request to display the mosaic view from outside (routing)
            if (state.NavigationState.BoreholeId != null && !_didRoute)
            {
                _didRoute = true;
                ProjectState project = state.GetProject(state.NavigationState.ProjectId);
                if (project == null)
                {
                    Close(this);
                    return;
                }

                BoreholeState borehole = state.GetBorehole(state.NavigationState.BoreholeId);
                if (borehole == null)
                {
                    _didRoute = false;
                    return;
                }

                MosaicViewModel.BoxNavigation boxNavigation = new MosaicViewModel.BoxNavigation()
                {
                    ProjectName = project.Name,
                    BoreholeName = borehole.Name,
                    BoreholeId = borehole._id
                };
                ShowViewModel<MosaicViewModel>(boxNavigation);
            }
        }

        /// <summary>
        /// Applies a user-constrained x range to the currently selected series of a report. It does
        /// nothing without series state or a selected series. A non-null range (for example 0 to
        /// 50) sets SetByUser and dispatches a limit message with those bounds; a cleared range
        /// sets SetByUser to false and dispatches a reset message. UpdateAllXRange then pushes the
        /// result to the columns.
        /// </summary>
        private void ReportRangeChanged(ReportSelectionModel report)
        {
            string key = GetKey(report);
            if (!_seriesStateDictionary.ContainsKey(key))
            {
                return;
            }
            string seriesToUpdate = _seriesStateDictionary[key]?.SelectedSeriesName;
            if (seriesToUpdate == null) return;

            SeriesRange range = null;
            // An existing entry for the series is changed in place, so later UpdateAllXRange calls
            // see the new SetByUser value.
            if (_seriesRanges.ContainsKey(seriesToUpdate))
            {
                range = _seriesRanges[seriesToUpdate];
            }
            else
            {
                range = new SeriesRange();
            }

            range.SetByUser = report.ConstrainedRange != null;
            range.Range = report.ConstrainedRange;

            // The setting scope is resolved with no explicit save scope and is sent only with the
            // limit message.
            WorkspaceSeriesScopeIdentifier scope =
                report.WorkspaceSeries.GetSettingScope(default(WorkspaceSaveScope?));
            if (range.Range != null)
            {
                LimitSeriesRangeForReportMessage message = new LimitSeriesRangeForReportMessage(key,
                    seriesToUpdate,
                    new IXTADOR.Shared.Services.Workspace.DataTransferObjects.SeriesRange()
                    {
                        From = report.ConstrainedRange.From,
                        To = report.ConstrainedRange.To,
                        IsExcluded = report.ConstrainedRange.IsExcluded
                    }, scope
                );
                Dispatch(message);
            }
            else
            {
                ResetSeriesRangeForReportMessage message =
                    new ResetSeriesRangeForReportMessage(key, seriesToUpdate);
                Dispatch(message);
            }


            UpdateAllXRange(key, report.ConstrainedRange);
        }

        /// <summary>
        /// The graph type change is dispatched only when the key already has series state and a
        /// type is selected, but it is applied to every column of the key in every borehole, even
        /// when the type is null.
        /// </summary>
        private void SelectedGraphTypeChangedHandler(ReportSelectionModel report)
        {

            string key = GetKey(report);
            if (_seriesStateDictionary.TryGetValue(key, out _))
            {
                var selectedGraphType = report.SelectedGraphType;
                if (selectedGraphType != null)
                {
                    var action = new ChangeGraphTypeForReportMessage(key, selectedGraphType.Type);
                    Dispatch(action);
                }
            }

            var itemsForKey = Items.Select(x => x.GetItemByKey(key)).Where(x => x != null);
            foreach (var item in itemsForKey)
            {
                var reportBase = (item as BaseReportViewModel);
                if (reportBase != null)
                {
                    reportBase.SelectedGraphType = report.SelectedGraphType;
                }
            }

        }

        /// <summary>
        /// Each holder re-sorts its columns from the visible reports' Order values, and then the
        /// horizontal offsets are recomputed.
        /// </summary>
        private void ReportOrderChanged()
        {
            foreach (BoreholeReportHolder boreholeHolder in Items)
            {
                boreholeHolder.UpdateReportOrder(
                    _reportSelectionVM.VisibleReports.Select(x => new Tuple<string, int>(GetKey(x), x.Order)));
            }

            UpdateMargins();
        }

        /// <summary>
        /// Holders whose borehole is no longer in VisibleBoreholes keep their previous Order. Datum
        /// zones are rebuilt because they come from whichever holder is now first.
        /// </summary>
        private void BoreholeOrderChanged()
        {
            foreach (BoreholeReportHolder boreholeItem in Items)
            {
                boreholeItem.Order = _boreholeSelectionVM.VisibleBoreholes
                    .FirstOrDefault(x => x.BoreholeId == boreholeItem.BoreholeId)?.Order ?? boreholeItem.Order;
            }

            SetSelectableDatumZones();


            UpdateMargins();
        }

        /// <summary>
        /// Rebuilds the datum zone list from the first holder by Order, sorted by start depth,
        /// numbering repeated titles. Zones A at 0, B at 10 and A at 20 become A #1, B #1 and A #2.
        /// The previous selection is then matched by title and number, then by title alone, and is
        /// otherwise set to null.
        /// </summary>
        private void SetSelectableDatumZones()
        {
            _boreholeSelectionVM.AvailableDatumZones.Clear();

            BoreholeReportHolder borehole =
                Items.OrderBy(x => x.Order).FirstOrDefault(); //For now, we use zones based on the first borehole.
            if (borehole == null)
                return;


            foreach (CrossReportDisplayItem zone in borehole.ZoneReportViewModel.Zones.OrderBy(x => x.From))
            {
                DatumZone datumZone = new DatumZone()
                {
                    Title = zone.Title,
                    Number = _boreholeSelectionVM.AvailableDatumZones.Count(x => x.Title == zone.Title) + 1
                };

                _boreholeSelectionVM.AvailableDatumZones.Add(datumZone);
            }

            // HasBackgroundZones is false when the first borehole's zone report has no zones.
            _boreholeSelectionVM.HasBackgroundZones = _boreholeSelectionVM.AvailableDatumZones.Any();

            if (_boreholeSelectionVM.SelectedDatumZone != null)
            {
                DatumZone item = _boreholeSelectionVM.AvailableDatumZones.FirstOrDefault(x =>
                    x.Title == _boreholeSelectionVM.SelectedDatumZone.Title &&
                    x.Number == _boreholeSelectionVM.SelectedDatumZone.Number);
                if (item is null)
                {
                    item = _boreholeSelectionVM.AvailableDatumZones.FirstOrDefault(x =>
                        x.Title == _boreholeSelectionVM.SelectedDatumZone.Title);
                }

                _boreholeSelectionVM.SelectedDatumZone = item;
            }
        }

        /// <summary>
        /// Loads every visible report for the newly selected borehole in report order. A ProductId
        /// marks a file-based report, then imported reports, and everything else is treated as
        /// boundary data, the same choice ReportSelected makes.
        /// </summary>
        private void BoreholeSelected(BoreholeSelectionModel selectedBorehole)
        {
            if (_reportSelectionVM?.VisibleReports is null)
                return;

            foreach (var report in _reportSelectionVM.VisibleReports.OrderBy(x => x.Order))
            {
                if (report.ProductId != null) LoadReport(selectedBorehole.BoreholeId, report);
                else if (report.IsImportedReport) LoadImportedReport(selectedBorehole.BoreholeId, report);
                else LoadBoundaryDataReport(selectedBorehole.BoreholeId, report);
            }
        }

        /// <summary>
        /// Removes the borehole's holder, recomputes the shared x range of each visible report over
        /// the remaining columns, refreshes holder orders, then re-lays out and realigns.
        /// </summary>
        private void BoreholeUnselected(BoreholeSelectionModel unselectedBorehole)
        {
            BoreholeReportHolder reportHolder =
                Items.FirstOrDefault(x => x.BoreholeId == unselectedBorehole.BoreholeId);
            if (reportHolder == null)
                return;
            Items.Remove(reportHolder);
            RemoveChild(reportHolder);

            foreach (var r in _reportSelectionVM.VisibleReports)
            {
                string key = GetKey(r);
                if (key == null) continue;
                UpdateAllXRange(key);
            }

            foreach (BoreholeReportHolder itemHolder in Items)
            {
                itemHolder.Order = _boreholeSelectionVM.VisibleBoreholes
                    .FirstOrDefault(x => x.BoreholeId == itemHolder.BoreholeId)?.Order ?? itemHolder.Order;
            }

            UpdateMargins();
            _depthAlignmentStrategy.AlignBoreholes(Items);
            NotifyOfAvailableActionChanges();

        }

        /// <summary>
        /// Loads the new report for every visible borehole; before setup has created the borehole
        /// selection, the call does nothing.
        /// </summary>
        private void ReportSelected(ReportSelectionModel selectedReport)
        {
            if (_boreholeSelectionVM?.VisibleBoreholes is null)
                return;
            //ProductId coming from report files (Spoon view)
            if (selectedReport.ProductId != null) //Report is file based such as spectral reports
            {
                foreach (string boreholeId in _boreholeSelectionVM.VisibleBoreholes.Select(x => x.BoreholeId))
                {
                    LoadReport(boreholeId, selectedReport);
                }
            }
            else if (selectedReport.IsImportedReport)
            {
                foreach (string boreholeId in _boreholeSelectionVM.VisibleBoreholes.Select(x => x.BoreholeId))
                {
                    LoadImportedReport(boreholeId, selectedReport);
                }
            }
            else
            {
                foreach (string boreholeId in _boreholeSelectionVM.VisibleBoreholes.Select(x => x.BoreholeId))
                {
                    LoadBoundaryDataReport(boreholeId, selectedReport);
                }

            }
        }

        /// <summary>
        /// Removes the report's subject legend by OriginalName and its column from every holder,
        /// then reorders the remaining columns and re-lays out.
        /// </summary>
        private void ReportUnselected(ReportSelectionModel unselectedReport)
        {
            string name = unselectedReport.OriginalName;

            LegendViewModel?.RemoveLegendForSubject(name);

            foreach (BoreholeReportHolder boreholeHolder in Items)
            {
                string key = GetKey(unselectedReport);
                boreholeHolder.RemoveItem(key);
                boreholeHolder.UpdateReportOrder(
                    _reportSelectionVM.VisibleReports.Select(x => new Tuple<string, int>(GetKey(x), x.Order)));

            }

            UpdateMargins();

            _depthAlignmentStrategy.AlignBoreholes(Items);
            NotifyOfAvailableActionChanges();

        }

        /// <summary>
        /// Looks for a boundary config in the selected workspace whose ProviderId equals the
        /// selection's UniqueId. Failing that, it builds a config from a published annotation group
        /// with that id, marked with version "published". If neither exists, nothing is added, and
        /// any exception, such as an unknown borehole id in the indexer, is swallowed.
        /// </summary>
        private void LoadBoundaryDataReport(string boreholeId, ReportSelectionModel report)
        {
            try
            {
                string boreholeName = _projectState.Boreholes[boreholeId]?.Name;

                //find in project config
                BoundaryViewConfig foundConfig = _projectState.SelectedWorkspace?.BoundaryDataReports
                    ?.FirstOrDefault(x => x.ProviderId == report.UniqueId);
                if (foundConfig != null)
                {
                    var boundaryDataReportViewModel =
                        _reportFactory.BoundaryDataReportViewModel(foundConfig, boreholeId);
                    AddItem(boundaryDataReportViewModel, boreholeName, report);
                }
                else
                {
                    //find in published annotations
                    if (Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectState._id))
                    {
                        AnnotationGroupDefinition foundGroupDefinition = Store.State.AnnotationState
                            .ProjectAnnotationStates[_projectState._id].AnnotationGroupDefinitions
                            .FirstOrDefault(x => x._id == report.UniqueId);
                        if (foundGroupDefinition != null)
                        {
                            BoundaryViewConfig publishedConfig = new BoundaryViewConfig()
                            {
                                ProviderId = foundGroupDefinition._id,
                                ProviderType = BoundaryDataProviders.AnnotationZones,
                                Title = foundGroupDefinition.Name,
                                ProviderProps = new Dictionary<string, object> {{"version", "published"}}
                            };

                            var boundaryDataReportViewModel =
                                _reportFactory.BoundaryDataReportViewModel(publishedConfig, boreholeId);

                            AddItem(boundaryDataReportViewModel, boreholeName, report);
                        }
                    }
                }

            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Finds the imported report whose Name equals the selection's UniqueId and adds its view
        /// model, or adds a placeholder sized from the selection's own ReportType.
        /// </summary>
        private void LoadImportedReport(string boreholeId, ReportSelectionModel reportSelectionModel)
        {
            //Get the ImportedReport from the projectstate.
            var borehole = _projectState.Boreholes[boreholeId];
            string boreholeName = borehole?.Name;
            var importedReport = borehole?.Reports?.ImportedReports?.FirstOrDefault(x => x.Name == reportSelectionModel.UniqueId);
            if (importedReport != null) //if we have one get the viewmodel
            {
                IBoreholeItem viewModel =
                    _reportFactory.GetViewModelForReport(null, importedReport, null, null);

                // The flag is set on the factory's result before AddItem files it under the
                // borehole.
                viewModel.IsImportedReport = true;
                AddItem(viewModel, boreholeName, reportSelectionModel);
            }
            else
            {
                AddItem(
                    new EmptyReportViewModel
                    {
                        Title = reportSelectionModel.Name,
                        ProjectId = _projectState._id,
                        BoreholeId = boreholeId,
                        MaxWidth = reportSelectionModel.ReportType == ReportType.Class ? 70 : 280
                    }, boreholeName, reportSelectionModel);
            }

            //check Store for report (which is all borehole reports in a reducer type) if not there, we would pass empty report.
            //This is also so we don't crash the app
        }

        /// <summary>
        /// The navigation bar is created here rather than in Update, and its Delegate is set so the
        /// WillClose calls arrive at this view model.
        /// </summary>
        public override void Start()
        {
            base.Start();
            NavigationBarContainer =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest<NavigationBarViewModel>(null, null), null) as NavigationBarViewModel;
            if (NavigationBarContainer != null)
            {
                NavigationBarContainer.Delegate = this;
                AddChild(NavigationBarContainer);
            }
        }

        /// <summary>
        /// Clearing _didRoute lets a routing request present in the next state open the mosaic view
        /// again after returning; columns are then re-sorted to the current report order.
        /// </summary>
        public override void OnResume()
        {
            _didRoute = false;
            base.OnResume();
            foreach (BoreholeReportHolder item in Items)
            {
                item.UpdateReportOrder(
                    _reportSelectionVM.VisibleReports.Select(x => new Tuple<string, int>(GetKey(x), x.Order)));
            }
        }

        /// <summary>
        /// Tells the store that the user left exploration of this project, but only once Update has
        /// resolved a project.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (_projectState != null)
            {
                Dispatch(new NavigateAwayFromProjectExplorationMessage(_projectState._id));
            }
        }

        /// <summary>
        /// The close message is dispatched first; the navigation bar's delegate is detached before
        /// it is removed, so it can no longer call back into this view model.
        /// </summary>
        public override void OnClose()
        {
            if (_projectState != null)
            {
                Dispatch(new CloseProjectExplorationMessage(_projectState._id));
            }

            if (NavigationBarContainer != null)
            {
                NavigationBarContainer.Delegate = null;
                RemoveChild(NavigationBarContainer);
                NavigationBarContainer = null;
            }

            if (WorkspaceSelector != null)
            {
                RemoveChild(WorkspaceSelector);
                WorkspaceSelector = null;
            }
            base.OnClose();
        }

        /// <summary>
        /// Passed to each new holder as its callback; it dispatches selection of that borehole in
        /// the project.
        /// </summary>
        private void ViewBorehole(string projectId, string boreholeId)
        {
            Dispatch(new SelectBoreholeMessage(projectId, boreholeId));
        }

        /// <summary>
        /// Every column-adding path ends here. The item is skipped if it is null or its report is
        /// no longer visible. Its InstanceId becomes the report key, which is how later delegate
        /// calls find the shared series state. The first column for a borehole creates that
        /// borehole's holder.
        /// </summary>
        public void AddItem(IBoreholeItem item, string boreholeName, ReportSelectionModel selectionModel)
        {
            if (item == null)
                return;
            //Here we add to our borehole container, get the Key as InstanceId
            if (!_reportSelectionVM.VisibleReports.Contains(selectionModel))
                return;
            string key = GetKey(selectionModel);
            item.InstanceId = key;
            item.Order = selectionModel.Order;
            item.Delegate = this;
            var holder = Items.FirstOrDefault(x => x.BoreholeId == item.BoreholeId);
            if (holder == null)
            {
                holder = new BoreholeReportHolder(ViewBorehole, item.ProjectId, item.BoreholeId, boreholeName);
                var zoneReport =
                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<CrossReportViewModel>(new MvxBundle(new Dictionary<string, string>()), null), null) as
                        CrossReportViewModel;

                // The holder takes only a zone report of its own borehole.
                zoneReport.BoreholeId = item.BoreholeId;
                holder.ZoneReportViewModel = zoneReport;
                // When the zone report data arrives, datum zones, offsets and alignment are
                // recomputed, since zones from the first borehole drive the datum list.
                holder.ZoneReportViewModel.DataLoaded = () =>
                {
                    SetSelectableDatumZones();
                    UpdateMargins();
                    _depthAlignmentStrategy.AlignBoreholes(Items);
                };

                // A new holder goes after the existing ones, so the third borehole added gets
                // Order 3 until BoreholeOrderChanged assigns the selection's order.
                holder.Order = Items.Count + 1;
                holder.ReportWidth = ReportWidth;
                Items.Add(holder);
                AddChild(holder);
            }

            holder.AddItem(item, key);
            holder.UpdateReportOrder(
                _reportSelectionVM.VisibleReports.Select(x => new Tuple<string, int>(GetKey(x), x.Order)));
            UpdateMargins();
        }

        public string CurrentDepth => _currentDepth;

        /// <summary>
        /// -1 means no depth and shows "N/A"; other values use at most two decimals in the current
        /// culture, so 12.345 shows as "12.35" and 12.0 as "12".
        /// </summary>
        private void SetCurrentDepth(double depth)
        {
            _currentDepth = depth != -1 ? depth.ToString("0.##") : "N/A";

            RaisePropertyChanged(() => CurrentDepth);
        }

        /// <summary>
        /// Mirrors IsZoomed; NotifyOfAvailableActionChanges raises both together.
        /// </summary>
        public bool HasDepthActions => IsZoomed;

        public bool HasItems => Items.Any();

        public bool IsZoomed => Items.Any(x => x.IsZoomed);

        /// <summary>
        /// Each read returns a new command that resets zoom through the current alignment strategy.
        /// </summary>
        public ICommand ZoomToFullExtentCommand => new MvxCommand(() => ResetZoom());

        public int ReportWidth
        {
            get => _reportWidth;
            // Every holder receives the new width, and offsets are recomputed because they are
            // built from the holders' total widths.
            set
            {
                if (_reportWidth == value)
                    return;
                _reportWidth = value;
                RaisePropertyChanged(() => ReportWidth);
                foreach (BoreholeReportHolder holder in Items)
                {
                    holder.ReportWidth = _reportWidth;
                }

                UpdateMargins();
            }
        }

        /// <summary>
        /// Places holders left to right by Order, each starting where the previous one ends. Widths
        /// 300, 580 and 300 at orders 1, 2 and 3 give offsets 0, 300 and 880.
        /// </summary>
        private void UpdateMargins()
        {
            int nextMargin = 0;
            foreach (BoreholeReportHolder item in Items.OrderBy(x => x.Order))
            {
                item.LeftMargin = nextMargin;
                nextMargin += item.TotalWidth;
            }
        }

        public void ResetZoom()
        {
            _depthAlignmentStrategy.Reset(Items);
            NotifyOfAvailableActionChanges();
        }

        /// <summary>
        /// Called by a column once its data is loaded. It reapplies stored visibility to that
        /// column, re-lays out and realigns, recomputes the shared x range for the column's key,
        /// and re-sorts columns in every holder.
        /// </summary>
        public void DataLoaded(IBoreholeItem boreholeItem)
        {
            SetSeriesVisibility(boreholeItem);
            UpdateMargins();
            _depthAlignmentStrategy.AlignBoreholes(Items);
            NotifyOfAvailableActionChanges();
            UpdateAllXRange(GetKey(boreholeItem));
            foreach (BoreholeReportHolder boreholeHolder in Items)
            {

                boreholeHolder.UpdateReportOrder(_reportSelectionVM.VisibleReports.Select(x =>
                    new Tuple<string, int>(GetKey(x), x.Order)));
            }
        }

        /// <summary>
        /// AddItem sets each column's InstanceId to its selection's UniqueId, so this overload and
        /// the next give the same key for a column and its report.
        /// </summary>
        private static string GetKey(IBoreholeItem boreholeItem)
        {
            return boreholeItem.InstanceId;
        }

        private static string GetKey(ReportSelectionModel selectionModel)
        {
            return selectionModel.UniqueId;
        }

        /// <summary>
        /// Joins the x ranges of all columns sharing a key, preferring each column's original range
        /// over its current minimum and maximum. Ranges 0 to 40 and 10 to 60 give 0 to 60. The
        /// result becomes the selection's TotalRange and each column's project range. If any column
        /// for the key is not a SpectralReportViewModel, the method returns without applying
        /// anything.
        /// </summary>
        private void UpdateAllXRange(string key, ReportRange constrainedRange = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            double from = double.MaxValue;
            double to = double.MinValue;
            List<SpectralReportViewModel> reports = new List<SpectralReportViewModel>();

            foreach (IBoreholeItem boreholeItem in Items.Select(x => x.GetItemByKey(key)).Where(x => x != null))
            {
                SpectralReportViewModel spectralReportViewModel = boreholeItem as SpectralReportViewModel;
                if (spectralReportViewModel == null)
                {
                    return;
                }
                //Here we get the last known boreholeItem set, always assume pristine data
                IXTADOR.Shared.Services.Workspace.DataTransferObjects.SeriesRange originalRange = spectralReportViewModel.GetOriginalXRange();
                if (originalRange == null)
                {
                    from = Math.Min(from, spectralReportViewModel.MinXValue);
                    to = Math.Max(to, spectralReportViewModel.MaxXValue);
                }
                else
                {
                    from = Math.Min(from, originalRange.From);
                    to = Math.Max(to, originalRange.To);
                }

                reports.Add(spectralReportViewModel);
            }

            // With no columns for the key, the range stays at double.MaxValue to double.MinValue
            // and is still stored as TotalRange.
            ReportRange projectRange = new ReportRange()
            {
                From = from,
                To = to
            };
            var currentReport =
                _reportSelectionVM.VisibleReports.FirstOrDefault(x => GetKey(x) == key);
            if (currentReport != null)
            {
                currentReport.TotalRange = projectRange;
            }

            if (!_seriesStateDictionary.ContainsKey(key))
            {
                _seriesStateDictionary[key] = new ReportSeriesState();
            }
            ReportSeriesState seriesState = _seriesStateDictionary[key];

            // A user-set range for the selected series overrides the argument. A series seen for
            // the first time records the project range with SetByUser false, while an existing
            // entry that was not set by the user stays unchanged.
            if (seriesState.SelectedSeriesName != null)
            {
                if (_seriesRanges.ContainsKey(seriesState.SelectedSeriesName))
                {
                    var range = _seriesRanges[seriesState.SelectedSeriesName];
                    if (range.SetByUser)
                    {
                        constrainedRange = range.Range;
                    }
                }
                else
                {
                    _seriesRanges[seriesState.SelectedSeriesName] = new SeriesRange()
                    {
                        Range = projectRange
                    };
                }
            }


            // Every collected column gets the resolved constrained range, which may be null,
            // together with the union range.
            foreach (SpectralReportViewModel spectralReport in reports)
            {
                spectralReport.SetGlobalXRange(constrainedRange);
                spectralReport.SetProjectXRange(projectRange);


            }
        }

        /// <summary>
        /// The column's new window becomes its borehole's window, and the alignment strategy
        /// carries it to the other boreholes.
        /// </summary>
        public void UserChangedVisibleDepth(IBoreholeItem boreholeItem)
        {
            var changed = Items.FirstOrDefault(x => x.BoreholeId == boreholeItem.BoreholeId);
            if (changed == null)
            {
                return;
            }

            // The holder takes the column's new window; the strategy then decides how the other
            // holders follow.
            changed.ChangeVisibleDepth(boreholeItem.VisibleStartDepth, boreholeItem.VisibleEndDepth);
            _depthAlignmentStrategy.CascadeDepthChanges(changed, Items);
            NotifyOfAvailableActionChanges();
        }

        public void DepthSelected(IBoreholeItem item, double selectedDepth)
        {
        }

        /// <summary>
        /// The strategy moves the hover position across boreholes, while the readout shows the raw
        /// depth from the hovered column.
        /// </summary>
        public void HoverDepthChanged(IBoreholeItem item, double hoverDepth)
        {
            _depthAlignmentStrategy.SetHoverDepth(item.BoreholeId, hoverDepth, Items);
            SetCurrentDepth(hoverDepth);
        }

        /// <summary>
        /// Raised after any change that can alter zoom or whether items exist, so bound actions
        /// refresh their enabled state.
        /// </summary>
        private void NotifyOfAvailableActionChanges()
        {
            RaisePropertyChanged(() => HasItems);
            RaisePropertyChanged(() => HasDepthActions);
            RaisePropertyChanged(() => IsZoomed);
        }

        /// <summary>
        /// Selecting the already selected series does nothing. A new series empties both visibility
        /// sets, since they referred to the previous series' data, switches every column of the
        /// key, and recomputes the x range. This method dispatches no store message.
        /// </summary>
        public void SeriesSelected(IBoreholeItem source, string seriesName)
        {
            string key = GetKey(source);
            if (!_seriesStateDictionary.ContainsKey(key))
            {
                _seriesStateDictionary[key] = new ReportSeriesState();
            }

            ReportSeriesState state = _seriesStateDictionary[key];
            if (seriesName == state.SelectedSeriesName)
            {
                return;
            }

            state.SelectedSeriesName = seriesName;
            state.VisibleSeries.Clear();
            state.HiddenSeries.Clear();

            var itemsForKey = Items.Select(x => x.GetItemByKey(key)).Where(x => x != null);
            foreach (IBoreholeItem item in itemsForKey)
            {
                item.SelectNamedData(seriesName);
            }

            UpdateAllXRange(key);

        }

        /// <summary>
        /// A blank key is ignored. Otherwise the name moves into the visible or hidden set, the
        /// change is applied to every column of the key (the source column included), and it is
        /// dispatched to the store.
        /// </summary>
        public void SeriesVisibilityChanged(IBoreholeItem source, string name, bool isVisible)
        {
            string key = GetKey(source);

            if (string.IsNullOrWhiteSpace(key)) return;


            if (!_seriesStateDictionary.ContainsKey(key))
            {
                _seriesStateDictionary[key] = new ReportSeriesState();
            }

            ReportSeriesState seriesState = _seriesStateDictionary[key];

            if (isVisible)
            {
                if (!seriesState.VisibleSeries.Contains(name))
                {
                    seriesState.VisibleSeries.Add(name);
                }

                if (seriesState.HiddenSeries.Contains(name))
                {
                    seriesState.HiddenSeries.Remove(name);
                }
            }
            else if (!isVisible)
            {
                if (seriesState.VisibleSeries.Contains(name))
                {
                    seriesState.VisibleSeries.Remove(name);
                }

                if (!seriesState.HiddenSeries.Contains(name))
                {
                    seriesState.HiddenSeries.Add(name);
                }
            }

            var itemsForKey = Items.Select(x => x.GetItemByKey(key)).Where(x => x != null);
            foreach (IBoreholeItem item in itemsForKey)
            {
                item.ChangeNamedDataVisibility(name, isVisible);
            }

            ChangeSeriesVisibilityForReportMessage message =
                new ChangeSeriesVisibilityForReportMessage(key, name, isVisible);
            Dispatch(message);
        }

        /// <summary>
        /// Replays stored visibility onto one newly loaded column. Visible names are applied first
        /// and hidden ones second, so a name found in both sets, which can happen when seeded from
        /// the workspace, ends up hidden.
        /// </summary>
        private void SetSeriesVisibility(IBoreholeItem boreholeItem)
        {
            string key = GetKey(boreholeItem);
            if (key == null)
            {
                return;
            }

            if (!_seriesStateDictionary.ContainsKey(key))
            {
                return;
            }

            ReportSeriesState state = _seriesStateDictionary[key];
            foreach (string seriesVisibleSeries in state.VisibleSeries)
            {
                boreholeItem.ChangeNamedDataVisibility(seriesVisibleSeries, true);
            }

            foreach (string seriesHiddenSeries in state.HiddenSeries)
            {
                boreholeItem.ChangeNamedDataVisibility(seriesHiddenSeries, false);
            }
        }

        /// <summary>
        /// The accept callback runs before this view model closes; WillCloseBorehole and
        /// WillCloseBox below do the same.
        /// </summary>
        public void WillCloseProject(Action willCloseAccepted)
        {
            willCloseAccepted();
            Close(this);
        }

        public void WillCloseBorehole(Action willCloseAccepted)
        {
            willCloseAccepted();
            Close(this);
        }

        public void WillCloseBox(Action willCloseAccepted)
        {
            willCloseAccepted();
            Close(this);
        }

        /// <summary>
        /// Columns enter only through AddItem on the calling thread; both background-thread entry
        /// points throw NotSupportedException.
        /// </summary>
        public void AddItemFromBackgroundThread(IBoreholeItem item)
        {
            throw new NotSupportedException();
        }

        public void RemoveItemFromBackgroundThread(IBoreholeItem item)
        {
            throw new NotSupportedException();
        }
    }
}
