/*
 * Holds one depth report shown in a borehole view, along with its zoom window, its link to another
 * report and its display settings. A report from the server is loaded in two steps: the first
 * Update dispatches a download job through the store, and later Updates read the download status
 * and fetch the report once the file is ready. An imported report is parsed from text passed to
 * InitWithData or read from its path. Setting DepthReport builds the DisplayModel, picks a graph
 * type and, on the first report, runs InitializationDone. UpdateDepths then derives the depth
 * limits and the visible window. Most settings write into DepthReport and dispatch a store message
 * keyed by InstanceId, so the workspace follows the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Abstract base for report view models. Subclasses supply the series selection, graph types, X
    /// and series ranges, and the hooks HandleOverrideLegendChanged, DepthReportChanged and
    /// UpdateSeriesDefaultVisibility. This class owns loading, depth and zoom state, links to other
    /// reports, legend visibility, export and the per-report chart settings. Much of the class
    /// reads DepthReport, which stays null until the first load completes.
    /// </summary>
    public abstract class BaseReportViewModel
        : MvxComponent<AppState>,
            IGraphItem,
            IBoreholeItem,
            IBoreholeDepthItem,
            IBoreholeItemStartup,
            IImportedReport
    {
        public bool ShowLinkableDepthReports { get; } = true;
        /// <summary>
        /// Axis labels keep at most two decimals, so 3.14159 prints "3.14" and 2.0 prints "2",
        /// using the current culture's decimal separator.
        /// </summary>
        public Func<double, string> XFormatter { get; set; } = (val => val.ToString("0.##"));
        public Func<double, string> YFormatter { get; set; } = (val => val.ToString("0.##"));
        /// <summary>
        /// Returns an empty label for every value, for axes whose tick labels are hidden.
        /// </summary>
        public Func<double, string> EmptyFormatter { get; } = (val => "");

        /// <summary>
        /// Set at the end of the first Dispose(bool) call so the body never runs twice.
        /// </summary>
        bool _disposed;

        readonly IDepthReportRetriever _reportRetriever;
        readonly ICsvReportRetriever _csvReportRetriever;
        readonly IReportExporter _reportExporter;
        readonly IMvxFileStore _fileStore;
        readonly IStore<AppState> _store;
        readonly IMvxViewModelLoader _viewModelLoader;
        readonly IMineralColorResolverFactory _mineralColorResolverFactory;

        /// <summary>
        /// The report whose data is drawn alongside this one. Dispose also unlinks it.
        /// </summary>
        DepthReportDisplayModel _selectedLinkableDepthReport;
        public DepthReportDisplayModel SelectedLinkableDepthReport
        {
            get => _selectedLinkableDepthReport;
            // A null value is ignored, so this setter can switch the link to another report but
            // cannot clear it. Assigning the instance already held does nothing either.
            set
            {
                if (value == null)
                {
                    return;
                }

                if (ReferenceEquals(_selectedLinkableDepthReport, value))
                {
                    return;
                }

                // The previous entry is kept so it can be unlinked and told to re-evaluate its
                // side-panel state after the swap.
                var old = _selectedLinkableDepthReport;

                _selectedLinkableDepthReport = value;

                if (DisplayModel != null)
                {
                    // The display model's LinkedReportType follows the new entry's ReportType; the
                    // null fallback never triggers here because null values returned earlier.
                    DisplayModel.LinkedReportType = value?.ReportType ?? default;
                }

                // Unlinking comes before linking. The old report stops raising redraws on this one
                // and drops this from its LinkedReferences, then the new report is subscribed and
                // gets this added.
                UnlinkSelectedLinkableDepthReport(old);
                LinkSelectedLinkableDepthReport(_selectedLinkableDepthReport);

                // Before InitializationDone has run, or after Dispose, the link is applied only
                // locally and no message reaches the store.
                if (IsInitialized)
                {
                    Dispatch(
                        new ChangeLinkedDepthReportForReportMessage(
                            InstanceId,
                            DepthReport,
                            _selectedLinkableDepthReport.ViewModel?.InstanceId,
                            _selectedLinkableDepthReport.ViewModel?.Title
                        )
                    );
                }

                // Each linkable entry re-reads its linked state and every graph setting is
                // re-raised. Both the new and the old view model then re-evaluate
                // IsLinkedInReportSettingsOpen.
                NotifyLinkableDepthReports();
                RefreshGraphDisplay();
                _selectedLinkableDepthReport.ViewModel?.RaiseIsLinkedInReportSettingsOpenPropertyChanged();
                old?.ViewModel?.RaiseIsLinkedInReportSettingsOpenPropertyChanged();
            }
        }

        /// <summary>
        /// Candidate reports for SelectedLinkableDepthReport. It is filled outside this class; this
        /// class only notifies the entries when hover or link state changes.
        /// </summary>
        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports { get; } =
            new ObservableCollection<DepthReportDisplayModel>();

        private void NotifyLinkableDepthReports()
        {
            foreach (var linkableDepthReport in LinkableDepthReports)
            {
                linkableDepthReport.NotifyLinkedToSidePanelChanged();
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name, so this method works on whatever entry
        /// it receives; the setter passes the previous one. Entries without a BaseReportViewModel
        /// have no subscription or reference to undo.
        /// </summary>
        public void UnlinkSelectedLinkableDepthReport(DepthReportDisplayModel _selectedLinkableDepthReport)
        {
            if (_selectedLinkableDepthReport?.BaseReportViewModel != null)
            {
                _selectedLinkableDepthReport.BaseReportViewModel.SeriesVisibilityChangedEvent -=
                    SeriesVisibilityChangedEventHandler;
                _selectedLinkableDepthReport.BaseReportViewModel.UnlinkReference(this);
            }
        }

        public void LinkSelectedLinkableDepthReport(DepthReportDisplayModel _selectedLinkableDepthReport)
        {
            // DepthReport is given a lambda, not a value, so the linked report is read each time
            // DepthReport asks for it. A null entry yields a lambda that returns null.
            DepthReport?.SetLinkedReport(() => _selectedLinkableDepthReport?.DepthReport);

            // Linked lithology is set only when the entry has a boundary item. Otherwise
            // SetLinkedLithology is not called at all.
            if (_selectedLinkableDepthReport?.BoundaryItem != null)
            {
                DepthReport?.SetLinkedLithology(
                    () => _selectedLinkableDepthReport?.BoundaryItem?.Boundaries?.ToLithologyLog()
                );
            }

            if (_selectedLinkableDepthReport?.BaseReportViewModel != null)
            {
                // Subscribing means a visibility change in the linked report runs
                // RefreshGraphDisplay here. LinkReference records this view model on the other
                // side.
                _selectedLinkableDepthReport.BaseReportViewModel.SeriesVisibilityChangedEvent +=
                    SeriesVisibilityChangedEventHandler;
                _selectedLinkableDepthReport.BaseReportViewModel.LinkReference(this);
            }
        }

        /// <summary>
        /// Copied from the settings state in the constructor; later changes to that setting do not
        /// reach it in this class.
        /// </summary>
        public bool ClusteringEnabled { get; set; }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// IsInitialized is cleared even when disposing is false, which stops later link changes
        /// from dispatching. Only disposing=true detaches this report's handler from the linked
        /// report's event and removes this from that report's LinkedReferences.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            IsInitialized = false;
            if (disposing)
            {
                UnlinkSelectedLinkableDepthReport(_selectedLinkableDepthReport);
            }

            _disposed = true;
        }

        public ICommand CompareInProjectCommand
        {
            // Each read of the property builds a new command. Executing it needs Model and
            // SelectedSeries and does nothing unless the report has series. It then clears the
            // borehole selection, starts exploring this report by project, borehole and instance
            // id, and navigates to ProjectReportsViewModel, in that order.
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        if (Model == null || SelectedSeries == null)
                        {
                            return;
                        }

                        if (DepthReport?.Series != null)
                        {
                            Dispatch(new UnselectBoreholeMessage());
                            Dispatch(
                                new ExploreSpecificReportMessage(_projectId, BoreholeId, InstanceId)
                            ); // Starts the exploration of the plot
                            ShowViewModel<ProjectReportsViewModel>();
                        }
                    }
                );
            }
        }

        public ICommand ShowReportSettings
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        // Passes this view model itself in the message, so the settings panel can
                        // act on this instance.
                        Dispatch(new ShowReportSettingsMessage(_projectId, BoreholeId, this));
                    }
                );
            }
        }

        /// <summary>
        /// Reports start visible; the field is only changed through IsVisible.
        /// </summary>
        bool _isVisible = true;

        public virtual bool IsVisible
        {
            get { return _isVisible; }
            // A real change is dispatched to the workspace first, then PropertyChanged is raised.
            // SeriesVisibilityChangedEvent follows, so reports subscribed through a link redraw.
            // Setting the same value again sends nothing.
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                Dispatch(
                    new ChangeReportVisibilityForWorkspaceMessage(
                        _projectId,
                        BoreholeId,
                        InstanceId,
                        value
                    )
                );
                RaisePropertyChanged(() => IsVisible);
                NotifySeriesVisibilityChanged(SelectedSeries);
            }
        }

        /// <summary>
        /// A graph type requested before GraphTypes contained a matching entry. ManualInit stores
        /// it here and UpdateGraphTypeFromFutureSelect applies it later.
        /// </summary>
        public ReportGraphTypeModel FutureSelectGraphType { get; internal set; }

        /// <summary>
        /// Matching is by Type, not by reference. The request is cleared only when a match is
        /// found, so a failed lookup keeps it for the next call.
        /// </summary>
        protected void UpdateGraphTypeFromFutureSelect()
        {
            if (FutureSelectGraphType != null)
            {
                var newGraphType = GraphTypes.FirstOrDefault(x => x.Type == FutureSelectGraphType.Type);
                if (newGraphType != null)
                {
                    SelectedGraphType = newGraphType;
                    FutureSelectGraphType = null;
                }
            }
        }

        /// <summary>
        /// Set by Init or InitWithData for reports that come from an imported file. Reports from
        /// the project's server files leave it null, which makes HasProjectView true.
        /// </summary>
        public ImportedReport ImportedReport { get; private set; }
        public bool HasProjectView => ImportedReport == null;

        /// <summary>
        /// Starts as the widest possible range until UpdateDepths computes the real range from the
        /// series.
        /// </summary>
        ReportRange _depthRange = new ReportRange
        {
            From = double.MinValue,
            To = double.MaxValue
        };

        public ReportRange DepthRange
        {
            get => _depthRange;
            private set
            {
                // Ranges equal by ReportRange.Equals are ignored, so repeated updates with the
                // same limits raise nothing.
                if (_depthRange?.Equals(value) ?? false)
                {
                    return;
                }
                _isUserVisibilityChange = false;
                _depthRange = value;
                RaisePropertyChanged(() => DepthRange);
                _isUserVisibilityChange = true;
            }
        }

        /// <summary>
        /// Starts as the widest range. The depth fields it mirrors start at 0 until UpdateDepths,
        /// ResetZoom or ChangeVisibleDepth sets them.
        /// </summary>
        private ReportRange _visibleRange = new ReportRange
        {
            From = double.MinValue,
            To = double.MaxValue
        };

        public ReportRange VisibleRange
        {
            get => _visibleRange;
            set
            {
                // Null and equal ranges are ignored. A new range copies its ends into the visible
                // depth fields without raising VisibleStartDepth or VisibleEndDepth, so ResetZoom
                // raises those itself. The proxy is then checked for raising.
                if (value == null)
                {
                    return;
                }
                if (_visibleRange?.Equals(value) ?? false)
                {
                    return;
                }

                _visibleRange = value;

                if (_visibleRange.From != VisibleStartDepth)
                {
                    _visibleStartDepth = _visibleRange.From;
                }
                if (_visibleRange.To != VisibleEndDepth)
                {
                    _visibleEndDepth = _visibleRange.To;
                }

                RaisePropertyChanged(() => VisibleRange);
                RaiseVisibleRangeProxyChanged();
            }
        }

        /// <summary>
        /// True when the graph type declares the VisibleDataPoints property, when the heatmap is
        /// on, or when the linked report has a boundary item.
        /// </summary>
        private bool UsesVisibleDataPoints =>
            GraphTypeMap.HasProperty(SelectedGraphType, ReportPropertyType.VisibleDataPoints) ||
            HasHeatmap ||
            SelectedLinkableDepthReport?.BoundaryItem != null;

        /// <summary>
        /// Views bound here receive null while the graph does not use visible data points, and
        /// VisibleRange otherwise.
        /// </summary>
        public ReportRange VisibleRangeProxy => UsesVisibleDataPoints ? VisibleRange : null;

        /// <summary>
        /// Raising depends on how many data points lie inside the visible window, so views are
        /// notified when the count moves across VisibleDataPointsTransitionCount.
        /// </summary>
        protected void RaiseVisibleRangeProxyChanged()
        {
            if (UsesVisibleDataPoints && DepthReport != null)
            {
                var orderedData = DepthReport.GetOrdinalSeries();

                var dataPrimary = orderedData?.Primary;
                var dataSecondary = orderedData?.Secondary;

                if (dataPrimary == null || dataSecondary == null)
                {
                    // Without both ordinal series nothing is counted and the stored previous count
                    // stays as it was.
                    return;
                }

                var primaryDataPoints = dataPrimary.VisibleDataPointCount(VisibleStartDepth, VisibleEndDepth);
                var secondaryDataPoints = dataSecondary.VisibleDataPointCount(VisibleStartDepth, VisibleEndDepth);
                // The larger of the primary and secondary counts inside the current window is
                // used. For example, 400 and 1,300 give 1,300.
                var visibleDataPoints = Math.Max(primaryDataPoints, secondaryDataPoints);
                // The flag is true when the previous and current counts lie on the same side of
                // 1,000. A previous count of 0 or a count of exactly 1,000 makes it false. For
                // example, 800 then 900 sets it and nothing is raised, while 800 then 1,200 leaves
                // it false and the proxy is raised.
                var transitionOccurred = _previousVisibleDataPoints != 0 && (
                    _previousVisibleDataPoints < VisibleDataPointsTransitionCount && visibleDataPoints < VisibleDataPointsTransitionCount ||
                    _previousVisibleDataPoints > VisibleDataPointsTransitionCount && visibleDataPoints > VisibleDataPointsTransitionCount
                );

                // The count is stored before the early return, so the next call compares against
                // this one whether or not anything was raised.
                _previousVisibleDataPoints = visibleDataPoints;

                if (transitionOccurred)
                {
                    return;
                }

                RaisePropertyChanged(() => VisibleRangeProxy);
            }
        }

        public string SeriesToSelect { get; set; }

        private string _instanceId;

        public string InstanceId
        {
            // When a report exists, its id takes precedence and is copied into the field. An empty
            // id on the report is filled from the field instead, so the view model and its report
            // share one id. Without a report, the field is returned, which holds the constructor's
            // GUID unless it was overwritten.
            get
            {
                if (DepthReport != null)
                {
                    if (string.IsNullOrEmpty(DepthReport.InstanceId))
                    {
                        DepthReport.InstanceId = _instanceId;
                    }
                    else if (_instanceId != DepthReport.InstanceId)
                    {
                        _instanceId = DepthReport.InstanceId;
                    }

                    return DepthReport.InstanceId;
                }

                return _instanceId;
            }

            set
            {
                // Writes both places, so setting the id before a report arrives still lets the
                // report pick it up in the getter.
                _instanceId = value;

                if (DepthReport != null)
                {
                    DepthReport.InstanceId = value;
                }
            }
        }

        public UserControls.DisplayException DisplayException { get; } = new UserControls.DisplayException();

        /// <summary>
        /// Set by UpdateDepths once the depths are set up, or at once when there is no model or the
        /// model is elevation-based. After that, UpdateDepths returns immediately and Update no
        /// longer resets the loading state.
        /// </summary>
        public bool DataLoaded { get; private set; }

        /// <summary>
        /// Together with StartDepth, this is the full depth span of the report's series, taken from
        /// DepthRange in UpdateDepths.
        /// </summary>
        public double EndDepth { get; private set; }

        public double StartDepth { get; private set; }

        /// <summary>
        /// Receives DepthSelected on every SelectedDepth assignment.
        /// </summary>
        public IBoreholeItemDelegate Delegate { get; set; }

        /// <summary>
        /// Replaced by ManualInit when its options carry a legend holder, and kept otherwise.
        /// </summary>
        protected MineralLegendHolder LegendHolder { get; set; } = new MineralLegendHolder();

        private bool _showDepth;

        public bool ShowDepth
        {
            get => _showDepth;
            set
            {
                _showDepth = value;
                RaisePropertyChanged(() => ShowDepth);
            }
        }

        public ObservableCollection<SelectableSeries> AllSeries { get; protected set; }

        public bool HasHeatmap
        {
            get
            {
                // Requires both that the graph type allows a heatmap for this report and that the
                // report's Heatmap flag is on.
                return GraphTypeMap.AllowsSetting(SelectedGraphType, ReportSettingType.Heatmap, DepthReport) &&
                       DepthReport.Heatmap;
            }
        }

        public bool ShowLegend
        {
            get
            {
                // A legend needs more than one visible series or a link, no heatmap, the user
                // override on, and a width above 190. For example, at Width 280 with two visible
                // series it shows; at exactly 190 it does not.
                return ((AllSeries?.Count(x => x.IsVisible) ?? 0) > 1 || IsLinked) &&
                       !HasHeatmap &&
                       ShowLegendOverride &&
                       Width > 190;
            }
        }

        public bool ShowLinkedLegend
        {
            // Same width and override rules as ShowLegend, but driven only by the link.
            get { return (IsLinked && !HasHeatmap && ShowLegendOverride && Width > 190); }
        }

        public bool ShowLinkedHeatmapLegend
        {
            // Shown instead of the series legend whenever a heatmap is active.
            get { return (HasHeatmap && ShowLegendOverride && Width > 190); }
        }

        public bool ShowStatisticsLegend
        {
            // Statistics sit in the heatmap legend, so they need the statistics flag and an active
            // heatmap.
            get { return (ShowStatistics && HasHeatmap && ShowLegendOverride && Width > 190); }
        }

        /// <summary>
        /// -1 marks an unset zoom minimum; only ChangeVisibleDepth updates the global value.
        /// </summary>
        private double _globalSmallestZoomDepth = -1;

        private double _smallestZoomDepth = -1;

        public double GlobalSmallestZoomDepth => _globalSmallestZoomDepth;
        public double SmallestZoomDepth => _smallestZoomDepth;

        public bool HasLegend
        {
            get
            {
                // Ignores the width and the user override, so it tells whether a legend is
                // possible at all. ShowLegend decides whether one is drawn.
                return (GraphTypeMap.AllowsSetting(
                              SelectedGraphType,
                              ReportSettingType.Legend,
                              DepthReport
                          ) &&
                          ((AllSeries?.Count(x => x.IsVisible) ?? 0) > 1 || IsLinked));
            }
        }

        public bool HasSettings { get; } = true;

        public bool AreSettingsWithOptionsActive
        {
            get
            {
                // True when vertical range lines or overridden colours are both switched on in the
                // report and allowed by the selected graph type.
                return (DepthReport.ShowVerticalLines &&
                        (GraphTypeMap.AllowsSetting(
 SelectedGraphType,
                            ReportSettingType.RangeLines,
                            DepthReport
                        ))) ||
                       (DepthReport.OverrideGraphColours && GraphTypeMap.AllowsSetting(
 SelectedGraphType,
                            ReportSettingType.OverrideGraphColors,
                            DepthReport
                        ));
            }
        }

        public bool ShowLegendOverride
        {
            // The getter reads the local field, but the setter for a project report only
            // dispatches ToggleReportLegendMessage. The field changes later, when
            // UpdateFromWorkspace receives the workspace's value.
            get => _showLegend;
            set
            {
                if (value == _showLegend)
                {
                    return;
                }

                // Imported reports have no workspace entry to round-trip through, so the value is
                // stored and applied at once.
                if (ImportedReport != null)
                {
                    _showLegend = value;
                    HandleOverrideLegendChanged(value);
                    return;
                }

                Dispatch(new ToggleReportLegendMessage(InstanceId, value));
            }
        }

        protected virtual void UpdateFromWorkspace(ProjectState project, WorkspaceReport myWSRep)
        {
            // Applies the workspace's legend flag only when it differs, so
            // HandleOverrideLegendChanged runs once per real change.
            if (_showLegend != myWSRep.OverrideLegendValue)
            {
                _showLegend = myWSRep.OverrideLegendValue;
                HandleOverrideLegendChanged(myWSRep.OverrideLegendValue);
            }
        }

        public double VisibleStartDepth => _visibleStartDepth;
        public double VisibleEndDepth => _visibleEndDepth;

        /// <summary>
        /// _minDepth and _maxDepth are the full limits, set by ChangeDepthLimits or UpdateDepths.
        /// The visible fields are the current window, and both at 0 means it was never set.
        /// </summary>
        double _minDepth;
        double _maxDepth;
        double _visibleStartDepth;
        double _visibleEndDepth;
        double _hoverDepth;

        /// <summary>
        /// TotalDataPoints of the first series of the first non-empty report. _numberOfLinesChanged
        /// records that the value was updated.
        /// </summary>
        long _numberOfLines;

        bool _numberOfLinesChanged;

        const int _minimumGraphPointsToPlot = 30;

        /// <summary>
        /// True until the first Update of a server report schedules the download. Later Updates
        /// only check the download status.
        /// </summary>
        bool _mustRequestDepthReport = true;

        /// <summary>
        /// Restores the window to the stored limits. The fields are set before VisibleRange, so its
        /// setter finds them already equal, and the two depth properties are raised here because
        /// that setter does not raise them.
        /// </summary>
        public void ResetZoom()
        {
            _visibleStartDepth = _minDepth;
            _visibleEndDepth = _maxDepth;

            VisibleRange = new ReportRange
            {
                From = VisibleStartDepth,
                To = VisibleEndDepth
            };

            RaisePropertyChanged(() => VisibleStartDepth);
            RaisePropertyChanged(() => VisibleEndDepth);
        }

        double _selectedDepth;

        bool _canZoom;
        bool _isLoading;
        bool _hasResults;
        string _errorMessage;

        /// <summary>
        /// Null until the first LoadReport, which creates it to run LoadReport again.
        /// </summary>
        public ICommand RetryCommand { get; private set; }

        public string FileId { get; set; }
        /// <summary>
        /// Set by the Model setter or ManualInit. Its FileId keys the download status lookup in
        /// Update, and it is what the download job fetches.
        /// </summary>
        IFileKey FileKey { get; set; }
        IReportRetrievalRequest RetrievalRequest { get; set; }
        public string ProjectId { get => _projectId; set => _projectId = value; }
        public string BoreholeId { get; set; }

        string _projectId;

        /// <summary>
        /// The visible data point count at which RaiseVisibleRangeProxyChanged notifies views of
        /// VisibleRangeProxy.
        /// </summary>
        public const int VisibleDataPointsTransitionCount = 1000;
        int _previousVisibleDataPoints;

        string _title;
        string _reportDescription;

        DefaultDepthReport _depthReport;
        /// <summary>
        /// The first non-empty report ever assigned. It is kept even after DepthReport is replaced
        /// and is exposed as OriginalDepthReport.
        /// </summary>
        DefaultDepthReport _depthReportOriginal;

        bool _showLegend;
        DateTime? _modelLastUpdated;
        BoreholeReportModel _model;

        /// <summary>
        /// Set by InitializationDone and cleared by Dispose. It gates the link dispatch and decides
        /// whether a report assignment runs InitializationDone.
        /// </summary>
        protected volatile bool IsInitialized;

        /// <summary>
        /// Report text given to InitWithData. When present, LoadImportedReport parses it instead of
        /// reading the file.
        /// </summary>
        string _setData;
        DispatcherTimer _delayRenderingTimer;

        bool _showTooltip;
        bool _allowExport;

        /// <summary>
        /// Starts at MaxWidth, so the legends are shown by width until the view narrows the tile
        /// below 191.
        /// </summary>
        int _width = 280;

        int _leftMargin;

        Action<string> _openSeriesCallback;
        bool _isDragging;
        bool _isDropTarget;
        int _order;

        ReportGraphTypeModel _selectedGraphType;

        public abstract SelectableSeries SelectedSeries { get; set; }

        public abstract bool IsReportSettingsOpen { get; }

        public abstract ReportRange SeriesAbsoluteRange { get; set; }
        public abstract ReportRange XRange { get; set; }

        public abstract void UpdateCanOverrideGraphColours();
        protected abstract void HandleOverrideLegendChanged(bool value);
        /// <summary>
        /// Update passes UpdateDepths as updateDepths. If an implementation does not call it,
        /// Update calls it afterwards, using the updateDepthsCalled flag.
        /// </summary>
        protected abstract void DepthReportChanged(AppState state, Action updateDepths);

        protected abstract void UpdateSeriesDefaultVisibility(
            DefaultDepthReport depthReport);

        public abstract void SelectNamedData(string dataName);
        public abstract void ChangeNamedDataVisibility(string dataName, bool isVisible);

        public abstract ObservableCollection<ReportGraphTypeModel> GraphTypes { get; }

        private bool _isUserVisibilityChange = true;

        public abstract void UpdateXRange();

        public abstract ICommand ShowCreateRGBReportDialogCommand { get; }
        public bool CanCreateRgbReport => true;

        /// <summary>
        /// Reports that have linked to this one. LinkReference keeps the list free of duplicates.
        /// </summary>
        private List<IBoreholeItem> linkedReferences = new List<IBoreholeItem>();

        public BaseReportViewModel(
            IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever,
            ICsvReportRetriever csvReportRetriever,
            IStore<AppState> store,
            IReportExporter reportExporter,
            IMvxViewModelLoader viewModelLoader,
            IMineralColorResolverFactory mineralColorResolverFactory
        )
            : base(store)
        {
            _fileStore = fileStore;
            _csvReportRetriever = csvReportRetriever;
            _reportRetriever = reportRetriever;
            _reportExporter = reportExporter;
            _store = store;
            _viewModelLoader = viewModelLoader;
            _mineralColorResolverFactory = mineralColorResolverFactory;
            // No report exists yet, so the new GUID lands in the local field and is copied to the
            // first report that arrives without an id.
            InstanceId = Guid.NewGuid().ToString();
            ClusteringEnabled = store.State.SettingsState.ClusteringEnabled;
        }

        public void Init(BoreholeReportModel model, ImportedReport importedReport,
            IEnumerable<BoreholeReportModel> boreholeReportModels)
        {
            // A model takes priority over an imported report. With neither, only HasProjectView is
            // raised.
            if (model != null)
            {
                // Siblings of the model with the same sensor and file type. Intervals is set
                // before Model because the Model setter starts Update, whose UpdateDepths reads
                // Intervals to decide whether the model's interval is used.
                Intervals = boreholeReportModels?.Where(
                    x => x.File.SensorId == model.File.SensorId && x.File.FileTypeId == model.File.FileTypeId).ToList();
                Model = model;
                RaisePropertyChanged(() => Intervals);
                RaisePropertyChanged(() => CanBeExported);
            }

            else if (importedReport != null)
            {
                ImportedReport = importedReport;
                ProjectId = ImportedReport.ProjectId;

                // Imported reports may carry no project id, so the project currently navigated to
                // is used.
                if (ProjectId == null)
                {
                    ProjectId = _store.State.NavigationState.ProjectId;
                }

                BoreholeId = ImportedReport.BoreholeId;

                Title = importedReport.Name;

                UserCanExportReport = true;

                ReportDescription = importedReport.Description;
            }

            RaisePropertyChanged(() => HasProjectView);
        }

        public List<BoreholeReportModel> Intervals { get; private set; }

        public ReportDisplayOptions ReportDisplayOptions { get; set; }

        /// <summary>
        /// async void, so callers do not wait. IsInitialized becomes true at once, and
        /// RefreshGraphDisplay runs about 100 ms later on the captured context.
        /// </summary>
        public async void InitializationDone()
        {
            IsInitialized = true;
            await Task.Delay(100);
            RefreshGraphDisplay();
        }

        /// <summary>
        /// Sets up a report from display options rather than from a BoreholeReportModel. It fills
        /// the ids, key and retrieval request that Update needs, and builds a model of its own.
        /// </summary>
        public virtual void ManualInit(ReportDisplayOptions reportOptions)
        {
            if (!string.IsNullOrWhiteSpace(reportOptions.SelectedSeries))
            {
                SeriesToSelect = reportOptions.SelectedSeries;
            }

            // If the requested type is not in GraphTypes yet, it is kept in FutureSelectGraphType
            // for UpdateGraphTypeFromFutureSelect.
            if (reportOptions.SelectedGraphType != null)
            {
                var newGraphType = GraphTypes.FirstOrDefault(x => x.Type == reportOptions.SelectedGraphType.Type);

                if (newGraphType != null)
                {
                    SelectedGraphType = newGraphType;
                }
                else
                {
                    FutureSelectGraphType = reportOptions.SelectedGraphType;
                }
            }

            ReportDisplayOptions = reportOptions;

            Title = reportOptions.Name;
            ProjectId = _store.State.NavigationState.ProjectId;
            BoreholeId = reportOptions.BoreholeId;
            FileId = reportOptions.Key.FileId;
            FileKey = reportOptions.Key;
            RetrievalRequest = reportOptions.RetrievalRequest;
            UserCanExportReport = reportOptions.CanBeExported;
            LegendHolder = reportOptions.LegendHolder ?? LegendHolder;
            // The model is written to the field, not the Model property, so no interval message,
            // title rewrite or Update is triggered. It only gives ReportName, SensorTitle and the
            // file's sensor and type to code that reads _model.
            _model = new BoreholeReportModel()
            {
                AliasName = Title,
                File = new IXTADOR.Shared.Services.Files.DataTransferObjects.File
                {
                    SensorTitle = reportOptions.SensorId.GetDescription(),
                    SensorId = (int) reportOptions.SensorId,
                    FileTypeId = reportOptions.FileTypeId
                },
                ProjectId = ProjectId,
            };

            RaisePropertyChanged(() => CanBeExported);
            RaisePropertyChanged(() => HasProjectView);
        }

        public virtual DefaultDepthReport DepthReport
        {
            get => _depthReport;
            private set
            {
                // Only a different instance counts as a change. HasResults is cleared first and
                // recomputed once the new report is set up.
                if (ReferenceEquals(_depthReport, value))
                {
                    return;
                }
                HasResults = false;
                // The first non-empty report assigned becomes the original. Its first series'
                // TotalDataPoints is recorded, with the flag set when the count differs.
                if (_depthReport == null && _depthReportOriginal == null && value.Series.Count() > 0)
                {
                    _depthReportOriginal = value;
                    if (_numberOfLines != _depthReportOriginal.Series.FirstOrDefault().TotalDataPoints)
                    {
                        _numberOfLines = _depthReportOriginal.Series.FirstOrDefault().TotalDataPoints;
                        _numberOfLinesChanged = true;
                    }
                }
                _depthReport = value;


                if (_depthReport != null)
                {
                    // Each series gets resolvers as lambdas that read the store when called, so a
                    // workspace or colour change later is seen without reassigning the report.
                    // MaximumDataPoints is lifted to int.MaxValue for every series.
                    _depthReport.MineralColorResolver = _mineralColorResolverFactory.GetResolver(ProjectId);
                    foreach (var series in _depthReport.Series)
                    {
                        series.MaximumDataPoints = int.MaxValue;
                        series.GetSelectedWorkspace = () =>
                        {
                            var project = AppStateSelectors.GetProject(_store.State, ProjectId);
                            return project?.SelectedWorkspace;
                        };
                        series.MineralColorResolver =
                            () => _mineralColorResolverFactory.GetResolver(ProjectId);
                        series.SensorTitle = SensorTitle;
                        series.ReportName = ReportName;

                    }
                }

                // An imported report is shown as stratigraphy by depth or by elevation, depending
                // on its type. The graph type is then synced to that display type.
                if (ImportedReport != null && _depthReport != null)
                {
                    var type = ImportedReport.Type == ReportType.Depth
                        ? ReportDisplayType.StratigraphyDepth
                        : ReportDisplayType.StratigraphyElevation;

                    DisplayModel = new ReportDisplayModel(_depthReport, type);
                    SelectedGraphType = GraphTypes.FirstOrDefault(x => x.Type == DisplayModel.DisplayType);
                }
                else if (RetrievalRequest != null && _depthReport != null)
                {
                    // A server report keeps a graph type that was already chosen, other than None.
                    // Otherwise it gets a default from the request.
                    if (SelectedGraphType != null &&
                        SelectedGraphType.Type != ReportDisplayType.None)
                    {
                        var displayType = SelectedGraphType.Type;
                        DisplayModel = new ReportDisplayModel(_depthReport, displayType);
                    }
                    else
                    {
                        // Chip reports use the line chip displays. For example, an elevation
                        // request with IsChipReport gives LineChipReportElevation, and a depth
                        // request without it gives StratigraphyDepth.
                        var defaultDepthReport = RetrievalRequest.ReportType == ReportType.Depth
                            ? (RetrievalRequest.IsChipReport
                                ? ReportDisplayType.LineChipReportDepth
                                : ReportDisplayType.StratigraphyDepth)
                            : (RetrievalRequest.IsChipReport
                                ? ReportDisplayType.LineChipReportElevation
                                : ReportDisplayType.StratigraphyElevation);

                        DisplayModel = new ReportDisplayModel(_depthReport, defaultDepthReport);
                        SelectedGraphType = GraphTypes.FirstOrDefault(x => x.Type == DisplayModel.DisplayType);
                    }
                }
                else
                {
                    // Without an imported report or a retrieval request there is nothing to
                    // display, so DisplayModel is cleared.
                    DisplayModel = null;
                }

                RaisePropertyChanged(() => DisplayModel);
                RaisePropertyChanged(() => DepthReport);

                IsLoading = false;
                // Needs at least one visible series and then passes through the HasResults
                // setter's window check. The first report assigned before initialization runs
                // InitializationDone.
                HasResults = _depthReport?.Series.Any(x => x.Visible) ?? false;

                if (!IsInitialized)
                {
                    InitializationDone();
                }
            }
        }

        /// <summary>
        /// By default every series of the report is a legend entry for export. Subclasses may
        /// return fewer.
        /// </summary>
        protected virtual List<IMineralColour> MineralLegend()
        {
            return new List<IMineralColour>(DepthReport.Series);
        }

        public bool IsChipReport
        {
            // True when any series is a chip report; false without a report.
            get { return DepthReport?.Series?.Any(x => x.IsChipReport) ?? false; }
        }

        /// <summary>
        /// Chosen by the DepthReport setter. Settings changes dispatch it whole in
        /// ChangeSettingsForReportMessage.
        /// </summary>
        public ReportDisplayModel DisplayModel { get; set; }

        public virtual DefaultDepthReport OriginalDepthReport => _depthReportOriginal;

        public bool ShowTooltip
        {
            get { return _showTooltip; }
            set
            {
                _showTooltip = value;
                RaisePropertyChanged(() => ShowTooltip);
            }
        }

        public bool CanZoom
        {
            get { return _canZoom; }
            set
            {
                _canZoom = value;
                RaisePropertyChanged(() => CanZoom);
            }
        }

        public bool IsLoading
        {
            // CanBeExported depends on the loading state, so it is raised with IsLoading.
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => CanBeExported);
            }
        }

        public bool UserCanExportReport { get; private set; }

        public bool CanOpenSeriesReport => OpenSeriesCallback != null;

        /// <summary>
        /// Export needs the AllowExport flag, no load in progress, no error, and permission from
        /// the model, the options or an imported report.
        /// </summary>
        public bool CanBeExported =>
            AllowExport && !IsLoading && !HasError && UserCanExportReport;

        public bool HasResults
        {
            get { return _hasResults; }
            set
            {
                // A true value is kept only when the visible window is non-empty and both ends are
                // off the double sentinels. For example, with an unset 0–0 window the result is
                // false; with 5–50 it is the value passed in.
                _hasResults = VisibleStartDepth != VisibleEndDepth &&
                              VisibleStartDepth > double.MinValue &&
                              VisibleEndDepth < double.MaxValue && value;
                RaisePropertyChanged(() => HasResults);
            }
        }

        public bool HasError => ErrorMessage != null;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                // Null clears the error and leaves the loading state alone. Non-blank text also
                // ends loading, clears results and enables retry. Whitespace-only text sets
                // HasError but skips that step.
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => HasError);

                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    IsLoading = false;
                    HasResults = false;
                    CanRetry = true;
                    RaisePropertyChanged(() => CanRetry);
                }
            }
        }

        public bool CanRetry { get; set; }

        public double HoverDepth
        {
            get => _hoverDepth;
        }

        public double SelectedDepth
        {
            get => _selectedDepth;
            // Forwards to Delegate on every assignment, even when the value is unchanged.
            set
            {
                _selectedDepth = value;
                Delegate?.DepthSelected(this, _selectedDepth);
            }
        }

        public bool AllowExport
        {
            get { return _allowExport; }
            set
            {
                _allowExport = value;
                RaisePropertyChanged(() => AllowExport);
                RaisePropertyChanged(() => CanBeExported);
            }
        }

        public virtual bool CanConfigure => false;

        public ICommand ConfigureReportCommand =>
            new MvxCommand(ConfigureItem);

        /// <summary>
        /// Loads the configuration view model through the loader with an empty bundle, hands it
        /// this report with CustomInit, and shows it as a dialog.
        /// </summary>
        public void ConfigureItem()
        {
            var configureWorkspaceReportVM =
                _viewModelLoader.LoadViewModel(
                    new MvxViewModelRequest<ConfigureWorkspaceReportViewModel>(
                        new MvxBundle(new Dictionary<string, string>()),
                        null
                    ),
                    null
                ) as ConfigureWorkspaceReportViewModel;
            configureWorkspaceReportVM.CustomInit(this);
            ShowDialog(configureWorkspaceReportVM);
        }

        public bool IsImportedReport { get; set; }

        public int Order
        {
            get { return _order; }
            set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public int DisplayOrder { get; set; }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public bool IsDropTarget
        {
            get { return _isDropTarget; }
            set
            {
                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        public int MaxWidth
        {
            // The fixed upper bound for Width.
            get => 280;
        }

        public int Width
        {
            get { return _width; }
            // Values above MaxWidth are clamped. For example, 320 stores 280, and PropertyChanged
            // is raised even if 280 was already held, because the equality check uses the
            // unclamped value.
            set
            {
                if (value == _width)
                {
                    return;
                }

                _width = Math.Min(MaxWidth, value);
                RaisePropertyChanged(() => Width);
            }
        }

        public int LeftMargin
        {
            get { return _leftMargin; }
            set
            {
                if (value == _leftMargin)
                {
                    return;
                }

                _leftMargin = value;
                RaisePropertyChanged(() => LeftMargin);
            }
        }

        public virtual Action<string> OpenSeriesCallback
        {
            get { return _openSeriesCallback; }
            // CanOpenSeriesReport follows whether a callback is set, so it is raised here.
            set
            {
                _openSeriesCallback = value;
                RaisePropertyChanged(() => CanOpenSeriesReport);
            }
        }

        public virtual ReportGraphTypeModel SelectedGraphType
        {
            get => _selectedGraphType;
            // A change is by reference only. A non-null type is dispatched for the workspace,
            // while null is stored and raised without a message. VisibleRangeProxy is raised
            // because UsesVisibleDataPoints depends on the graph type.
            set
            {
                if (ReferenceEquals(_selectedGraphType, value))
                {
                    return;
                }

                _selectedGraphType = value;

                if (_selectedGraphType != null)
                {
                    Dispatch(
                        new ChangeGraphTypeForReportMessage(InstanceId, _selectedGraphType.Type)
                    );
                }

                RaisePropertyChanged(() => SelectedGraphType);
                RaisePropertyChanged(() => VisibleRangeProxy);
            }
        }

        /// <summary>
        /// Only stores the limits; the visible window is moved by ChangeVisibleDepth or ResetZoom.
        /// </summary>
        public void ChangeDepthLimits(double min, double max)
        {
            _maxDepth = max;
            _minDepth = min;
        }

        /// <summary>
        /// The fields are set before VisibleRange, so its setter leaves them as they are.
        /// </summary>
        public void ChangeVisibleDepth(double start, double end)
        {
            _isUserVisibilityChange = false;
            _visibleEndDepth = end;
            _visibleStartDepth = start;

            // The global minimum is updated when the new span is narrower than it, or when it has
            // dropped below SmallestZoomDepth. It takes the smaller of the span and
            // _smallestZoomDepth.
            if (end - start < _globalSmallestZoomDepth || GlobalSmallestZoomDepth < SmallestZoomDepth)
            {
                _globalSmallestZoomDepth = Math.Min(end - start, _smallestZoomDepth);
            }

            VisibleRange = new ReportRange
            {
                From = VisibleStartDepth,
                To = VisibleEndDepth
            };
            _isUserVisibilityChange = true;
        }

        /// <summary>
        /// The share of the full depth span hidden by zoom, with both spans rounded to two
        /// decimals. For example, a window of 10–30 over limits of 0–100 gives 1 - 20/100 = 0.8,
        /// and an unzoomed window gives 0.
        /// </summary>
        public double ZoomRatio()
        {
            var bounds = Math.Round(VisibleEndDepth - VisibleStartDepth, 2);
            var total = Math.Round(_maxDepth - _minDepth, 2);
            return 1 - (bounds / total);
        }

        public event EventHandler<SelectableSeries> SeriesVisibilityChangedEvent;

        /// <summary>
        /// Subscribers, such as reports linked to this one, get the series. GraphTypes is raised
        /// because a graph type's availability may depend on series visibility.
        /// </summary>
        protected void NotifySeriesVisibilityChanged(SelectableSeries selectableSeries)
        {
            SeriesVisibilityChangedEvent?.Invoke(this, selectableSeries);
            RaisePropertyChanged(() => GraphTypes);
        }

        /// <summary>
        /// Exposes the list without letting callers add or remove entries except through
        /// LinkReference and UnlinkReference.
        /// </summary>
        public IReadOnlyCollection<IBoreholeItem> LinkedReferences { get => linkedReferences; }

        public void LinkReference(IBoreholeItem linkedReference)
        {
            //Because we link from both sides, we do not want to run the code below twice, so we
            // just do nothing if it already contains the reference we are linking
            if (linkedReferences.Contains(linkedReference))
            {
                return;
            }

            linkedReferences.Add(linkedReference);
        }

        public void UnlinkReference(IBoreholeItem linkedReference)
        {
            // A reference that is not in the list is ignored.
            if (linkedReferences.Contains(linkedReference))
            {
                linkedReferences.Remove(linkedReference);
            }
        }

        public bool IsLinked
        {
            // True only when the linked entry's view model has a report with at least one visible
            // series. Any null along the chain makes the lifted comparison false.
            get =>
                SelectedLinkableDepthReport?.BaseReportViewModel?.DepthReport?.VisibleSeries?.Count() > 0;
        }

        protected void SeriesVisibilityChangedEventHandler(object sender, SelectableSeries series)
        {
            RefreshGraphDisplay();
        }

        /// <summary>
        /// Re-raises every property that depends on the graph type, the report flags or the link.
        /// Virtual, so subclasses can raise more.
        /// </summary>
        protected virtual void RefreshGraphDisplay()
        {
            RaisePropertyChanged(() => CanFillReport);
            RaisePropertyChanged(() => CanHeatmap);
            RaisePropertyChanged(() => CanNormalizeReport);
            RaisePropertyChanged(() => CanOverrideGraphColours);
            RaisePropertyChanged(() => CanShowOverrideGraphColoursSettings);
            RaisePropertyChanged(() => CanShowVerticalLines);
            RaisePropertyChanged(() => CanShowRangeHeatmap);
            RaisePropertyChanged(() => HasLegend);
            RaisePropertyChanged(() => CanShowStatistics);
            RaisePropertyChanged(() => CanBubbleSize);
            RaisePropertyChanged(() => Heatmap);
            RaisePropertyChanged(() => ShowLinkedHeatmapLegend);
            RaisePropertyChanged(() => NormalizeReport);
            RaisePropertyChanged(() => OverrideGraphColours);
            RaisePropertyChanged(() => ShowVerticalLines);
            RaisePropertyChanged(() => ShowLegend);
            RaisePropertyChanged(() => ShowRangeHeatmap);
            RaisePropertyChanged(() => ShowLegend);
            RaisePropertyChanged(() => ShowLinkedLegend);
            RaisePropertyChanged(() => ShowLegendOverride);
            RaisePropertyChanged(() => ShowStatistics);
            RaisePropertyChanged(() => ShowStatisticsLegend);
            RaisePropertyChanged(() => AreSettingsWithOptionsActive);
            RaisePropertyChanged(() => BubbleSize);
            RaisePropertyChanged(() => VerticalLineItems);
            RaisePropertyChanged(() => SelectedGraphType);
            RaisePropertyChanged(() => SelectedLinkableDepthReport);
        }

        private DepthReportDisplayModel _hoverOverDepthReportDisplayModel;

        public DepthReportDisplayModel HoverOverDepthReportDisplayModel
        {
            get => _hoverOverDepthReportDisplayModel;
            set
            {
                // Set through OnHover. Every linkable entry is told to update its hover state, and
                // the new and old view models both re-evaluate IsMouseOverInReportSettingsOpen.
                if (ReferenceEquals(_hoverOverDepthReportDisplayModel, value))
                {
                    return;
                }

                var oldValue = _hoverOverDepthReportDisplayModel;
                _hoverOverDepthReportDisplayModel = value;
                NotifyNotifyHoveringOverInSidePanelChanged();
                RaisePropertyChanged(() => HoverOverDepthReportDisplayModel);
                _hoverOverDepthReportDisplayModel?.ViewModel
                    ?.RaiseIsMouseOverInReportSettingsOpenPropertyChanged();
                oldValue?.ViewModel?.RaiseIsMouseOverInReportSettingsOpenPropertyChanged();
            }
        }

        public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
        }

        public bool IsMouseOverInReportSettingsOpen
        {
            get
            {
                // Compared by reference against whatever settings panel is current. Without an
                // open panel the result is false.
                var reportSettingsSidePanel =
                    ReportSettingsSidePanelViewModel.GetCurrent();

                return reportSettingsSidePanel?.ViewModel?.HoverOverDepthReportDisplayModel?.ViewModel ==
                       this;
            }
        }

        public void RaiseIsLinkedInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
        }

        public bool IsLinkedInReportSettingsOpen
        {
            get
            {
                // Same reference check as the hover case, but against the panel's selected linked
                // report.
                var reportSettingsSidePanel =
                    ReportSettingsSidePanelViewModel.GetCurrent();

                return reportSettingsSidePanel?.ViewModel?.SelectedLinkableDepthReport?.ViewModel ==
                       this;
            }
        }

        private void NotifyNotifyHoveringOverInSidePanelChanged()
        {
            foreach (var linkableDepthReport in LinkableDepthReports)
            {
                linkableDepthReport.NotifyHoveringOverInSidePanelChanged();
            }
        }

        public void OnHover(DepthReportDisplayModel depthReportDisplayModel)
        {
            HoverOverDepthReportDisplayModel = depthReportDisplayModel;
        }

        public ICommand ShowVerticalLinesSettingsCommand =>
            new MvxCommand(ShowVerticalLinesSettingsCommandHandler);

        private void ShowVerticalLinesSettingsCommandHandler()
        {
            // The dialog works on the first selected series of the report; it gets null when none
            // is selected. ApplyCallback routes its result back through
            // NotifyCategorizationSettingsUpdated.
            var categorizationSettingsDialogViewModel = Mvx.Resolve<CategorizationSettingsDialogViewModel>();
            var depthSeries = DepthReport?.Series?.FirstOrDefault(x => x.IsSelected);

            categorizationSettingsDialogViewModel.InitFromParent(
                ProjectId,
                BoreholeId,
                this,
                depthSeries
            );

            categorizationSettingsDialogViewModel.ApplyCallback = NotifyCategorizationSettingsUpdated;
            ShowDialog(categorizationSettingsDialogViewModel);
        }

        /// <summary>
        /// The redraw and event run before the dispatch, so this view and linked reports update
        /// before the workspace message is sent.
        /// </summary>
        private void NotifyCategorizationSettingsUpdated(
            CategorizationSettings obj
        )
        {
            RefreshGraphDisplay();
            NotifySeriesVisibilityChanged(SelectedSeries);
            Dispatch(
                new UpdateCategorizationSettingsForReportMessage(ProjectId, InstanceId, obj)
            );
        }

        public bool CanShowStatistics =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.Statistics,
                DepthReport
            );

        public bool ShowStatistics
        {
            // The stored flag counts only while the graph type allows statistics, so switching to
            // a type that does not reads false without changing the report. The setter does
            // nothing without a report or when the value is unchanged.
            get => (DepthReport?.ShowStatistics ?? false) && CanShowStatistics;
            set
            {
                if (DepthReport != null && DepthReport.ShowStatistics != value)
                {
                    DepthReport.ShowStatistics = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RefreshGraphDisplay();
                }
            }
        }

        public bool CanHeatmap
        {
            get
            {
                return GraphTypeMap.AllowsSetting(
                    SelectedGraphType,
                    ReportSettingType.Heatmap,
                    DepthReport
                );
            }
        }

        private bool? _heatmap = null;

        public bool Heatmap
        {
            // The report's flag takes precedence. _heatmap only remembers a value set while there
            // is no report, and defaults to false.
            get => DepthReport?.Heatmap ?? _heatmap ?? default;
            set
            {
                // The value is stored locally first. Only a real change on an existing report
                // dispatches the settings and re-checks VisibleRangeProxy, since the heatmap
                // affects UsesVisibleDataPoints.
                _heatmap = value;
                if (DepthReport != null && DepthReport.Heatmap != value)
                {
                    DepthReport.Heatmap = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RaisePropertyChanged(() => Heatmap);
                    RaiseVisibleRangeProxyChanged();
                    RefreshGraphDisplay();
                }
            }
        }

        public bool CanFillReport =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.Fill,
                DepthReport
            );

        public bool FillReport
        {
            get => (DepthReport?.FillReport ?? false) && CanFillReport;
            set
            {
                // Setting the value already held, or setting it without a report, sends nothing.
                if (DepthReport == null || DepthReport.FillReport == value)
                {
                    return;
                }

                DepthReport.FillReport = value;
                Dispatch(
                    new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                );
                RaisePropertyChanged(() => FillReport);
                RefreshGraphDisplay();
            }
        }

        public bool CanNormalizeReport =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.Normalize,
                DepthReport
            );

        public bool NormalizeReport
        {
            get => (DepthReport?.Normalize ?? false) && CanNormalizeReport;
            set
            {
                // Unlike the other toggles, there is no equality check here, so every assignment
                // with a report dispatches and redraws.
                if (DepthReport != null)
                {
                    DepthReport.Normalize = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RefreshGraphDisplay();
                }
            }
        }

        public bool CanBubbleSize =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.BubbleSize,
                DepthReport
            );

        public int BubbleSize
        {
            // 100 is reported while there is no report to read it from.
            get => DepthReport?.BubbleSize ?? 100;
            set
            {
                if (DepthReport != null && DepthReport.BubbleSize != value)
                {
                    DepthReport.BubbleSize = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RaisePropertyChanged(() => BubbleSize);
                    RefreshGraphDisplay();
                }
            }
        }

        /// <summary>
        /// The settings button appears only when overriding is both switched on and allowed for the
        /// graph type.
        /// </summary>
        public bool CanShowOverrideGraphColoursSettings =>
            OverrideGraphColours &&
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.OverrideGraphColors,
                DepthReport
            );

        public ICommand ShowOverrideGraphColoursSettingsCommand =>
            new MvxCommand(ShowOverrideGraphColoursSettingsCommandHandler);

        private void ShowOverrideGraphColoursSettingsCommandHandler()
        {
            var overrideGraphColoursSettingsDialogViewModel =
                Mvx.Resolve<OverrideGraphColoursSettingsDialogViewModel>();

            // The dialog gets the live report and reports back through
            // NotifyOverrideGraphColoursSettingUpdated, which redraws, notifies linked reports and
            // dispatches the new colours.
            overrideGraphColoursSettingsDialogViewModel.DepthReport = DepthReport;
            overrideGraphColoursSettingsDialogViewModel.ApplyCallback =
                NotifyOverrideGraphColoursSettingUpdated;
            ShowDialog(overrideGraphColoursSettingsDialogViewModel);
        }

        private void NotifyOverrideGraphColoursSettingUpdated(
            OverrideGraphColorsSettings obj
        )
        {
            RefreshGraphDisplay();
            NotifySeriesVisibilityChanged(SelectedSeries);
            Dispatch(
                new UpdateOverrideGraphColoursSettingsForReportMessage(ProjectId, InstanceId, obj)
            );
        }

        public bool CanOverrideGraphColours =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.OverrideGraphColors,
                DepthReport
            );

        public bool OverrideGraphColours
        {
            get => (DepthReport?.OverrideGraphColours ?? false) && CanOverrideGraphColours;
            set
            {
                if (DepthReport != null && DepthReport.OverrideGraphColours != value)
                {
                    DepthReport.OverrideGraphColours = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RefreshGraphDisplay();
                }
            }
        }

        public bool CanShowVerticalLines =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.RangeLines,
                DepthReport
            );

        public bool ShowVerticalLines
        {
            get => (DepthReport?.ShowVerticalLines ?? false) && CanShowVerticalLines;
            set
            {
                // Guarded by DisplayModel rather than DepthReport. Only this flag and
                // AreSettingsWithOptionsActive are raised, not a full RefreshGraphDisplay.
                if (DisplayModel != null && DepthReport.ShowVerticalLines != value)
                {
                    DepthReport.ShowVerticalLines = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RaisePropertyChanged(() => ShowVerticalLines);

                    RaisePropertyChanged(() => AreSettingsWithOptionsActive);
                }
            }
        }

        public bool CanShowRangeHeatmap =>
            GraphTypeMap.AllowsSetting(
                SelectedGraphType,
                ReportSettingType.RangeColorBar,
                DepthReport
            );

        public bool ShowRangeHeatmap
        {
            get => (DepthReport?.ShowRangeHeatmap ?? false) && CanShowRangeHeatmap;
            set
            {
                // Guarded like ShowVerticalLines; only this property is raised after the dispatch.
                if (DisplayModel != null && DepthReport.ShowRangeHeatmap != value)
                {
                    DepthReport.ShowRangeHeatmap = value;
                    Dispatch(
                        new ChangeSettingsForReportMessage(ProjectId, InstanceId, DisplayModel)
                    );
                    RaisePropertyChanged(() => ShowRangeHeatmap);
                }
            }
        }

        /// <summary>
        /// Ten default categories built over the selected series' absolute range and converted for
        /// the multi-slider.
        /// </summary>
        private ObservableCollection<MultiSliderItem> _defualtVerticalLines =>
            SelectedSeries?.Series?.CategorizationSettings.CreateDefaultCategories(SelectedSeries?.Series?.CalculateAbsoluteRange(),10).ToMultiSliderItems();

        /// <summary>
        /// The series' own categories are used when set; otherwise the defaults above are used.
        /// </summary>
        public ObservableCollection<MultiSliderItem> VerticalLineItems =>
            SelectedSeries?.Series?.CategorizationSettings?.Categories?.ToMultiSliderItems() ??
            _defualtVerticalLines;

        public void ChangeCategorizationSettings(
            string dataName,
            CategorizationSettings settings
        )
        {
            // Null settings are ignored. The series is found by original name, ignoring case, and
            // equal settings are skipped, which stops a change from feeding back into itself.
            if (settings == null)
            {
                return;
            }

            var selectableSeries = AllSeries?.FirstOrDefault(x => x.OriginalName.Equals(dataName, StringComparison.OrdinalIgnoreCase));

            if (selectableSeries?.Series != null &&
                selectableSeries.Series.CategorizationSettings?.Equals(settings) != true)
            {
                // A new settings object named after dataName is built from CloneJson of the
                // categories and the chosen palette.
                selectableSeries.Series.CategorizationSettings = new CategorizationSettings(dataName)
                {
                    Categories = settings.Categories.CloneJson(),
                    SelectedColorPalette = settings.SelectedColorPalette
                };

                if (selectableSeries == SelectedSeries)
                {
                    //This is in here to prevent a circular event loop. The change to the settings is
                    //combo driven, but any change to the series triggers the percentage change
                    RefreshGraphDisplay();
                    NotifySeriesVisibilityChanged(SelectedSeries);
                }
            }
        }

        public string DefaultExceptionMessage
        {
            // A multi-line message listing the data checks, one per line.
            get => "There was a problem with the report data." +
                   Environment.NewLine +
                   " Please check the following:" +
                   Environment.NewLine +
                   " - No overlapping values." +
                   Environment.NewLine +
                   " - No duplicate values." +
                   Environment.NewLine +
                   " - Data in correct format." +
                   Environment.NewLine +
                   " - All data present." +
                   Environment.NewLine +
                   " - Data sorted correctly.";
        }

        public void ResetTitle()
        {
            // The title is rebuilt from the current model and assigned only when it differs, so no
            // PropertyChanged is raised for the same text.
            if (_model != null)
            {
                var title = GetTitle(_model);

                if (Title != title)
                {
                    Title = GetTitle(_model);
                }
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string ReportName
        {
            // These pass through from _model and are null when there is no model.
            get { return _model?.ReportName; }
        }

        public string AliasName
        {
            get { return _model?.AliasName; }
        }

        public int? SensorType
        {
            get { return _model?.SensorType; }
        }

        public double? Interval
        {
            get { return _model?.Interval; }
        }

        public string SensorTitle
        {
            get { return _model?.File?.SensorTitle; }
        }

        public string ReportDescription
        {
            get { return _reportDescription; }
            set
            {
                _reportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        public BoreholeReportModel Model
        {
            get { return _model; }
            // Null and the instance already held are ignored, so a model cannot be cleared here.
            set
            {
                if (ReferenceEquals(_model, value))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                _model = value;
                // The interval is dispatched only when the model has one.
                if (_model?.Interval != null)
                {
                    Dispatch(
                        new ChangeIntervalForReportMessage(
                            InstanceId,
                            _model.Interval.Value
                        )
                    );
                }

                _modelLastUpdated = DateTime.Now;
                RaisePropertyChanged(() => Model);

                // The ids, key, retrieval request and export permission are all set before Update
                // runs, because Update uses them to start or check the download.
                if (_model != null)
                {
                    Title = GetTitle(_model);
                    ProjectId = _model.ProjectId;
                    BoreholeId = _model.BoreholeId;
                    FileId = _model.UniqueId;
                    FileKey = _model.AsFileKey;
                    RetrievalRequest = _model.AsRetrievalRequest();
                    UserCanExportReport = _model.CanBeExported;
                    Update(_store.State);
                }
            }
        }

        /// <summary>
        /// The sensor title is prefixed unless the alias already contains it, and the interval is
        /// appended in brackets unless already present. For example, alias "Iron", sensor "XRF" and
        /// interval "1m" give "XRF Iron [1m]". An alias "XRF Iron" gets no second prefix.
        /// </summary>
        public static string GetTitle(BoreholeReportModel model)
        {
            var str = model.AliasName;

            if (!str.Contains(model.File.SensorTitle))
            {
                str = model.File.SensorTitle + " " + str;
            }

            var intervalTitle = model.IntervalTitle;

            if (intervalTitle != null && !str.Contains(intervalTitle))
            {
                intervalTitle = intervalTitle == null ? "" : " [" + intervalTitle + "]";
                str += intervalTitle;
            }

            return str;
        }

        /// <summary>
        /// Stores the report text for LoadImportedReport. Update uses the imported path only when
        /// IsImportedReport is true, which this method does not set.
        /// </summary>
        public virtual void InitWithData(ImportedReport importedReport, string data)
        {
            ImportedReport = importedReport;
            Title = importedReport.Name;
            ReportDescription = importedReport.Description;
            _setData = data;
            RaisePropertyChanged(() => HasProjectView);
        }

        /// <summary>
        /// Stops the delay timer and allows zooming again.
        /// </summary>
        private void Callback(object sender, EventArgs eventArgs)
        {
            _delayRenderingTimer.Stop();
            CanZoom = true;
        }

        /// <summary>
        /// async void override of the component's update hook. The flag is reset first, so each
        /// update runs UpdateDepths once, from DepthReportChanged or as a fallback below.
        /// </summary>
        protected override async void Update(AppState state)
        {
            updateDepthsCalled = false;
            // A report whose depths are set up (DataLoaded) keeps its state and visible window on
            // later updates, as UpdateDepths then returns at once.
            if (!DataLoaded)
            {
                IsLoading = true;
                ErrorMessage = null;
                CanZoom = false;
            }
            var projectState = AppStateSelectors.GetProject(state, _projectId);

            if (IsImportedReport)
            {
                try
                {
                    // The imported data set by InitWithData is used when present; otherwise the
                    // file at the report's path is read, and a file that cannot be read shows its
                    // error.
                    DepthReport = await LoadImportedReport();
                    if (!updateDepthsCalled)
                    {
                        // Only needed when the DepthReport assignment did not lead to it; the flag
                        // tells whether it already ran.
                        UpdateDepths();
                    }

                    RaisePropertyChanged(() => DepthReport);
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
            else
            {
                try
                {
                    // A server report's file is downloaded once (LoadReport); once the download
                    // has finished, the report is read from it, and a failed download shows its
                    // error.
                    var status = default(ReportFileStatus);
                    if (_mustRequestDepthReport)
                    {
                        _mustRequestDepthReport = false;
                        LoadReport();
                    }
                    else if (DepthReport == null && (AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId)?.Reports.DownloadStatuses?.TryGetValue(FileKey.FileId, out status) ?? false))
                    {
                        ErrorMessage = status.ErrorMessage;
                        if (status.Downloaded && !status.Downloading && status.Exception == null)
                        {
                            DepthReport = await _reportRetriever.ReportForBorehole(RetrievalRequest);
                        }
                    }

                    // Runs on every update, whether or not a report arrived, so the subclass can
                    // react to state changes.
                    DepthReportChanged(state, UpdateDepths);
                    if (!updateDepthsCalled)
                    {
                        UpdateDepths();
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
        }

        bool updateDepthsCalled = false;
        /// <summary>
        /// async void, so Update does not wait for it. It sets the flag at once, so a second call
        /// in the same update is not needed.
        /// </summary>
        async void UpdateDepths()
        {
            updateDepthsCalled = true;
            if (DataLoaded)
            {
                return;
            }
            // The model's interval is used only when there are intervals and the model is not an
            // elevation report; otherwise, or when the model has no interval, the first series
            // that has a depth interval supplies it.
            var reportIntervalFromModel = Intervals == null || Model.IntervalIsElevation
                ? (int?) null
                : (int?) Model.Interval;

            // Only a positive workspace depth counts as a user choice. For example, 0 or no
            // workspace gives null.
            var workspaceDepth = AppStateSelectors.GetProject(_store.State, _projectId)?.SelectedWorkspace?.Depth;
            var userSelectedDepth = workspaceDepth.HasValue &&
                                    workspaceDepth > 0
                ? (int?) workspaceDepth
                : null;

            // The interval currently shown by the selected series is passed on, so the report can
            // keep it.
            var previousDepth = SelectedSeries?.Series?.DepthInterval;
            if (!reportIntervalFromModel.HasValue)
            {
                var firstSeries = DepthReport?.Series?.FirstOrDefault(x => x.DepthInterval.HasValue);

                if (firstSeries != null)
                {
                    reportIntervalFromModel = firstSeries.DepthInterval;
                }
            }

            // Without a model, or for elevation-based models, the depth set-up is skipped and the
            // report is marked loaded at once.
            if (Model == null || Model.IntervalIsElevation)
            {
                DataLoaded = true;
                HasResults = true;
                IsLoading = false;
                return;
            }

            DepthReport?.SetDepthsToLoad(
                reportIntervalFromModel,
                previousDepth,
                userSelectedDepth
            );

            // Without a report (its download has not finished) there are no depths to set up.
            if (DepthReport == null)
            {
                return;
            }

            // Each series computes its range before the limits below read ReportFromDepth and
            // ReportToDepth.
            foreach (var series in DepthReport.Series)
            {
                series.CalculateRange();
            }

            // The span covers every series. For example, series spanning 10–50 and 5–40 give 5–50.
            DepthRange = new ReportRange(DepthReport.Series.Min(x => x.ReportFromDepth), DepthReport.Series.Max(x => x.ReportToDepth));
            var range = DepthRange;

            StartDepth = range.From;
            EndDepth = range.To;

            // An empty span returns before DataLoaded is set, so the next Update tries again.
            if (StartDepth.Equals(EndDepth))
            {
                return;
            }

            _minDepth = StartDepth;
            _maxDepth = EndDepth;

            if ((_visibleStartDepth.Equals(0) && _visibleEndDepth.Equals(0)) ||
                _visibleStartDepth.Equals(VisibleStartDepth) &&
                _visibleEndDepth.Equals(VisibleEndDepth))
            {
                _visibleStartDepth = StartDepth;
                _visibleEndDepth = EndDepth;
            }

            // The window never starts after the first depth. For example, a window start of 12
            // with StartDepth 5 gives From = 5.
            var startBreak = Math.Min(_visibleStartDepth, StartDepth);
            VisibleRange = new ReportRange
            {
                From = startBreak,
                To = _visibleEndDepth
            };
            // Set last, so later updates skip this method and keep the user's window.
            DataLoaded = true;
            HasResults = true;
        }

        async Task<DefaultDepthReport> LoadImportedReport()
        {
            // Data from InitWithData is used when present; otherwise the file at the imported
            // report's path is read as text. The report type decides how the text is parsed.
            var dataToProcess = string.IsNullOrEmpty(_setData)
                ? await new Mitatix.App.Common.Services.Caching.FileOnDisk(_fileStore, ImportedReport.Path).ReadAsString()
                : _setData;

            return _reportRetriever.ReportForData(dataToProcess, ImportedReport.Type);
        }

        void LoadReport()
        {
            // The retry command is created once and runs this same method again.
            if (RetryCommand == null)
            {
                RetryCommand = new MvxCommand(() =>
                {
                    LoadReport();
                });
            }
            // The loading state is reset before scheduling, so a retry clears the old error.
            IsLoading = true;
            HasResults = false;
            ErrorMessage = null;
            var job = new DownloadReportJob(_csvReportRetriever, FileKey)
            {
                JobPriority = JobPriority.Normal
            };
            // The job is announced for the borehole first, then scheduled. Its completion message
            // is built from the finished job, and the later Update reads the resulting download
            // status.
            var message = new ScheduleJobMessage(job, doneJob => new DownloadReportCompleted(BoreholeId, doneJob));
            Dispatch(new DownloadReportStarted(BoreholeId, job));
            Dispatch(message);
        }

        public ICommand RemoveCommand
        {
            get
            {
                return new MvxCommand(Remove);
            }
        }

        public void Remove()
        {
            // Asks the current container, if one exists, to drop this report.
            BoreholeItemsContainerViewModel.GetCurrent()?.RemoveItem(this);
        }

        public ICommand ExportCommand
        {
            get
            {
                return new MvxCommand(Export);
            }
        }

        void Export()
        {
            // Does nothing while export is not allowed, a load is running or an error is shown.
            if (!CanBeExported)
            {
                return;
            }

            // A model means a server report and an imported report means a local one. Any failure
            // becomes the error message shown on the tile.
            try
            {
                if (Model != null)
                {
                    ExportSharedReport();
                }
                else if (ImportedReport != null)
                {
                    ExportImportedReport();
                }
                else
                {
                    ErrorMessage = "Unable to export the report.";
                }
            }
            catch (Exception exc)
            {
                ErrorMessage = $"Failed to export report: {exc.Message}";
            }
        }

        private void ExportImportedReport()
        {
            var exportVM = Mvx.Resolve<ReportExportViewModel>();

            // The subject is the report name followed by the manual-import sensor name.
            exportVM.Subject = ImportedReport.Name + " - " + Sensor.ManualImport.ToString();
            exportVM.Setup(
                ImportedReport.ProjectId,
                () => { _reportExporter.ExportImportedReport(ImportedReport, MineralLegend()); },
                async () =>
                {
                    var project = AppStateSelectors.GetProject(_store.State, _projectId);
                    if (project == null)
                    {
                        return;
                    }

                    var importedReports = new List<ImportedReport>();
                    foreach (var borehole in project.Boreholes.Values)
                    {
                        var boreholeImportedReports = borehole.Reports?.ImportedReports;
                        if (boreholeImportedReports != null)
                        {
                            importedReports.AddRange(
                                boreholeImportedReports.Where(x => x.Name == ImportedReport.Name)
                            );
                        }
                    }

                    await _reportExporter.ExportImportedReports(importedReports, MineralLegend());
                },
                null
            );

            ShowDialog(exportVM);
        }

        void ExportSharedReport()
        {
            var exportVM = Mvx.Resolve<ReportExportViewModel>();
            exportVM.Subject = Model.ReportSensorName;
            // Three actions are given to the dialog: export this borehole's report, export the
            // project's reports of the same sensor, file type and interval through a formatter
            // pipeline, and request a report generated on the server.
            exportVM.Setup(
                Model.ProjectId,
                () =>
                {
                    var parameters = new ReportExportRequestParams(
                        Model.BoreholeId,
                        (Sensor)Model.SensorType,
                        Model.AliasName,
                        Model.AsFileKey
                    )
                    {
                        LegendItems = MineralLegend(),
                        IntervalName = Model.IntervalTitle
                    };
                    _reportExporter.Export(parameters);
                },
                () =>
                {
                    // The formatters are registered in order: line endings are normalised, then
                    // nulls become empty strings.
                    var formatters = new ReportFormatterPipeLine();
                    formatters.RegisterFormatter(new LineEndingNormalizerFormatter(null));
                    formatters.RegisterFormatter(new NullToEmptyStringReportFormatter(true));

                    return _reportExporter.Export(
                        Model.ProjectId,
                        (Sensor)Model.File.SensorId,
                        Model.File.FileTypeId.ToString(),
                        Model.IntervalTitle,
                        formatters,
                        MineralLegend()
                    );
                },
                () =>
                {
                    // The dispatched action reports back through the callback. A failure is kept,
                    // and success shows a message box that the report will arrive by email.
                    var failure = default(Exception);
                    var done = default(bool);

                    Dispatch(new GenerateProjectReportAction(Model.ProjectId, Model.File.FileTypeId.ToString(), Model.IntervalTitle, (Sensor)Model.File.SensorId, exc =>
                    {
                        if (exc != null)
                        {
                            failure = exc;
                        }
                        else
                        {
                            var dialogVM = new ConfirmDialogViewModel();
                            dialogVM.ConfigureAsMessageBox(
                                "Export " + Model.ReportName,
                                "The report is being generated and can take a few minutes. \n\nYou will receive an email with the link once it is ready.",
                                new DialogConfiguration {AcceptText = "OK", ShowReject = false}
                            );
                            ShowDialog(dialogVM);
                        }
                        done = true;
                    }));

                    // The returned task polls the done flag every 500 ms and finishes only after
                    // the callback has run. It rethrows a captured failure so the dialog's caller
                    // sees it.
                    return Task.Run(async () =>
                    {
                        while (!done)
                        {
                            await Task.Delay(500);
                        }

                        if (failure != null)
                        {
                            throw failure;
                        }
                    });
                }
            );

            ShowDialog(exportVM);
        }
    }
}
