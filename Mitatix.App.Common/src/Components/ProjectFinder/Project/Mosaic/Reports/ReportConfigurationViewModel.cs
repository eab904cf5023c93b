/*
 * Drives the reports panel for the borehole held in navigation state. On each store update it
 * rebuilds the list of reports a user can add: report categories, imported reports, a segment
 * report and annotation groups. It also keeps the background (cross report) dropdown in step with
 * that list. Adding an item turns report models into report view models through
 * IReportViewModelFactory, records them in the workspace by dispatching messages, and passes them
 * to the current BoreholeItemsContainerViewModel. Visibility toggles and background selection only
 * dispatch show or remove messages, and the resulting store state comes back through Update. When
 * heatmap auto-configuration is on, adding a depth or wavelength mean report also adds its
 * counterpart, then links, hides and restyles the pair in short timed steps.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Factories;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.ViewModels.Actions;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Update is the override that receives each AppState, and the two interfaces supply the title,
    /// actions and fullscreen commands the hosting view uses. A static field remembers the most
    /// recently constructed instance for GetCurrent.
    /// </summary>
    public class ReportConfigurationViewModel : MvxComponent<AppState>, IActionableViewModel, IFullscreenableViewModel
    {
        /// <summary>
        /// Dropdown entry for the background selector: a boundary view config plus the type label
        /// shown next to its title.
        /// </summary>
        public class SelectableCrossReportConfig : BoundaryViewConfig
        {
            public string ReportTypeString { get; set; }
        }

        /// <summary>
        /// These two names are paired in ComplementReports and looked up by exact key against a
        /// report type's Name, so they must match the names in report categories character for
        /// character.
        /// </summary>
        private const string DepthMeanReport = "Depth Mean Report";
        private const string WavelengthMeanReport = "Wavelength Mean Report";

        /// <summary>
        /// Set by every constructor and cleared by the finalizer only while it still points at the
        /// instance being finalized. GetCurrent therefore returns the newest view model, or null
        /// once that one is collected.
        /// </summary>
        private static ReportConfigurationViewModel _instance;

        public ReportConfigurationMenuViewModel MenuViewModel { get; } = new ReportConfigurationMenuViewModel();

        /// <summary>
        /// The threshold is 1 rather than 0 because the None entry is added whenever backgrounds
        /// are synced. A list holding only None counts as having no background reports.
        /// </summary>
        public bool HasBackgroundReports => AvailableBackgroundReports.Count > 1;
        /// <summary>
        /// Sentinel entry compared by reference. Choosing it in the dropdown removes the current
        /// background, and the sync step never removes it from AvailableBackgroundReports.
        /// </summary>
        private readonly SelectableCrossReportConfig _noneCrossReportConfig = new SelectableCrossReportConfig { Title = "-------  None  --------", ReportTypeString = "Action" };
        private ObservableCollection<SelectableCrossReportConfig> _availableBackgroundReports = new ObservableCollection<SelectableCrossReportConfig>();
        private SelectableCrossReportConfig _backgroundReport;

        public ObservableCollection<SelectableCrossReportConfig> AvailableBackgroundReports
        {
            get { return _availableBackgroundReports; }
            set
            {
                // Only a wholesale replacement goes through here; the sync method mutates the
                // existing collection and raises HasBackgroundReports itself.
                if (Equals(_availableBackgroundReports, value)) return;
                _availableBackgroundReports = value;
                RaisePropertyChanged(() => HasBackgroundReports);
                RaisePropertyChanged(() => AvailableBackgroundReports);
            }
        }

        public SelectableCrossReportConfig SelectedBackgroundReport
        {
            get
            {
                return _backgroundReport;
            }
            set
            {
                // Reference comparison, so picking a different object that describes the same
                // report still dispatches.
                if (_backgroundReport == value) return;

                // Read before the field is overwritten so the remove message can name the
                // background that is being cleared. It is null if nothing was selected before.
                var last = _backgroundReport?.UniqueId;

                _backgroundReport = value;
                RaisePropertyChanged(() => SelectedBackgroundReport);

                // Null and the None sentinel both mean no background. Any other entry is sent
                // whole as the cross report config for the current project.
                if (_backgroundReport == null || _backgroundReport == _noneCrossReportConfig)
                    Dispatch(new RemoveCrossReportMessage(last, BoreholeId));
                else
                    Dispatch(new ShowCrossReportMessage(ProjectId, _backgroundReport));
            }
        }

        private readonly IReportViewModelFactory _reportViewModelFactory;

        /// <summary>
        /// Reads the project and borehole ids from navigation state immediately, so the commands
        /// built here and the first Update already have them. The instance also registers itself as
        /// the current one.
        /// </summary>
        public ReportConfigurationViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, IReportViewModelFactory reportViewModelFactory) : base(store)
        {
            _instance = this;
            _reportViewModelFactory = reportViewModelFactory;
            ProjectId = store.State.NavigationState.ProjectId;
            BoreholeId = store.State.NavigationState.BoreholeId;
            // A snapshot taken once at construction. AddSegmentReportToAddables reads this
            // snapshot, not the SettingsState of later updates.
            settingsState = store.State.SettingsState;
            SettingsActionViewModel manageReport = new SettingsActionViewModel();
            manageReport.IsEnabled = true;
            manageReport.Label = "Manage Reports";
            // The ids are read when the command runs, so the management view opens for whatever
            // project and borehole this view model holds at that moment, passed as string bundle
            // values.
            manageReport.Command = new MvxCommand(() =>
            {
                ShowViewModel<Components.ReportManagement.ManageReportsViewModel>(new MvxBundle(new Dictionary<string, string>
                {
                    {"projectId", ProjectId }, {"boreholeId", BoreholeId}
                }), null);
            });
            // Manage Reports and Refresh Reports stay in the collapsed menu for the life of the
            // view model. Close Reports is added and removed by Update depending on whether the
            // container has items.
            CollapsedActions.Add(manageReport);

            _closeAllReports = new CloseActionViewModel();
            _closeAllReports.IsEnabled = true;
            _closeAllReports.Label = "Close Reports";
            // Removes every item through the container, then takes itself out of the menu. Update
            // puts it back once the container has items again.
            _closeAllReports.Command = new MvxCommand(() =>
            {
                BoreholeItemsContainer?.RemoveAllCommand?.Execute(null);
                CollapsedActions.Remove(_closeAllReports);
            });

            _refreshReports = new SettingsActionViewModel();
            _refreshReports.IsEnabled = true;
            _refreshReports.Label = "Refresh Reports";
            _refreshReports.Icon = "Refresh";
            // The read model is resolved from Mvx on each click. The callback passed to the fetch
            // action dispatches a refresh of the active reports for this borehole, so refreshing
            // happens only after the fetch action calls it.
            _refreshReports.Command = new MvxCommand(() =>
            {
                Dispatch(new FetchBoreholeReportsAction(BoreholeId, Mvx.Resolve<IBoreholeProductReadModel>(), () =>
                {
                    Dispatch(new RefreshActiveBoreholeReportsMessage (ProjectId, BoreholeId));
                }));
            });
            CollapsedActions.Add(_refreshReports); 
        }

        ~ReportConfigurationViewModel()
        {
            // Only clears the static reference if no newer instance has replaced it, so a late
            // finalizer cannot erase a live view model.
            if (_instance == this)
                _instance = null;
        }

        private SettingsActionViewModel _closeAllReports;
        private SettingsActionViewModel _refreshReports;

        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public SettingsState settingsState { get; }

        /// <summary>
        /// Delegates to the menu view model and may be null, which is why every use goes through a
        /// null-conditional access.
        /// </summary>
        public BoreholeItemsContainerViewModel BoreholeItemsContainer => MenuViewModel.BoreholeItemsContainer;

        private Action _actionsChanged;

        public Action ActionsChanged
        {
            get { return _actionsChanged; }
            set
            {
                if (Equals(_actionsChanged, value)) return;
                _actionsChanged = value;
                RaisePropertyChanged(() => ActionsChanged);
            }
        }

        /// <summary>
        /// Returns the instance recorded by the latest constructor, or null after that instance was
        /// finalized.
        /// </summary>
        public static ReportConfigurationViewModel GetCurrent()
        {
            return _instance;
        }

        public bool StaysOpen => false;
        public string Title => "Reports";
        /// <summary>
        /// Each read builds a new command. Running it enters adding mode and stores the callback
        /// that DoneCommand invokes later; running it again replaces the earlier callback.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                return new MvxCommand<Action>(callback =>
                {
                    IsAdding = true;
                    _doneCallback = callback;
                });
            }
        }

        private Action _doneCallback;

        /// <summary>
        /// Leaves adding mode and invokes the stored callback. The callback is not cleared, so a
        /// second Done without a new FullScreen runs it again.
        /// </summary>
        public ICommand DoneCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IsAdding = false;
                    _doneCallback?.Invoke();
                });
            }
        }

        private bool _heatmapAutoConfigurationEnabled;

        /// <summary>
        /// Copied from settings on every Update and read by HandleComplementInitialize when a
        /// report is added, so it reflects the last update before the click.
        /// </summary>
        private bool HeatmapAutoConfigurationEnabled
        {
            get { return _heatmapAutoConfigurationEnabled; }
            set
            {
                if (_heatmapAutoConfigurationEnabled == value) return;
                _heatmapAutoConfigurationEnabled = value;
                RaisePropertyChanged(() => HeatmapAutoConfigurationEnabled);
            }
        }

        private string _projectId;

        /// <summary>
        /// Loaded from navigation state in the constructor and on every Update. The ordinal
        /// comparison keeps equal strings from raising change notifications.
        /// </summary>
        private string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal)) return;
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private string _boreholeId;

        /// <summary>
        /// Same lifecycle as ProjectId. Nearly every dispatched message and the annotation lookups
        /// are keyed by this value.
        /// </summary>
        private string BoreholeId
        {
            get
            {
                return _boreholeId;
            }
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal)) return;
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        private bool _isAdding;

        public bool IsAdding
        {
            get { return _isAdding; }
            set
            {
                if (_isAdding == value) return;
                _isAdding = value;
                RaisePropertyChanged(() => IsAdding);
            }
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        private string _loadingErrorMessage;

        public string LoadingErrorMessage
        {
            get { return _loadingErrorMessage; }
            set
            {
                if (string.Equals(_loadingErrorMessage, value, StringComparison.Ordinal)) return;
                _loadingErrorMessage = value;
                RaisePropertyChanged(() => LoadingErrorMessage);
            }
        }

        private IEnumerable<AddableItem> _addableItems = Enumerable.Empty<AddableItem>();

        /// <summary>
        /// Replaced as a whole by Update's rebuild steps rather than changed item by item, so
        /// bindings see one notification per replacement. Before the first rebuild it is an empty
        /// sequence, never null.
        /// </summary>
        public IEnumerable<AddableItem> AddableItems
        {
            get { return _addableItems; }
            private set
            {
                if (Equals(_addableItems, value)) return;
                _addableItems = value;
                RaisePropertyChanged(() => AddableItems);
            }
        }

        /// <summary>
        /// Runs the same refresh logic as a store update for a state supplied by the caller.
        /// </summary>
        public void UpdatePublic(AppState state)
        {
            Update(state);
        }

        /// <summary>
        /// Refreshes loading status, the Close action and the navigation ids. When relevant parts
        /// of the state changed, it then rebuilds the addable reports, resyncs the background
        /// options and re-reads the selected background from the workspace.
        /// </summary>
        protected override void Update(AppState state)
        {
            // When the borehole is missing from state, this reads as not loading and no error
            // message.
            IsLoading = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId)?.Reports.IsFetching ?? false;
            LoadingErrorMessage = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId)?.Reports.ErrorMessage;

            // Close Reports is shown only while the container holds items. The Contains checks
            // keep it from being added twice or removed when absent.
            if (BoreholeItemsContainer?.HasItems ?? false)
            {
                if (!CollapsedActions.Contains(_closeAllReports))
                    CollapsedActions.Add(_closeAllReports);
            }
            else
            {
                if (CollapsedActions.Contains(_closeAllReports))
                    CollapsedActions.Remove(_closeAllReports);
            }
            HeatmapAutoConfigurationEnabled = state.SettingsState.HeatmapAutoConfigurationEnabled;

            ProjectId = state.NavigationState.ProjectId;
            BoreholeId = state.NavigationState.BoreholeId;

            var projectState = AppStateSelectors.GetProject(state, ProjectId);
            var boreholeState = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId);

            // With no borehole entry, nothing below runs and AddableItems and the background list
            // keep their previous contents.
            if (boreholeState == null)
                return;

            // DidChange takes a value and a key. The list is rebuilt when any of four values
            // changes: the report list's update time, its change date, the project's workspace
            // change marker or the annotation state's update time.
            var availableReportsChanged = DidChange(boreholeState.Reports.LastUpdated, "reports") ||
                                          DidChange(boreholeState.Reports.ChangedDate, "reportsChangeDate") ||
                                          DidChange(projectState.WorkspacesChanged, "workspaceState") ||
                                          DidChange(state.AnnotationState.LastUpdated, "annotationState");

            if (availableReportsChanged)
            {
                // Reset first, so a borehole with no categories starts from an empty list instead
                // of keeping the previous borehole's reports.
                AddableItems = Enumerable.Empty<AddableItem>();

                if (boreholeState.Reports.Categories?.Any() == true)
                    AddableItems = BuildDisplayModel(projectState, boreholeState.Reports.Categories).OrderBy(x => x.NameForOrder).ToList();

                // Imported reports are appended to whatever came from categories, and the combined
                // list is re-sorted by NameForOrder.
                if (boreholeState.Reports.ImportedReports?.Any() == true)
                    AddableItems = AddImportedReports(AddableItems, boreholeState.Reports.ImportedReports);

                // Offered only when at least one box has segment state. The method assigns
                // AddableItems itself instead of returning a list.
                if (boreholeState.Boxes?.Values.Any(x => x.SegmentsState.Any()) == true)
                    AddSegmentReportToAddables(AddableItems);

                // Attaches background and layer toggles to boundary items in place. It runs before
                // annotation items are appended, so those keep the toggles built for them.
                AddAdditionalDisplayCommands(projectState, AddableItems);
                AddableItems = AddAnnotationBoundariesAsAddables(AddableItems, projectState, state);
            }

            // A project without an annotation entry yet reads as a null date, which DidChange
            // treats as no change until the entry arrives.
            ProjectAnnotationState projectAnnotationState;
            // The project entry is looked up by the project's own id; TryGetValue leaves the out
            // value null when the entry is missing.
            state.AnnotationState.ProjectAnnotationStates.TryGetValue(projectState._id, out projectAnnotationState);
            var annotationGroupsChanged = DidChange(projectAnnotationState?.LastUpdated, "projectAnnotationStateChanged");
            // Background options are resynced when either the addable list or this project's
            // annotation groups changed.
            if (availableReportsChanged || annotationGroupsChanged)
                UpdateAddableItemsThatCanBeBackgrounds(AddableItems, projectState, state);

            // The combined flag only decides whether the available list is re-announced; the
            // selection is checked against workspace changes separately.
            UpdateSelectedBackgroundReport(availableReportsChanged || annotationGroupsChanged, projectState);
        }

        /// <summary>
        /// For every Boundary item, marks the item as shown in the background or on the core layer.
        /// It compares a "providerId_sensor" key built from the workspace configs with one built
        /// from the item's ProductId and first sensor. Example: a workspace cross report with
        /// ProviderId "12" and sensor S matches an item with ProductId "12" whose first sensor is
        /// S.
        /// </summary>
        private void AddAdditionalDisplayCommands(ProjectState projectState, IEnumerable<AddableItem> addableItems)
        {
            var items = addableItems.Where(x => x.ReportType == ReportType.Boundary);
            foreach (var addableItem in items)
            {
                // The active ids do not depend on the loop item; they are re-read from the
                // selected workspace on each pass.
                string activeBackgroundProductId = projectState.SelectedWorkspace?.CrossReport?.ProviderId;
                Sensor? activeBackgroundSensor = projectState.SelectedWorkspace?.CrossReport?.Sensor;
                var activeProductIdForBackground = $"{activeBackgroundProductId}_{activeBackgroundSensor}";

                string activeCoreLayerProductId = projectState.SelectedWorkspace?.BoundaryLayerConfig?.ProviderId;
                Sensor? activeCoreLayerSensor = projectState.SelectedWorkspace?.BoundaryLayerConfig?.Sensor;
                var activeProductIdForCoreLayer = $"{activeCoreLayerProductId}_{activeCoreLayerSensor}";

                // Only the first sensor takes part in matching and in the configs sent by the
                // toggles, even when the item lists several sensors.
                var sensor = addableItem.Sensors?.FirstOrDefault();
                var thisProductId = $"{addableItem.ProductId}_{sensor}";

                addableItem.CanShowAsBackground = true;
                addableItem.CanShowOnCore = true;
                addableItem.IsVisibleAsBackground = activeProductIdForBackground == thisProductId;
                addableItem.IsVisibleOnCore = activeProductIdForCoreLayer == thisProductId;
                // Flips the local flag first so the checkbox updates at once, then dispatches a
                // show or remove message. The store's next update recomputes the flag from the
                // workspace.
                addableItem.ToggleBackgroundVisibility = new MvxCommand(() =>
                {
                    addableItem.IsVisibleAsBackground = !addableItem.IsVisibleAsBackground;
                    if (addableItem.IsVisibleAsBackground)
                    {
                        // Lets the receiver know whether the product id names an imported report
                        // rather than a file type.
                        var providerProps = new Dictionary<string, object>();
                        if (addableItem.IsImported)
                            providerProps["importedReport"] = true;
                        else
                            providerProps["importedReport"] = false;
                        Dispatch(new ShowCrossReportMessage(ProjectId, new BoundaryViewConfig
                        {
                            Title = addableItem.Name,
                            ProviderId = addableItem.ProductId,
                            ProviderType = BoundaryDataProviders.BoundaryReport,
                            Sensor = sensor,
                            ProviderProps = providerProps
                        }));
                    }
                    else
                    {
                        // Background removal is keyed by product id and borehole id, whereas layer
                        // removal below is keyed by product id and project id.
                        Dispatch(new RemoveCrossReportMessage(addableItem.ProductId, BoreholeId));
                    }
                });
                // Same pattern as the background toggle, but targets the boundary layer drawn on
                // the core.
                addableItem.ToggleLayerVisibility = new MvxCommand(() =>
                {
                    addableItem.IsVisibleOnCore = !addableItem.IsVisibleOnCore;
                    if (addableItem.IsVisibleOnCore)
                    {
                        var providerProps = new Dictionary<string, object>();
                        if (addableItem.IsImported)
                            providerProps["importedReport"] = true;
                        else
                            providerProps["importedReport"] = false;
                        Dispatch(new ShowBoundaryLayerMessage(ProjectId, new BoundaryViewConfig
                        {
                            Title = addableItem.Name,
                            ProviderId = addableItem.ProductId,
                            ProviderType = BoundaryDataProviders.BoundaryReport,
                            Sensor = sensor,
                            ProviderProps = providerProps
                        }));
                    }
                    else
                    {
                        Dispatch(new RemoveBoundaryLayerMessage(addableItem.ProductId, ProjectId));
                    }
                });
            }
        }

        /// <summary>
        /// Lazy iterator that yields one addable item per report type with at least one report
        /// file. The interval stamping pass runs when enumeration starts, before the first item is
        /// yielded.
        /// </summary>
        private IEnumerable<AddableItem> BuildDisplayModel(ProjectState projectState, IEnumerable<ReportCategory> reportCategories)
        {
            var sensorProductIdMap = projectState.ExternalReportCollections;
            // Copies each interval's value onto its report models. AddReport later picks the model
            // with the smallest Interval, so this must happen before models from different
            // intervals are pooled.
            foreach (var reportCategory in reportCategories)
            {
                foreach (var reportType in reportCategory.Reports)
                {
                    foreach (var interval in reportType.Intervals)
                    {
                        foreach (var reportModel in interval.ReportFileGroups)
                        {
                            reportModel.Interval = interval.Interval;
                        }
                    }
                }
            }
            foreach (var reportCategory in reportCategories)
            {
                // One dictionary per category, captured by that category's Add commands. Because
                // Update enumerates the whole iterator, the dictionary holds every non-empty
                // report type in the category by the time a user clicks. This is how GetComplement
                // finds a partner, but only within the same category.
                var reportDictionary = new Dictionary<string, List<BoreholeReportModel>>();
                foreach (var reportType in reportCategory.Reports)
                {
                    var allReports = new List<BoreholeReportModel>();
                    foreach (var interval in reportType.Intervals)
                    {
                        allReports.AddRange(interval.ReportFileGroups);
                    }
                    // Report types with no files in any interval are skipped and left out of the
                    // dictionary, so they can be neither added nor used as a complement.
                    if (allReports.Count <= 0) continue;
                    var name = reportType.Name;
                    // Keyed by Name, so two report types with the same Name in one category would
                    // make Dictionary.Add throw.
                    reportDictionary.Add(reportType.Name, allReports);
                    string reportAlias;
                    // Falls back to the Name when the alias is null or empty.
                    if (reportType.AliasName != null && reportType.AliasName != "")
                    {
                        reportAlias = reportType.AliasName;
                    }
                    else
                    {
                        reportAlias = reportType.Name;
                    }
                    // The type description is taken from the first file of the smallest interval.
                    // When that interval has no files the description is null, and the Type label
                    // below falls through to "Spectral Report".
                    var report = reportType.SmallestInterval.ReportFileGroups.FirstOrDefault();
                    var reportTypeDescrition = report?.GetCorrectReportType();
                    // The external collection is matched by display name equal to the report
                    // type's Name. With no match, the item is neither RGB nor cluster.
                    var externalCollection = sensorProductIdMap.FirstOrDefault(x => x.DisplayName == name);
                    bool isRgb = externalCollection != null ? externalCollection.IsRgbReport() : false;
                    var externalCollectionCluster = sensorProductIdMap.FirstOrDefault(x => x.DisplayName == name);
                    bool isCluster = externalCollectionCluster != null ? externalCollectionCluster.IsClusterReport() : false;
                    yield return new AddableItem
                    {
                        ProductId = allReports[0].File != null ? allReports[0].File.FileTypeId.ToString() : null,
                        ReportType = allReports[0].ReportType,
                        Name = reportType.Name,
                        AliasName = reportAlias,
                        Type = reportTypeDescrition == ReportType.MultiSeriesSelection ? "Mineral Reports" : reportTypeDescrition == ReportType.Boundary ? "Boundary Report" : "Spectral Report",
                        Sensors = allReports.Select(x => (Sensor)x.SensorType).Distinct(),
                        IsRgbReport = isRgb,
                        AddCommand = new MvxCommand(() =>
                        {
                            // Adds one view model per sensor group, then starts the complement
                            // setup and calls InitializationDone on the primaries. The complement
                            // setup runs asynchronously, so its later steps finish after this
                            // command returns.
                            var resultingReport = AddReport(allReports, reportTypeDescrition);
                            HandleComplementInitialize(resultingReport, reportDictionary, reportType, reportTypeDescrition);
                            HandleInitializationDone(resultingReport);
                        }),
                        AddSpecificSensor = sensor =>
                        {
                            // Compares the enum as its int value, because SensorType on the model
                            // is stored as an int.
                            var filteredReports = allReports
                                .Where(x => x.SensorType == ((int)sensor))
                                .ToList();
                            var resultingReport = AddReport(filteredReports, reportTypeDescrition);
                            HandleComplementInitialize(resultingReport, reportDictionary, reportType, reportTypeDescrition);
                            HandleInitializationDone(resultingReport);
                        },
                        IsClusterReport = isCluster
                    };
                }
            }
        }

        /// <summary>
        /// Appends one item per imported report, using the report's Name as product id, name and
        /// alias, and returns a new list sorted by NameForOrder. Each Add builds the view model
        /// from the imported report alone and marks it as imported.
        /// </summary>
        private IEnumerable<AddableItem> AddImportedReports(IEnumerable<AddableItem> addableItems, IEnumerable<ImportedReport> importedReports)
        {
            var list = addableItems.ToList();
            foreach (var importedReport in importedReports)
            {
                var constructedReport = importedReport as ConstructedReport;
                list.Add(new AddableItem
                {
                    ProductId = importedReport.Name,
                    ReportType = importedReport.Type,
                    Name = importedReport.Name,
                    Type =
                        importedReport.Type == ReportType.MultiSeriesSelection
                            ? "Mineral Reports"
                            : (importedReport.Type == ReportType.Boundary
                                ? "Boundary Report"
                                : "Spectral Report"),
                    AliasName = importedReport.Name,
                    IsRgbReport = constructedReport.IsRgbReport(),
                    IsClusterReport = constructedReport.IsClusterReport(),
                    IsImported = true,
                    AddCommand = new MvxCommand(() =>
                    {
                        // Only the imported report is passed; the other arguments of the factory
                        // call stay null, including the series to open.
                        var viewModelForReport = _reportViewModelFactory.GetViewModelForReport(null, importedReport, null, null);

                        // The callback creates further imported view models, so a series opened
                        // from this report also gets the imported flag and its own callback.
                        viewModelForReport.OpenSeriesCallback = GetOpenSeriesCallbackForImportedReport(importedReport);
                        viewModelForReport.IsImportedReport = true;
                        // The workspace records imported reports by name only, not by instance id
                        // as for file based reports.
                        Dispatch(new AddImportedReportToWorkspaceMessage(ProjectId, importedReport.Name));
                        AddItem(viewModelForReport);
                        HandleInitializationDone(viewModelForReport);
                    }),
                    IsPrivate = true
                });
            }
            return list.OrderBy(x => x.NameForOrder).ToList();
        }

        /// <summary>
        /// Adds a single fixed "Segment Report" entry when the setting snapshot allows it,
        /// assigning AddableItems directly. Its Add command builds one report model at interval 1,
        /// with a File whose SensorId is 0, because AddReport reads the sensor and file type from
        /// the first model's File.
        /// </summary>
        private void AddSegmentReportToAddables(IEnumerable<AddableItem> addableItems)
        {
            if (!settingsState.SegmentReportEnabled)
                return;
            var list = addableItems.ToList();
            var item = new AddableItem
            {
                ProductId = "Segment Report",
                ReportType = ReportType.SegmentReport,
                Name = "Segment Report",
                Type = "Segment Report",
                AliasName = "Segment Report",
                AddCommand = new MvxCommand(() =>
                {
                    var segmentReportModel = new BoreholeReportModel
                    {
                        ReportName = "Segment Report",
                        ReportType = ReportType.SegmentReport,
                        BoreholeId = BoreholeId,
                        ProjectId = ProjectId,
                        Interval = 1,
                        File = new File { SensorTitle = "Not Available", SensorId = 0 },
                        AliasName = "Segment Report"
                    };

                    var allReports = new List<BoreholeReportModel>
                    {
                        segmentReportModel
                    };

                    AddReport(allReports, ReportType.SegmentReport);
                }) 
            };
            list.Add(item);
            // Later steps in Update read this property, so assigning here is how the segment entry
            // reaches them.
            AddableItems = list;
        }

        /// <summary>
        /// Returns the input unchanged unless a permission set, annotation group definitions, this
        /// borehole's annotation state and its instance states all exist. Otherwise, each group
        /// that is not a borehole zones group and has an instance for this borehole can add up to
        /// two entries. An "(unpublished)" entry appears when there are unpublished changes and the
        /// user can annotate, and a published entry appears when a published version exists. The
        /// result is a new list sorted by NameForOrder.
        /// </summary>
        private IEnumerable<AddableItem> AddAnnotationBoundariesAsAddables(IEnumerable<AddableItem> addableItems, ProjectState projectState, AppState state)
        {
            var permissionSet = projectState?.PermissionSet;
            if (permissionSet == null)
            {
                return addableItems;
            }
            ProjectAnnotationState projectAnnotationState;
            state.AnnotationState.ProjectAnnotationStates.TryGetValue(projectState._id, out projectAnnotationState);
            var annotationGroupDefinitions = projectAnnotationState?.AnnotationGroupDefinitions;

            if (annotationGroupDefinitions == null)
            {
                return addableItems;
            }

            if (!projectAnnotationState.BoreholeAnnotationStates.ContainsKey(BoreholeId))
            {
                return addableItems;
            }
            var boreholeAnnotationState = projectAnnotationState.BoreholeAnnotationStates[BoreholeId];

            var annotationGroupInstanceStates = boreholeAnnotationState?.AnnotationGroupInstanceStates;
            if (annotationGroupInstanceStates == null)
            {
                return addableItems;
            }

            var coreLayerProductId = projectState?.SelectedWorkspace?.BoundaryLayerConfig;
            var crossReportProductId = projectState?.SelectedWorkspace?.CrossReport;

            // Copies into a new list, so the caller's sequence is not changed.
            List<AddableItem> addableList = addableItems != null ? addableItems.ToList() : new List<AddableItem>();

            foreach (var item in annotationGroupDefinitions)
            {
                if (item.IsBoreholeZones())
                    continue;

                // A workspace config counts as showing the unpublished entry when it points at
                // this group and carries no "version" key in its provider props.
                var activeCoreLayerForThisGroup = coreLayerProductId?.ProviderId == item._id
                    && !(coreLayerProductId?.ProviderProps?.ContainsKey("version") ?? false);
                var activeBackgroundForThisGroup = crossReportProductId?.ProviderId == item._id
                    && !(crossReportProductId?.ProviderProps?.ContainsKey("version") ?? false);

                // Groups defined for the project but without an instance on this borehole produce
                // no entries.
                if (annotationGroupInstanceStates.ContainsKey(item._id))
                {
                    var instance = annotationGroupInstanceStates[item._id]?.Instance;

                    if (instance != null && instance.HasUnpublishedChanges && projectState.PermissionSet.CanAnnotate)
                    {
                        var item2 = new AddableItem
                        {
                            ProductId = item._id,
                            ReportType = ReportType.AnnotationBoundary,
                            Name = $"{item.Name} (unpublished)",
                            Type = item.ReportTypeDescription(),
                            AliasName = $"{item.Name} (unpublished)",
                            IsRgbReport = false,
                            IsClusterReport = false,
                            IsImported = false,
                            IsVisibleOnCore = activeCoreLayerForThisGroup,
                            IsVisibleAsBackground = activeBackgroundForThisGroup,
                            AddCommand = new MvxCommand(() =>
                            {
                                // Unpublished configs carry no provider props, which is what marks
                                // them as unpublished when the workspace is read back.
                                var boundaryConfig = new BoundaryViewConfig
                                {
                                    ProviderId = item._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item.Name
                                };
                                var report = _reportViewModelFactory.BoundaryDataReportViewModel(boundaryConfig, BoreholeId);
                                Dispatch(new AddAnnotationGroupToWorkspaceMessage(ProjectId, boundaryConfig));
                                AddItem(report);
                                HandleInitializationDone(report);
                            })
                        };
                        // Flips the flag before dispatching, while the layer toggle below
                        // dispatches according to the old flag and flips afterwards. Both end with
                        // the flag matching the message that was sent.
                        item2.ToggleBackgroundVisibility = new MvxCommand(() =>
                        {
                            item2.IsVisibleAsBackground = !item2.IsVisibleAsBackground;
                            if (item2.IsVisibleAsBackground)
                            {
                                Dispatch(new ShowCrossReportMessage(ProjectId, new BoundaryViewConfig
                                {
                                    Opacity = .5f,
                                    ProviderId = item2.ProductId,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item2.Name
                                }));
                            }
                            else
                            {
                                // Removal names only the group id, which is the same for the
                                // unpublished and published entries of a group.
                                Dispatch(new RemoveCrossReportMessage(item2.ProductId, BoreholeId));
                            }
                        });
                        // When the layer is off it shows the group at half opacity; when it is on
                        // it removes it.
                        item2.ToggleLayerVisibility = new MvxCommand(() =>
                        {
                            if (item2.IsVisibleOnCore)
                            {
                                Dispatch(new RemoveBoundaryLayerMessage(item2.ProductId, ProjectId));
                            }
                            else
                            {
                                Dispatch(new ShowBoundaryLayerMessage(ProjectId, new BoundaryViewConfig
                                {
                                    Opacity = .5f,
                                    ProviderId = item2.ProductId,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item2.Name
                                }));
                            }
                            item2.IsVisibleOnCore = !item2.IsVisibleOnCore;
                        });
                        item2.CanShowAsBackground = true;
                        item2.CanShowOnCore = true;
                        addableList.Add(item2);
                    }

                    if (instance != null && instance.HasPublished)
                    {
                        // One dictionary shared by this entry's Add, background and layer configs.
                        // The "version" key is what the visibility checks look for.
                        var providerProps = new Dictionary<string, object>
                        {
                            {"version", "published"}
                        };
                        // With unpublished changes present, the published entry is active only if
                        // the workspace config has a "version" key. Otherwise any config pointing
                        // at the group counts. Example: a group with both versions and a cross
                        // report {ProviderId = group id, version = published} shows the published
                        // entry active and the unpublished one inactive.
                        var activeCoreLayerForThisPublishedGroup = coreLayerProductId?.ProviderId == item._id
                            && (instance.HasUnpublishedChanges ? (coreLayerProductId?.ProviderProps?.ContainsKey("version") ?? false) : true);
                        var activeBackgroundForThisPublishedGroup = crossReportProductId?.ProviderId == item._id
                            && (instance.HasUnpublishedChanges ? (crossReportProductId?.ProviderProps?.ContainsKey("version") ?? false) : true);
                        var item2 = new AddableItem
                        {
                            ProductId = item._id,
                            ReportType = ReportType.AnnotationBoundary,
                            Name = item.Name,
                            Type = item.ReportTypeDescription(),
                            AliasName = item.Name,
                            IsRgbReport = false,
                            IsClusterReport = false,
                            IsImported = false,
                            IsVisibleOnCore = activeCoreLayerForThisPublishedGroup,
                            IsVisibleAsBackground = activeBackgroundForThisPublishedGroup,
                            AddCommand = new MvxCommand(() =>
                            {
                                var boundaryConfig = new BoundaryViewConfig
                                {
                                    ProviderId = item._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item.Name,
                                    ProviderProps = providerProps
                                };
                                var report = _reportViewModelFactory.BoundaryDataReportViewModel(boundaryConfig, BoreholeId);
                                Dispatch(new AddAnnotationGroupToWorkspaceMessage(ProjectId, boundaryConfig));
                                AddItem(report);
                                HandleInitializationDone(report);
                            })
                        };
                        item2.ToggleBackgroundVisibility = new MvxCommand(() =>
                        {
                            item2.IsVisibleAsBackground = !item2.IsVisibleAsBackground;
                            if (item2.IsVisibleAsBackground)
                            {
                                Dispatch(new ShowCrossReportMessage(ProjectId, new BoundaryViewConfig
                                {
                                    Opacity = .5f,
                                    ProviderId = item2.ProductId,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item2.Name,
                                    ProviderProps = providerProps
                                }));
                            }
                            else
                            {
                                Dispatch(new RemoveCrossReportMessage(item2.ProductId, BoreholeId));
                            }
                        });
                        item2.ToggleLayerVisibility = new MvxCommand(() =>
                        {
                            if (item2.IsVisibleOnCore)
                            {
                                Dispatch(new RemoveBoundaryLayerMessage(item2.ProductId, ProjectId));
                            }
                            else
                            {
                                Dispatch(new ShowBoundaryLayerMessage(ProjectId, new BoundaryViewConfig
                                {
                                    Opacity = .5f,
                                    ProviderId = item2.ProductId,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    Title = item2.Name,
                                    ProviderProps = providerProps
                                }));
                            }
                            item2.IsVisibleOnCore = !item2.IsVisibleOnCore;
                        });
                        item2.CanShowAsBackground = true;
                        item2.CanShowOnCore = true;
                        addableList.Add(item2);
                    }
                }
            }
            return addableList.OrderBy(x => x.NameForOrder).ToList();
        }

        /// <summary>
        /// Syncs AvailableBackgroundReports in place rather than replacing it, so bound views keep
        /// the same collection, and so announces HasBackgroundReports itself. The "None" entry is
        /// kept first and is never removed.
        /// </summary>
        private void UpdateAddableItemsThatCanBeBackgrounds(IEnumerable<AddableItem> addableReports, ProjectState projectState, AppState state)
        {
            // Added only when missing, so repeated syncs never duplicate the sentinel.
            if (!AvailableBackgroundReports.Contains(_noneCrossReportConfig))
                AvailableBackgroundReports.Add(_noneCrossReportConfig);

            var backgroundReportOptions = new List<SelectableCrossReportConfig>();

            // Only items whose ReportType is Boundary or the value -1 cast to ReportType become
            // options. The -1 value maps to the CoreLog provider and Boundary maps to
            // BoundaryReport.
            foreach (var report in addableReports.Where(x => x.ReportType == (ReportType)(-1) || x.ReportType == ReportType.Boundary))
            {
                var viewConfigType = report.ReportType == (ReportType)(-1)
                    ? BoundaryDataProviders.CoreLog : BoundaryDataProviders.BoundaryReport;

                var item = new SelectableCrossReportConfig
                {
                    ProviderId = report.ProductId,
                    ProviderType = viewConfigType,
                    ReportTypeString = report.Type,
                    Sensor = report.Sensors?.FirstOrDefault(),
                    Title = report.Name
                };

                // Only boundary report options carry the imported flag, matching the props the
                // addable item toggles send.
                if (item.ProviderType == BoundaryDataProviders.BoundaryReport)
                {
                    item.ProviderProps = new Dictionary<string, object>();
                    item.ProviderProps["importedReport"] = report.IsImported;
                }

                backgroundReportOptions.Add(item);
            }

            // Annotation options here require CanAnnotate for published and unpublished entries
            // alike, and they cover every group definition that has an instance on this borehole.
            if (projectState.PermissionSet?.CanAnnotate == true && state.AnnotationState.ProjectAnnotationStates.ContainsKey(projectState._id))
            {
                var projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[projectState._id];

                BoreholeAnnotationState boreholeAnnotationState;
                if (projectAnnotationState?.AnnotationGroupDefinitions != null && projectAnnotationState.BoreholeAnnotationStates.TryGetValue(BoreholeId, out boreholeAnnotationState))
                {
                    foreach (var annotationGroupDefinition in projectAnnotationState.AnnotationGroupDefinitions)
                    {
                        if (boreholeAnnotationState.AnnotationGroupInstanceStates.ContainsKey(annotationGroupDefinition._id))
                        {
                            var annotationGroupInstanceState = boreholeAnnotationState.AnnotationGroupInstanceStates[annotationGroupDefinition._id];
                            if (annotationGroupInstanceState.Instance?.HasUnpublishedChanges == true)
                            {
                                backgroundReportOptions.Add(new SelectableCrossReportConfig()
                                {
                                    Title = $"{annotationGroupDefinition.Name} (unpublished)",
                                    ProviderId = annotationGroupDefinition._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    ReportTypeString = annotationGroupDefinition.ReportTypeDescription()
                                });
                            }
                            if (annotationGroupInstanceState.Instance?.HasPublished == true)
                            {
                                backgroundReportOptions.Add(new SelectableCrossReportConfig()
                                {
                                    Title = annotationGroupDefinition.Name,
                                    ProviderId = annotationGroupDefinition._id,
                                    ProviderType = BoundaryDataProviders.AnnotationZones,
                                    ReportTypeString = annotationGroupDefinition.ReportTypeDescription()
                                });
                            }
                        }
                    }
                }
            }

            // New options are appended in title order after the existing entries, so an option
            // that was already present keeps its position. Example: [None, B] with options [A, B,
            // C] becomes [None, B, A, C], and if the options then become [C] the second loop
            // leaves [None, C].
            foreach (var backgroundReport in backgroundReportOptions.OrderBy(x => x.Title))
            {
                if (!AvailableBackgroundReports.Any(x => x.IsSame(backgroundReport)))
                    AvailableBackgroundReports.Add(backgroundReport);
            }

            // Iterates over a copy, so removing from the observable collection inside the loop is
            // allowed.
            foreach (var availableBackgroundReport in AvailableBackgroundReports.ToList())
            {
                if (availableBackgroundReport == _noneCrossReportConfig) continue;

                if (!backgroundReportOptions.Any(x => x.IsSame(availableBackgroundReport)))
                    AvailableBackgroundReports.Remove(availableBackgroundReport);
            }

            // Raised unconditionally because adds and removes on the collection do not notify this
            // computed property.
            RaisePropertyChanged(() => HasBackgroundReports);
        }

        /// <summary>
        /// Re-reads the selected background from the workspace when it changed. Assigning the
        /// backing field instead of the property skips the setter, so syncing from state dispatches
        /// no show or remove message back to the store.
        /// </summary>
        private void UpdateSelectedBackgroundReport(bool availableReportsChanged, ProjectState projectState)
        {
            // Uses its own key, separate from the one Update uses for the same workspace marker.
            if (DidChange(projectState.WorkspacesChanged, "workspacesChanged"))
            {
                var wsCrossReport = projectState.SelectedWorkspace?.CrossReport;

                // A workspace with no cross report selects None. A current selection that already
                // describes the workspace's cross report is kept, and otherwise the matching
                // dropdown entry is chosen, with None when nothing matches.
                if (wsCrossReport == null)
                    _backgroundReport = _noneCrossReportConfig;
                else if (_backgroundReport == null || !_backgroundReport.IsSame(wsCrossReport))
                    _backgroundReport = AvailableBackgroundReports.FirstOrDefault(x => x.IsSame(wsCrossReport)) ?? _noneCrossReportConfig;
            }

            if (availableReportsChanged)
                RaisePropertyChanged(() => AvailableBackgroundReports);

            // Raised on every update so the view re-reads the selection even when only the backing
            // field changed.
            RaisePropertyChanged(() => SelectedBackgroundReport);
        }

        /// <summary>
        /// Calls InitializationDone on each item that is a BaseReportViewModel with results. Other
        /// items are ignored, and a null list does nothing.
        /// </summary>
        private void HandleInitializationDone(List<IBoreholeItem> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                if (item is BaseReportViewModel)
                {
                    var reportModel = item as BaseReportViewModel;
                    if (reportModel.HasResults)
                    {
                        reportModel.InitializationDone();
                    }
                }
            }
        }

        /// <summary>
        /// Single-item form, with the same rule: only report view models that already have results
        /// are initialized.
        /// </summary>
        private void HandleInitializationDone(IBoreholeItem item)
        {
            if (item is BaseReportViewModel)
            {
                var reportModel = item as BaseReportViewModel;
                if (reportModel.HasResults)
                {
                    reportModel.InitializationDone();
                }
            }
        }

        /// <summary>
        /// Runs only when heatmap auto-configuration is on and the report's complement exists in
        /// the same category. It adds the complement reports, links each primary to its complement,
        /// hides the complements, turns off the primaries' legends, switches the primaries to
        /// heatmap and finally initializes the complements. The 10 ms awaits separate these steps,
        /// and as an async void method the caller does not wait for any of them. Example: adding
        /// "Depth Mean Report" where the category also has "Wavelength Mean Report" adds the
        /// wavelength reports hidden and shows the depth reports as heatmaps.
        /// </summary>
        private async void HandleComplementInitialize(List<IBoreholeItem> primary, Dictionary<string, List<BoreholeReportModel>> reportDictionary, BoreholeReportType reportType, ReportType? reportTypeDescrition)
        {
            if (HeatmapAutoConfigurationEnabled && GetComplement(reportType.Name, reportDictionary) != null)
            {
                List<IBoreholeItem> complementItems = AddReport(GetComplement(reportType.Name, reportDictionary), reportTypeDescrition);
                await Task.Delay(10);
                LinkComplementItemsToPrimary(primary, complementItems);
                await Task.Delay(10);
                HideComplementItems(complementItems);
                await Task.Delay(10);
                HideLegends(primary);
                await Task.Delay(10);
                SelectHeatmapGraphType(primary);
                await Task.Delay(10);
                HandleInitializationDone(complementItems);
            }
        }

        /// <summary>
        /// Symmetric map, so each of the two names finds the other.
        /// </summary>
        readonly Dictionary<string, string> ComplementReports = new Dictionary<string, string> { { DepthMeanReport, WavelengthMeanReport }, { WavelengthMeanReport, DepthMeanReport } };

        /// <summary>
        /// Returns null when the name has no complement or the complement is missing from this
        /// category's dictionary.
        /// </summary>
        private List<BoreholeReportModel> GetComplement(string reportName, Dictionary<string, List<BoreholeReportModel>> reportDictionary)
        {
            string complementName;
            List<BoreholeReportModel> list;
            if (ComplementReports.TryGetValue(reportName, out complementName) && reportDictionary.TryGetValue(complementName, out list))
            {
                return list;
            }
            return null;
        }

        /// <summary>
        /// Sets each primary's linked depth report to the entry whose view model is its matched
        /// complement. With no match it falls back to the first linkable report, and to null when
        /// there are none.
        /// </summary>
        private static void LinkComplementItemsToPrimary(List<IBoreholeItem> primaryItems, List<IBoreholeItem> complementItems)
        {
            foreach (var reportInFocus in primaryItems)
            {
                if (reportInFocus is BaseReportViewModel)
                {
                    var item = reportInFocus as BaseReportViewModel;
                    IBoreholeItem complement = GetComplementReport(item, complementItems);
                    item.SelectedLinkableDepthReport = item.LinkableDepthReports.FirstOrDefault(x => x.ViewModel == complement) ??
                                                       item.LinkableDepthReports.FirstOrDefault();
                }
            }
        }

        private static void HideComplementItems(List<IBoreholeItem> complementItems)
        {
            foreach (var complementComponent in complementItems)
            {
                if (complementComponent is BaseReportViewModel)
                {
                    (complementComponent as BaseReportViewModel).IsVisible = false;
                }
            }
        }
        
        private static void HideLegends(List<IBoreholeItem> primary)
        {
            foreach (var reportInFocus in primary)
            {
                if (reportInFocus is BaseReportViewModel)
                {
                    (reportInFocus as BaseReportViewModel).ShowLegendOverride = false;
                }
            }
        }

        private static void SelectHeatmapGraphType(List<IBoreholeItem> primary)
        {
            foreach (var reportInFocus in primary)
            {
                if (reportInFocus is BaseReportViewModel)
                {
                    (reportInFocus as BaseReportViewModel).Heatmap = true;
                }
            }
        }

        /// <summary>
        /// Picks the complement whose title best matches the primary's. An equal first word,
        /// meaning the text before the first space or the whole title if it has none, returns at
        /// once. Otherwise the value of CountSameStartingCharacters must beat the best so far,
        /// starting at 2, so only counts of 3 or more can win and ties keep the earlier item.
        /// Example: "X1 Depth Mean Report" and "X1 Wavelength Mean Report" share the first word
        /// "X1" and match immediately.
        /// </summary>
        private static IBoreholeItem GetComplementReport(BaseReportViewModel primary, List<IBoreholeItem> complementItems)
        {
            IBoreholeItem returnPod = null;
            int stringMatching = 2;
            var primaryTitle = primary.Title.Split(' ')[0];
            foreach (var item in complementItems)
            {
                var complementItem = item as BaseReportViewModel;
                if (complementItem == null) continue;
                string complementTitle = complementItem.Title.Split(' ')[0];
                // early out if the primary type is same as the complement
                if (primaryTitle == complementTitle)
                    return complementItem;
                int count1 = complementItem.Title.CountSameStartingCharacters(primary.Title);
                if (count1 > stringMatching)
                {
                    stringMatching = count1;
                    returnPod = complementItem;
                }
            }
            return returnPod;
        }

        public void AddReportFromBackgroundThread(List<BoreholeReportModel> allReports, ReportType? reportType)
        {
            // Moves the add onto the main thread through the MvvmCross dispatcher. The created
            // view models are discarded, and no InitializationDone call is made for them.
            Dispatcher.RequestMainThreadAction(() =>
            {
                AddReport(allReports, reportType);
            }, true);
        }

        /// <summary>
        /// Groups the models by sensor name and creates one view model per group, built from the
        /// group's lowest interval model with the whole group as its series source. Example: models
        /// for S1 at intervals 1 and 5 plus S2 at 1 give two view models, the S1 one built from its
        /// interval 1 model. An empty input returns an empty list.
        /// </summary>
        private List<IBoreholeItem> AddReport(IEnumerable<BoreholeReportModel> allReports, ReportType? reportType)
        {
            var retVal = new List<IBoreholeItem>();
            var reportsBatchedBySensor = allReports.GroupBy(x => x.ReportSensorName);
            foreach (var reportModel in reportsBatchedBySensor)
            {
                var reportModels = reportModel;
                var firstReport = reportModel.OrderBy(x => x.Interval).FirstOrDefault();
                var reportViewModel = _reportViewModelFactory.GetViewModelForReport(firstReport, null, reportModels, null);
                if (reportType == ReportType.MultiSeriesSelection || reportType == ReportType.SingleSeriesSelection)
                {
                    // Only selection reports can open further series, so only they get the
                    // callback.
                    reportViewModel.OpenSeriesCallback = GetOpenSeriesCallback(firstReport, reportModels);
                }
                // Read after construction because the workspace message records the series the new
                // view model actually selected.
                var selectedSeriesName = GetSelectedSeries(reportViewModel);

                // Records the view model's instance id, file type, sensor, interval title,
                // selected series and current settings in the workspace. This happens before the
                // item is added to the container.
                Dispatch(new AddReportToWorkspaceMessage(ProjectId, reportViewModel.InstanceId,
                    firstReport.File.FileTypeId.ToString(),
                    (Sensor)firstReport.File.SensorId, firstReport.IntervalTitle, selectedSeriesName,
					WorkspaceReportSettingsFactory.CreateWorkspaceReportSettings(reportViewModel), firstReport.ReportType));

                AddItem(reportViewModel);
                retVal.Add(reportViewModel);
            }

            return retVal;
        }

        /// <summary>
        /// Report view models report the series' OriginalName, falling back to Name, and segment
        /// reports report Name. Any other item type, or no selected series, gives null.
        /// </summary>
        private static string GetSelectedSeries(IBoreholeItem boreholeItem)
        {
            var baseReport = boreholeItem as BaseReportViewModel;

            if (baseReport != null)
                return baseReport.SelectedSeries?.OriginalName ?? baseReport.SelectedSeries?.Name;

            var segmentReport = boreholeItem as SegmentReportViewModel;
            if (segmentReport != null)
                return segmentReport.SelectedSeries?.Name;

            return null;
        }

        /// <summary>
        /// Each opened series builds a new view model over the same models with the chosen series
        /// and records it in the workspace. Each new view model gets a fresh callback of the same
        /// kind, built only when a series is opened, so series can be opened from it in turn.
        /// </summary>
        private Action<string> GetOpenSeriesCallback(BoreholeReportModel reportModel, IEnumerable<BoreholeReportModel> boreholeReportModels)
        {
            return seriesToOpen =>
            {
                var reportViewModel = _reportViewModelFactory.GetViewModelForReport(reportModel, null, boreholeReportModels, seriesToOpen);
                reportViewModel.OpenSeriesCallback = GetOpenSeriesCallback(reportModel, boreholeReportModels);
                Dispatch(new AddReportToWorkspaceMessage(ProjectId, reportViewModel.InstanceId,
                    reportModel.File.FileTypeId.ToString(), (Sensor)reportModel.File.SensorId,
                    reportModel.IntervalTitle, seriesToOpen,
					WorkspaceReportSettingsFactory.CreateWorkspaceReportSettings(reportViewModel), reportModel.ReportType));

                AddItem(reportViewModel);
                HandleInitializationDone(reportViewModel);
            };
        }

        /// <summary>
        /// Imported counterpart of GetOpenSeriesCallback, keeping the imported flag and name-based
        /// workspace message on every generated view model.
        /// </summary>
        private Action<string> GetOpenSeriesCallbackForImportedReport(ImportedReport importedReport)
        {
            return seriesToOpen =>
            {
                var reportModel = _reportViewModelFactory.GetViewModelForReport(null, importedReport, null, seriesToOpen);
                reportModel.IsImportedReport = true;
                reportModel.OpenSeriesCallback = GetOpenSeriesCallbackForImportedReport(importedReport);
                Dispatch(new AddImportedReportToWorkspaceMessage(ProjectId, importedReport.Name));
                AddItem(reportModel);
                // Make InitializationDone to be called after AddItem construction is already done in BoreholeItemsContainerViewModel class. All code should be added after AddItem function, not before.
                HandleInitializationDone(reportModel);
            };
        }

        /// <summary>
        /// Goes through the container's static current instance, so it does nothing when no
        /// container is current.
        /// </summary>
        private void AddItem(IBoreholeItem item)
        {
            BoreholeItemsContainerViewModel.GetCurrent()?.AddItem(item);
        }
    }
}
