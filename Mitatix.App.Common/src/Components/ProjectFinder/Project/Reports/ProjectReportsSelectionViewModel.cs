/*
 * Keeps the reports a user can pick for the current project in step with the Redux store and with
 * the project's selected workspace. Update runs on store changes. It waits until the project's
 * reports are downloaded. Then, when the workspace selection changes, it rebuilds Reports from
 * imported reports, product reports grouped by sensor and boundary annotation groups, rebuilds the
 * background report choices and restores the workspace's saved selection. Each
 * ReportSelectionModel gets ChangeSelection as its selection callback, which moves models between
 * Reports and VisibleReports and dispatches workspace messages. The _initialReportSelected flag
 * keeps a workspace restore, which sends nothing, apart from user changes, which are dispatched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Factories;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports.Models;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    /// <summary>
    /// View model for the report picker. Reports holds the models that can still be chosen, and
    /// VisibleReports holds the chosen ones in display Order. A model sits in only one of the two
    /// at a time.
    /// </summary>
    public class ProjectReportsSelectionViewModel : MvxComponent<AppState>
    {
        #region Delegates

        /// <summary>
        /// Host callback raised by ChangeSelection after a model has been added to VisibleReports.
        /// </summary>
        private Action<ReportSelectionModel> _reportSelected;

        public Action<ReportSelectionModel> ReportSelected
        {
            get => _reportSelected;
            set
            {
                // Every delegate setter below compares with Equals first, so assigning the same
                // delegate again raises no PropertyChanged.
                if (Equals(_reportSelected, value)) return;

                _reportSelected = value;
                RaisePropertyChanged(nameof(ReportSelected));
            }
        }

        /// <summary>
        /// Host callback raised by ChangeSelection after a model has left VisibleReports and gone
        /// back to Reports.
        /// </summary>
        private Action<ReportSelectionModel> _reportUnselected;

        public Action<ReportSelectionModel> ReportUnselected
        {
            get => _reportUnselected;
            set
            {
                if (Equals(_reportUnselected, value)) return;

                _reportUnselected = value;
                RaisePropertyChanged(nameof(ReportUnselected));
            }
        }

        /// <summary>
        /// Raised from LimitChanged when a model reports that its range limits changed.
        /// </summary>
        private Action<ReportSelectionModel> _reportRangeChanged;

        public Action<ReportSelectionModel> ReportRangeChanged
        {
            get => _reportRangeChanged;
            set
            {
                if (Equals(_reportRangeChanged, value))
                {
                    return;
                }

                _reportRangeChanged = value;
                RaisePropertyChanged(nameof(ReportRangeChanged));
            }
        }

        /// <summary>
        /// Raised from SelectedGraphTypeChangedHandler, which every model receives as its graph
        /// type callback.
        /// </summary>
        private Action<ReportSelectionModel> _selectedGraphTypeChanged;

        public Action<ReportSelectionModel> SelectedGraphTypeChanged
        {
            get => _selectedGraphTypeChanged;
            set
            {
                if (Equals(_selectedGraphTypeChanged, value)) return;

                _selectedGraphTypeChanged = value;
                RaisePropertyChanged(nameof(SelectedGraphTypeChanged));
            }
        }

        /// <summary>
        /// Callback typed for a background report config. Setting SelectedBackgroundReport
        /// dispatches store messages but does not invoke it.
        /// </summary>
        private Action<SelectableCrossReportConfig> _backgroundReportChanged;

        public Action<SelectableCrossReportConfig> BackgroundReportChanged

        {
            get => _backgroundReportChanged;
            set
            {
                if (Equals(_backgroundReportChanged, value)) return;

                _backgroundReportChanged = value;
                RaisePropertyChanged(nameof(BackgroundReportChanged));
            }
        }

        /// <summary>
        /// Raised by ChangeReportOrder once the Order values of VisibleReports have been
        /// renumbered.
        /// </summary>
        private Action _reportOrderChanged;

        public Action ReportOrderChanged
        {
            get => _reportOrderChanged;
            set
            {
                if (Equals(_reportOrderChanged, value)) return;

                _reportOrderChanged = value;
                RaisePropertyChanged(nameof(ReportOrderChanged));
            }
        }

        #endregion

        #region Report Filter

        /// <summary>
        /// Backing field for ReportFilter. Filtering itself is left to whoever handles
        /// FilterChanged.
        /// </summary>
        private string _filter;

        public string ReportFilter
        {
            get => _filter;
            set
            {
                // The ordinal comparison means a change of letter case counts as a change and
                // fires FilterChanged.
                if (string.Equals(_filter, value, StringComparison.Ordinal)) return;
                _filter = value;
                RaisePropertyChanged(nameof(ReportFilter));
                // Invoked only after PropertyChanged, so a handler already reads the new
                // ReportFilter value.
                FilterChanged?.Invoke();
            }
        }

        #endregion

        private Action _filterChanged;

        public Action FilterChanged
        {
            get => _filterChanged;
            set
            {
                if (Equals(_filterChanged, value))
                {
                    return;
                }
                _filterChanged = value;
                RaisePropertyChanged(nameof(FilterChanged));
            }
        }

        #region Reports

        /// <summary>
        /// Loader view model, set once in the constructor.
        /// </summary>
        private LoaderViewModel _loaderViewModel;
        public LoaderViewModel Loader
        {
            get => _loaderViewModel;
            set
            {
                if (Equals(_loaderViewModel, value))
                {
                    return;
                }
                _loaderViewModel = value;
                RaisePropertyChanged(nameof(Loader));
            }
        }

        /// <summary>
        /// Chosen reports. ChangeSelection appends to this collection, and Order values run from 1
        /// to Count.
        /// </summary>
        public ObservableCollection<ReportSelectionModel> VisibleReports { get; } = new ObservableCollection<ReportSelectionModel>();
        /// <summary>
        /// Reports that can still be chosen. Update rebuilds this collection when the selected
        /// workspace changes.
        /// </summary>
        public ObservableCollection<ReportSelectionModel> Reports { get; } = new ObservableCollection<ReportSelectionModel>();

        #endregion


        /// <summary>
        /// The store is passed to the base component, which calls Update with the app state.
        /// </summary>
        public ProjectReportsSelectionViewModel(IStore<AppState> store) : base(store)
        {
            Loader = new LoaderViewModel();
        }

        #region DefaultBoreholeId

        /// <summary>
        /// Plain bindable value. Nothing in this class reads it.
        /// </summary>
        private string _defaultBoreholeId;

        public string DefaultBoreholeId
        {
            get => _defaultBoreholeId;
            set
            {
                if (string.Equals(_defaultBoreholeId, value, StringComparison.Ordinal)) return;
                _defaultBoreholeId = value;
                RaisePropertyChanged(nameof(DefaultBoreholeId));
            }
        }

        #endregion

        /// <summary>
        /// Latch set the first time the project's reports are downloaded. Once it is true, Update
        /// no longer returns early while waiting for the download.
        /// </summary>
        private bool _downloadingReports;
        private bool _reportsLoaded;

        /// <summary>
        /// True while the project's reports are being fetched and are not yet downloaded. Update
        /// sets it only until _reportsLoaded latches.
        /// </summary>
        public bool DownloadingReports
        {
            get => _downloadingReports;
            set
            {
                if (_downloadingReports == value)
                {
                    return;
                }

                _downloadingReports = value;
                RaisePropertyChanged(nameof(DownloadingReports));
            }
        }

        /// <summary>
        /// Project id taken from navigation state on each Update and used in every dispatched
        /// workspace message.
        /// </summary>
        private string _projectId;
        /// <summary>
        /// The background report currently chosen. _noneCrossReportConfig stands for no background.
        /// </summary>
        private SelectableCrossReportConfig _backgroundReport;
        /// <summary>
        /// The workspace that Reports was last built for. It is compared by reference to detect a
        /// different workspace.
        /// </summary>
        private WorkspaceDTO _selectedWorkspace;

        /// <summary>
        /// Store callback. It returns early without a project id and, until the first download,
        /// does nothing beyond reporting DownloadingReports. After that it rebuilds only when the
        /// workspace selection has changed, then makes sure the saved selection has been applied
        /// once.
        /// </summary>
        protected override void Update(AppState state)
        {
            var settings = state.SettingsState;
            _projectId = state.NavigationState.ProjectId;
            if (string.IsNullOrEmpty(_projectId))
            {
                return;
            }

            var project = state.GetProject(_projectId);

            if (!_reportsLoaded)
            {
                // Example: while fetching and not downloaded this is true. When the download
                // finishes it becomes false, and the latch below is set in the same call.
                DownloadingReports = project.ProjectReportStatus.IsFetching && !project.ProjectReportStatus.Downloaded();
                if (!project.ProjectReportStatus.Downloaded())
                {
                    return;
                }

                _reportsLoaded = true;
            }

            // The block below runs only when DidChange returns true for project.WorkspacesChanged
            // under this key. Background choices are rebuilt even if the workspace object itself
            // is unchanged.
            if (DidChange(project.WorkspacesChanged,"WorkspaceSelection"))
            {
                // Reports are rebuilt only for a different workspace object. A change within the
                // same workspace only refreshes the background list and the saved ranges.
                if (_selectedWorkspace != project.SelectedWorkspace)
                {
                    // Cleared before deselecting, so ChangeSelection sends no remove messages for
                    // the old workspace's reports and SelectWorkspaceReports will run again for
                    // the new one.
                    _initialReportSelected = false;
                    // A copy is iterated because ChangeSelection, when it runs for a deselected
                    // model, removes that model from VisibleReports.
                    foreach (var report in VisibleReports.ToList())
                    {
                        report.IsSelected = false;
                    }

                    // Deselected models have just been moved back into Reports, so clearing here
                    // drops them along with everything else.
                    Reports.Clear();
                    var boreholes = project.Boreholes;
                    // Imported reports from every borehole are collected. Boreholes may be null,
                    // which AddImportedReports treats as empty.
                    var reports = boreholes?.SelectMany(x => x.Value.Reports.ImportedReports);
                    AddImportedReports(reports, settings);
                    // A missing product dictionary is treated as empty, so no product reports are
                    // added.
                    var dictionary = project.ProjectReportStatus.ProductDictionary ?? new Dictionary<string, ProjectReportProducts>();
                    _selectedWorkspace = project.SelectedWorkspace;

                    foreach (var reportProductKV in dictionary)
                    {
                        var reportProducts = reportProductKV.Value;
                        var baseName = reportProducts.Name;

                        // Maps each sensor to the names of the intervals it has data for.
                        var boreholeSensors =
                            new Dictionary<Sensor, List<string>>();

                        // Example: interval "0.5" with sensors A and B, and interval "1.0" with
                        // sensor A, gives A → ["0.5","1.0"] and B → ["0.5"]. Distinct keeps one
                        // interval name per sensor even if that interval lists the sensor twice.
                        foreach (var intervalWithInfo in reportProducts.Intervals)
                        {
                            var sensors = intervalWithInfo.Value.Select(x => x.SensorId).Distinct();
                            foreach (var sensor in sensors)
                            {
                                if (boreholeSensors.ContainsKey(sensor))
                                {
                                    boreholeSensors[sensor].Add(intervalWithInfo.Key);
                                    continue;
                                }

                                var intervals = new List<string>();
                                intervals.Add(intervalWithInfo.Key);
                                boreholeSensors.Add(sensor, intervals);
                            }

                            var info = intervalWithInfo.Value.First();
                        }

                        // One model is made for each sensor of the product, with that sensor's
                        // interval names.
                        foreach (var reportCombination in boreholeSensors)
                        {
                            var name = GetNonDuplicateName(baseName, 1);
                            var model = new ReportSelectionModel(
                                new ReportSelectionModelOptions
                                {
                                    ReportName = baseName,
                                    ProductId = reportProductKV.Key,
                                    ReportType = reportProducts.ReportType,
                                    Sensor = reportCombination.Key,
                                    Intervals = reportCombination.Value,
                                    Settings = settings,
                                },
                                ChangeSelection,
                                LimitChanged,
                                SelectedGraphTypeChangedHandler);


                            // A fresh id is given first. It is replaced below if a saved workspace
                            // graph claims this model.
                            model.UniqueId = Guid.NewGuid().ToString();
                            // The name is made unique against both Reports and VisibleReports
                            // before the model is added.
                            model.Name = GetNonDuplicateName(model.Name);
                            Reports.Add(model);
                            // Saved graphs for the same product key and sensor. Graphs may be
                            // missing or the workspace null, and both cases become an empty
                            // sequence.
                            var wsReport = _selectedWorkspace?.Graphs?
                                .Where(x => x.FileTypeId == reportProductKV.Key && x.Sensor == reportCombination.Key);
                            if (wsReport == null)
                            {
                                wsReport = Enumerable.Empty<WorkspaceReport>();
                            }

                            var report = wsReport.FirstOrDefault();

                            if (report != null)
                            {
                                // A saved graph without its own title, or titled with the product
                                // name, is taken to be this model, so the model adopts its
                                // UniqueId. A graph with a custom title gets a separate model
                                // instead, and the generic model keeps its new Guid.
                                if (report.Title == null || report.Title == baseName)
                                {
                                    model.UniqueId = report?.UniqueId ?? model.UniqueId;
                                }
                                else
                                {
                                    model = new ReportSelectionModel(
                                        new ReportSelectionModelOptions
                                        {
                                            ReportName = report?.Title ?? baseName,
                                            ProductId = reportProductKV.Key,
                                            ReportType = reportProducts.ReportType,
                                            Sensor = reportCombination.Key,
                                            Intervals = reportCombination.Value,
                                            Settings = settings,
                                        },
                                        ChangeSelection,
                                        LimitChanged,
                                        SelectedGraphTypeChangedHandler);
                                    model.UniqueId = report?.UniqueId ?? Guid.NewGuid().ToString();
                                    model.Name = GetNonDuplicateName(model.Name);
                                    Reports.Add(model);
                                }

                                // Every further saved graph for the same product and sensor gets
                                // its own model, using its title and UniqueId. A product and
                                // sensor can therefore appear several times in the list.
                                foreach (var r in wsReport)
                                {
                                    if (r == report)
                                    {
                                        continue;
                                    }
                                    var newModel = new ReportSelectionModel(
                                        new ReportSelectionModelOptions
                                        {
                                            ReportName = r?.Title ?? baseName,
                                            ProductId = reportProductKV.Key,
                                            ReportType = reportProducts.ReportType,
                                            Sensor = reportCombination.Key,
                                            Intervals = reportCombination.Value,
                                            Settings = settings,
                                        },
                                        ChangeSelection,
                                        LimitChanged,
                                        SelectedGraphTypeChangedHandler);
                                    newModel.UniqueId = r?.UniqueId ?? Guid.NewGuid().ToString();
                                    newModel.Name = GetNonDuplicateName(newModel.Name);
                                    Reports.Add(newModel);
                                }
                            }
                        }
                    }

                    // Boundary annotation groups are added only when the project has annotation
                    // state.
                    if (state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                    {
                        var projectAnnotationStates = state.AnnotationState.ProjectAnnotationStates[_projectId];
                        AddBoundaryDataReports(projectAnnotationStates, settings);
                    }
                }

                // Rebuilt on every workspace change signal. Models already in VisibleReports are
                // not in Reports at this point, so they are not offered.
                AvailableBackgroundReports.Clear();
                // The "None" sentinel always comes first so the picker can clear the background.
                AvailableBackgroundReports.Add(_noneCrossReportConfig);
                // Only reports of type None or FingerPrint can be background reports, sorted by
                // title. Annotation groups follow, in their defined order.
                AvailableBackgroundReports.AddRange(Reports.Where(x => x.ReportType == ReportType.None || x.ReportType == ReportType.FingerPrint)
                                                            .Select(x => SelectableCrossReportConfig.ConfigForModel(x)).OrderBy(x => x.Title).ToList());
                if (state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                {
                    foreach (var annotationGroup in state.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions)
                    {
                        AvailableBackgroundReports.Add(
                            new SelectableCrossReportConfig
                            {
                                Title = annotationGroup.Name,
                                ProviderId = annotationGroup._id,
                                ProviderType = BoundaryDataProviders.AnnotationZones,
                                ReportTypeString = "Annotation"
                            });
                    }
                }

                // The backing field is set directly, not through SelectedBackgroundReport, so
                // restoring the workspace's background dispatches no Show or Remove messages. Only
                // property change notifications are raised.
                if (_selectedWorkspace?.CrossReport == null)
                {
                    _backgroundReport = _noneCrossReportConfig;
                }
                else if (_backgroundReport == null || !_backgroundReport.IsSame(_selectedWorkspace.CrossReport))
                {
                    // A saved cross report that matches nothing in the list falls back to "None".
                    _backgroundReport = AvailableBackgroundReports.FirstOrDefault(x => x.IsSame(_selectedWorkspace.CrossReport)) ?? _noneCrossReportConfig;
                }

                RaisePropertyChanged(() => AvailableBackgroundReports);
                RaisePropertyChanged(() => SelectedBackgroundReport);
                // Runs after the list and the background are settled, so saved selections and
                // ranges are applied to the rebuilt models.
                HandleWorkspaceChanged(_selectedWorkspace);
            }

            if (_reportsLoaded)
            {
                // Usually a no-op, because SelectWorkspaceReports sets the flag. It matters when
                // the rebuild block did not run.
                SelectInitialReport();
            }
        }

        private List<SelectableCrossReportConfig> _availableBackgroundReports = new List<SelectableCrossReportConfig>();

        public List<ProjectReportsSelectionViewModel.SelectableCrossReportConfig> AvailableBackgroundReports
        {
            get => _availableBackgroundReports;
            set
            {
                if (Equals(_availableBackgroundReports, value)) return;

                _availableBackgroundReports = value;
                RaisePropertyChanged(nameof(AvailableBackgroundReports));
            }
        }

        /// <summary>
        /// Picker binding. The setter compares by reference and turns each real change into a store
        /// message.
        /// </summary>
        public ProjectReportsSelectionViewModel.SelectableCrossReportConfig SelectedBackgroundReport
        {
            get => _backgroundReport;
            set
            {
                if (_backgroundReport == value)
                    return;

                _backgroundReport = value;
                RaisePropertyChanged(nameof(SelectedBackgroundReport));

                // Choosing null or the sentinel removes any cross report. Any other config is
                // shown for the current project.
                if (_backgroundReport == null || _backgroundReport == _noneCrossReportConfig)
                {
                    Dispatch(new RemoveCrossReportMessage(null, null));
                }
                else
                {
                    Dispatch(new ShowCrossReportMessage(_projectId, _backgroundReport));
                }
            }
        }

        /// <summary>
        /// Sentinel compared by reference only. Its title is display text.
        /// </summary>
        private readonly SelectableCrossReportConfig _noneCrossReportConfig = new SelectableCrossReportConfig
        {
            Title = "-------  None  --------",
            ReportTypeString = "Action"
        };

        /// <summary>
        /// Applies the workspace's saved selection, then gives each visible report its saved series
        /// and range. A report that has no saved series, or whose series has no range, has
        /// ConstrainedRange cleared.
        /// </summary>
        private void HandleWorkspaceChanged(WorkspaceDTO selectedWorkspace)
        {
            SelectWorkspaceReports();

            foreach (var selectionModel in VisibleReports)
            {
                var wsReport = selectedWorkspace?.Graphs?.FirstOrDefault(x => x.UniqueId == selectionModel.UniqueId);

                // InitialSeries is set even when the series has no range, so only the range is
                // cleared in that case.
                if (wsReport?.SelectedSeries is string selectedSeries)
                {
                    selectionModel.InitialSeries = selectedSeries;

                    var series = selectedWorkspace.GetSeriesOrNull(selectedSeries);
                    if (series?.Range != null)
                    {
                        // The range is copied into a new ReportRange rather than shared with the
                        // workspace series.
                        selectionModel.ConstrainedRange = new ReportRange()
                        {
                            From = series.Range.From,
                            To = series.Range.To,
                            IsExcluded = series.Range.IsExcluded,
                        };
                        selectionModel.WorkspaceSeries = series;
                        continue;
                    }
                }

                selectionModel.ConstrainedRange = null;
            }
        }

        /// <summary>
        /// Returns name unchanged if neither list uses it, otherwise the first free "name_N"
        /// counting from count. Example: if "Gamma" and "Gamma_1" are taken, the calls go count 1 →
        /// 2 and return "Gamma_2".
        /// </summary>
        private string GetNonDuplicateName(string name, int count = 1)
        {
            if (!Reports.Any(x => x.Name == name) &&
                !VisibleReports.Any(x => x.Name == name))
            {
                return name;
            }
            else if (!Reports.Any(x => x.Name == $"{name}_{count}") &&
                     !VisibleReports.Any(x => x.Name == $"{name}_{count}"))
            {
                return $"{name}_{count}";
            }
            else
            {
                return GetNonDuplicateName(name, count + 1);
            }
        }

        /// <summary>
        /// False while a workspace's saved selection is still to be applied. While it is false,
        /// ChangeSelection only moves models and sends no messages.
        /// </summary>
        private bool _initialReportSelected;

        /// <summary>
        /// Restores which reports are chosen from the selected workspace, at most once per
        /// workspace. Each lookup searches Reports only, so a model already moved to VisibleReports
        /// is not matched again.
        /// </summary>
        private void SelectWorkspaceReports()
        {
            if (_initialReportSelected)
            {
                return;
            }

            // Nothing happens before the first download, and the flag stays false so a later call
            // can try again.
            if (_reportsLoaded)
            {
                foreach (var report in VisibleReports.ToList())
                {
                    report.IsSelected = false;
                }
                // Without a workspace it returns with the flag still false. SelectInitialReport
                // sets the flag afterwards.
                if (_selectedWorkspace == null)
                {
                    return;
                }
                foreach (var coreLog in _selectedWorkspace.CoreLogs)
                {
                    // Core logs are matched by model name, ignoring case.
                    var model =
                        Reports.FirstOrDefault(x => x.Name.Equals(coreLog.CoreLogName, StringComparison.OrdinalIgnoreCase));

                    if (model != null)
                    {
                        model.IsSelected = true;
                    }
                }

                foreach (var boundaryData in _selectedWorkspace.BoundaryDataReports ?? Enumerable.Empty<BoundaryViewConfig>())
                {
                    // Boundary data is matched on ProviderId, which for annotation groups equals
                    // the model's UniqueId, the group's _id.
                    var model =
                        Reports.FirstOrDefault(x => x.UniqueId.Equals(boundaryData.ProviderId, StringComparison.OrdinalIgnoreCase));
                    if(model != null)
                    {
                        model.IsSelected = true;
                    }
                }
                foreach (var wsReport in _selectedWorkspace.Graphs)
                {
                    var model =
                        Reports.FirstOrDefault(x => x.UniqueId == wsReport.UniqueId);

                    if (model != null)
                    {
                        // The interval is turned into text with any comma changed to a dot. This
                        // matches interval names like "0.5" even where the culture writes "0,5".
                        var intervalName = wsReport.Interval.ToString().Replace(",", ".");

                        // The saved interval is applied only if the model offers it. Otherwise the
                        // model keeps its current interval.
                        if (model.Intervals?.Contains(intervalName) == true)
                        {
                            model.SelectedIntervalName = intervalName;
                        }

                        // Settings are applied before selection, so they are already in place if
                        // selecting triggers ChangeSelection and its add message.
                        InitializeReportSettings(model, wsReport.Settings);
                        model.IsSelected = true;
                    }
                }

                // Imported reports are matched by UniqueId, which AddImportedReports sets to the
                // imported report's name.
                foreach (var importedReportName in _selectedWorkspace.ImportedReports)
                {
                    var model =
                        Reports.FirstOrDefault(x => x.UniqueId == importedReportName);

                    if (model != null)
                    {
                        model.IsSelected = true;
                    }
                }

                _initialReportSelected = true;
            }
        }

        /// <summary>
        /// Restores the saved graph type when the model has any graph types. A saved type the model
        /// does not offer falls back to the first one.
        /// </summary>
        private void InitializeReportSettings(ReportSelectionModel reportSelectionModel, WorkspaceReportSettings workspaceReport)
        {
            if (workspaceReport == null)
            {
                return;
            }

            if (workspaceReport.GraphType.HasValue && reportSelectionModel.GraphTypes != null && reportSelectionModel.GraphTypes.Count > 0)
            {
                reportSelectionModel.SelectedGraphType = reportSelectionModel.GraphTypes.FirstOrDefault(x => x.Type == workspaceReport.GraphType)
                                                         ?? reportSelectionModel.GraphTypes[0];
            }
        }

        /// <summary>
        /// Forwards the range change to the host, then closes the config panel of every visible
        /// report.
        /// </summary>
        private void LimitChanged(ReportSelectionModel reportSelectionModel)
        {
            ReportRangeChanged?.Invoke(reportSelectionModel);
            foreach (var reportSelectionModelToBeClosed in VisibleReports)
            {
                reportSelectionModelToBeClosed.ShowConfig = false;
            }
        }

        private void SelectedGraphTypeChangedHandler(ReportSelectionModel reportSelectionModel)
        {
            SelectedGraphTypeChanged?.Invoke(reportSelectionModel);
        }

        /// <summary>
        /// Makes sure the saved selection has been applied once reports are loaded. It sets the
        /// flag itself because SelectWorkspaceReports leaves it false when no workspace is
        /// selected, and user selections must dispatch from then on.
        /// </summary>
        private void SelectInitialReport()
        {
            if (_initialReportSelected)
            {
                return;
            }

            if (_reportsLoaded)
            {
                SelectWorkspaceReports();
                _initialReportSelected = true;
            }
        }

        /// <summary>
        /// Builds a selected model for the same product, sensor and intervals as the given one,
        /// opening seriesToOpen, with a new id and a name made unique from the source model's name.
        /// </summary>
        public void AddReportForSeries(ReportSelectionModel reportSelectionModel, string seriesToOpen, SettingsState settingsState)
        {
            var model = new ReportSelectionModel(
                new ReportSelectionModelOptions
                {
                    ReportName = reportSelectionModel.OriginalName,
                    ProductId = reportSelectionModel.ProductId,
                    ReportType = reportSelectionModel.ReportType,
                    Sensor = reportSelectionModel.Sensor,
                    Intervals = reportSelectionModel.Intervals,
                    Settings = settingsState,
                },
                ChangeSelection,
                LimitChanged,
                SelectedGraphTypeChangedHandler);

            model.UniqueId = Guid.NewGuid().ToString();
            model.InitialSeries = seriesToOpen;
            model.IsSelected = true;
            model.Name = GetNonDuplicateName(reportSelectionModel.Name);
        }

        /// <summary>
        /// Selection callback given to every model. It closes all config panels first. If the model
        /// is selected and not yet visible, it sends the matching add message and appends the
        /// model. If the model is deselected and visible, it sends the matching remove message and
        /// returns the model to Reports.
        /// </summary>
        public void ChangeSelection(ReportSelectionModel model)
        {
            foreach (var reportSelectionModel in VisibleReports)
            {
                reportSelectionModel.ShowConfig = false;
            }

            // A selected model that is already visible needs no change.
            if (model.IsSelected)
            {
                if (!VisibleReports.Contains(model))
                {
                    // Messages go out only after the initial selection, so restoring a workspace
                    // does not write its own reports back into it.
                    if (_initialReportSelected)
                    {
                        // Boundary reports are found by the model's UniqueId among the project's
                        // annotation groups. Nothing is sent if the group is gone.
                        if (model.ReportType == ReportType.Boundary)
                        {
                            if (Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                            {
                                var annotationGroup = Store.State.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions
                                    .FirstOrDefault(x => x._id == model.UniqueId);
                                if (annotationGroup != null)
                                {
                                    var config = new BoundaryViewConfig
                                    {
                                        ProviderId = annotationGroup._id,
                                        ProviderType = BoundaryDataProviders.AnnotationZones,
                                        Title = annotationGroup.Name,
                                        ProviderProps = new Dictionary<string, object>
                                        {
                                            {"version", "published"}
                                        },
                                    };
                                    Dispatch(new AddAnnotationGroupToWorkspaceMessage(_projectId, config));
                                }
                            }
                        }
                        else if (model.IsImportedReport)
                        {
                            // Imported reports are added by model name.
                            Dispatch(new AddImportedReportToWorkspaceMessage(_projectId, model.Name));
                        }
                        else
                        {
                            // Product reports need a sensor. Sensor.Value is read here, so this
                            // branch expects a model built from product data.
                            Dispatch(new AddReportToWorkspaceMessage(
                                _projectId,
                                model.UniqueId,
                                model.ProductId,
                                model.Sensor.Value,
                                model.SelectedIntervalName,
                                model.InitialSeries,
                                WorkspaceReportSettingsFactory.CreateWorkspaceReportSettings(model),
                                model.ReportType));
                        }
                    }
                    // Appended at the end: with 3 visible reports the new one gets Order 4.
                    model.Order = VisibleReports.Count + 1;
                    VisibleReports.Add(model);
                    Reports.Remove(model);

                    ReportSelected?.Invoke(model);
                }
            }
            else if (VisibleReports.Contains(model))
            {
                // Same gating as adding. During a workspace rebuild, deselection only moves the
                // model locally.
                if (_initialReportSelected)
                {
                    if (model.ReportType == ReportType.Boundary)
                    {
                        if (Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
                        {
                            var annotationGroup = Store.State.AnnotationState.ProjectAnnotationStates[_projectId].AnnotationGroupDefinitions
                                .FirstOrDefault(x => x._id == model.UniqueId);
                            if (annotationGroup != null)
                            {
                                var config = new BoundaryViewConfig
                                {
                                    ProviderId = annotationGroup._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = annotationGroup.Name,
                                    ProviderProps = new Dictionary<string, object>
                                        {
                                            {"version", "published"}
                                        },
                                };
                                Dispatch(new RemoveAnnotationGroupFromWorkspaceMessage(_projectId, config));
                            }
                        }
                    }
                    else if (model.IsImportedReport)
                    {
                        Dispatch(new RemoveImportedReportFromWorkspace(model.Name));
                    }
                    else
                    {
                        // Product reports are removed by UniqueId.
                        Dispatch(new RemoveReportFromWorkspace(model.UniqueId));
                    }
                }
                VisibleReports.Remove(model);
                // Renumbers the remaining reports to 1..n in their previous order. Example: Orders
                // 1, 2, 3 with 2 removed become 1, 2.
                var i = 0;
                foreach (var reportSelectionModel in VisibleReports.OrderBy(x => x.Order))
                {
                    i++;

                    reportSelectionModel.Order = i;
                }

                Reports.Add(model);

                ReportUnselected?.Invoke(model);
            }
        }

        /// <summary>
        /// Returns a new command on each read. Executing it does nothing.
        /// </summary>
        public System.Windows.Input.ICommand DoneEditing => new MvxCommand(() =>
        {
        });

        /// <summary>
        /// Moves dragged to just before onto and renumbers all visible reports from 1. Example:
        /// A(1), B(2), C(3) with C dropped on A gives C(1), A(2), B(3).
        /// </summary>
        public void ChangeReportOrder(ReportSelectionModel dragged, ReportSelectionModel onto)
        {
            int order = 1;
            
            // The loop runs over a sorted copy because Order values change during the loop.
            foreach (var selectionModel in VisibleReports.OrderBy(x => x.Order).ToList())
            {
                if (selectionModel == dragged)
                {
                    continue;
                }

                if (selectionModel == onto)
                {
                    dragged.Order = order;
                    order++;
                }

                selectionModel.Order = order;
                order++;
            }
            ReportOrderChanged?.Invoke();
        }

        /// <summary>
        /// Adds one model for each annotation group that is not a borehole zones group. A group
        /// whose name is already in Reports is skipped. UniqueId is set to the group's _id, which
        /// ChangeSelection and SelectWorkspaceReports use to find the group again.
        /// </summary>
        private void AddBoundaryDataReports(ProjectAnnotationState projectAnnotationGroupState, SettingsState settingsState)
        {
            var boundaryAnnotations = projectAnnotationGroupState.AnnotationGroupDefinitions
                .Where(x => !x.IsBoreholeZones());
            foreach (var annotationGroup in boundaryAnnotations)
            {
                if (!Reports.Any(x => x.Name == annotationGroup.Name))
                {
                    var model = new ReportSelectionModel(
                        new ReportSelectionModelOptions
                        {
                            ReportName = annotationGroup.Name,
                            ReportType = ReportType.Boundary,
                            Intervals = new List<string>(),
                            Settings = settingsState,
                            IsBoundaryData = true,
                            ReportTypeString = annotationGroup.ReportTypeDescription()
                        },
                        ChangeSelection,
                        null,
                        SelectedGraphTypeChangedHandler);
                    model.UniqueId = annotationGroup._id;

                    Reports.Add(model);
                }
            }
        }

        /// <summary>
        /// Adds one model for each imported report, using its name as UniqueId. Null input adds
        /// nothing, and a name already used as a UniqueId in Reports is skipped.
        /// </summary>
        private void AddImportedReports(IEnumerable<ImportedReport> reports, SettingsState settingsState)
        {
            foreach (var importedReport in reports ?? Enumerable.Empty<ImportedReport>())
            {
                if (!Reports.Any(x => x.UniqueId == importedReport.Name))
                {
                    var model = new ReportSelectionModel(
                        new ReportSelectionModelOptions
                        {
                            ReportName = importedReport.Name,
                            ReportType = importedReport.Type,
                            Intervals = new List<string>(),
                            IsImportedReport = true,
                            Settings = settingsState,
                        },
                        ChangeSelection,
                        null,
                        SelectedGraphTypeChangedHandler);
                    model.UniqueId = importedReport.Name;

                    Reports.Add(model);
                }
            }
        }

        /// <summary>
        /// Background report choice. It extends BoundaryViewConfig with a type label for display.
        /// </summary>
        public class SelectableCrossReportConfig : BoundaryViewConfig
        {
            /// <summary>
            /// FingerPrint reports become scatterplot providers, with the ProductId as provider id
            /// (or the model name for imported ones) and an importedReport flag. Any other type
            /// becomes an annotation zones provider, with the model name as id and no props.
            /// </summary>
            public static SelectableCrossReportConfig ConfigForModel(ReportSelectionModel model)
            {
                var id = model.Name;
                var props = new Dictionary<string, object>();
                BoundaryDataProviders providerType;
                if (model.ReportType == ReportType.FingerPrint)
                {
                    providerType = BoundaryDataProviders.ScatterplotData;
                    if (model.IsImportedReport)
                    {
                        props["importedReport"] = true;
                    }
                    else
                    {
                        props["importedReport"] = false;
                        id = model.ProductId;
                    }
                }
                else
                {
                    providerType = BoundaryDataProviders.AnnotationZones;
                }

                return new SelectableCrossReportConfig
                {
                    ReportTypeString = model.Type,
                    Title = model.Name,
                    ProviderId = id,
                    ProviderType = providerType,
                    Sensor = model.Sensor,
                    ProviderProps = props
                };
            }

            public string ReportTypeString { get; set; }
        }

        #region React Methods

        /// <summary>
        /// Compares a config with the selected workspace's cross report using IsSame.
        /// </summary>
        private bool IsSelectableCrossReportConfigSelected(SelectableCrossReportConfig x)
        {
            return x.IsSame(_selectedWorkspace.CrossReport);
        }
        #endregion
    }
}
