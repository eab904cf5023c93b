/*
 * Drives a dialog that creates a workspace in the project taken from navigation state, either from
 * the workspace open when the dialog starts or by copying a workspace picked from any loaded
 * project. The first Update records the project id, the current workspace's layers, reports,
 * boundary configs, series and core logs, and the current borehole's image products and report
 * categories. Picking a workspace to copy fills the pending data, first matching it against that
 * borehole's data when the picked project differs from the navigation project, and records each
 * item it drops in CopyErrors. The create command checks the input and dispatches SaveWorkspace.
 * Later Updates follow the save state and close the dialog once a save reports Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    /// <summary>
    /// Reads and writes the shared store through the MvxComponent base, which passes each new
    /// AppState to Update.
    /// </summary>
    public class CreateWorkspaceViewModel : MvxComponent<AppState>
    {
        public CreateWorkspaceViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// One entry per item left out of a copy. IsWarning is false only for a layer whose sensor,
        /// and that sensor's fallback, has no image products in the current borehole.
        /// </summary>
        public class CopyError
        {
            public bool IsWarning { get; set; }
            public string Error { get; set; }
            public string ItemDescription { get; set; }
        }

        /// <summary>
        /// Current borehole image subsections grouped by their Sensor, built on the first Update.
        /// Layer correction looks up layers here, and report correction uses it to pick the wording
        /// of its warnings.
        /// </summary>
        private Dictionary<Sensor, List<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>> _sensorProducts = new Dictionary<Sensor, List<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>>();
        /// <summary>
        /// Report categories of the current borehole, searched by GetReportModel when reports are
        /// corrected.
        /// </summary>
        private List<ReportCategory> _reportCategories = new List<ReportCategory>();

        /// <summary>
        /// Set once from navigation state. It names the project the new workspace is saved into and
        /// whose titles are checked for duplicates. Correction is skipped when the selected project
        /// has this id.
        /// </summary>
        private string _projectId;
        /// <summary>
        /// The _initial* fields hold the workspace open when the dialog starts. The _copied* fields
        /// hold what the create command will save. They point to the _initial* lists until a
        /// workspace is picked to copy, and go back to them when that pick is cleared.
        /// </summary>
        private List<WorkspaceLayer> _initialLayers;
        private List<WorkspaceReport> _initialReports;
        private List<BoundaryViewConfig> _initialBoundaryViewConfigs;
        private List<WorkspaceLayer> _copiedLayers;
        private List<WorkspaceReport> _copiedReports;
        private List<BoundaryViewConfig> _copiedBoundaryViewConfigs;
        private List<WorkspaceCoreLog> _initialCoreLogs;
        private Dictionary<string, WorkspaceSeriesContainer> _initialSeries;
        private List<WorkspaceCoreLog> _copiedCoreLogs;
        private Dictionary<string, WorkspaceSeriesContainer> _copiedSeries;

        private CreateWorkspaceOptions _selectedOption;
        /// <summary>
        /// Switching to New clears SelectedWorkspace, which also clears the title and description
        /// and restores the initial data.
        /// </summary>
        public CreateWorkspaceOptions SelectedOption
		{
            get { return _selectedOption; }
            set
            {
                if (_selectedOption == value)
                {
                    return;
                }

                _selectedOption = value;
                // The command getter builds a new MvxCommand on each read, so this notification
                // makes bound views fetch a fresh command.
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => SelectedOption);
                if (_selectedOption == CreateWorkspaceOptions.New)
                {
                    SelectedWorkspace = null;
                }
            }
        }

        /// <summary>
        /// False while a save is running or while the title is empty or only whitespace. Binding to
        /// it keeps the create action off until a title is given.
        /// </summary>
        public bool CanAccept
        {
            get { return !IsBusy && !string.IsNullOrWhiteSpace(Title); }
        }

        private bool _isBusy;
        /// <summary>
        /// Set true by the create command after dispatching, and then overwritten by Update from
        /// the store's WorkspaceSaveState.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                RaisePropertyChanged(() => CanAccept);
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private List<ProjectState> _projects = new List<ProjectState>();
        public List<ProjectState> Projects
        {
            get { return _projects; }
            private set
			{
				if (Equals(_projects, value))
				{
                    return;
				}

                _projects = value;
                RaisePropertyChanged(() => Projects);
            }
        }

        private ObservableCollection<WorkspaceDTO> _workspaces = new ObservableCollection<WorkspaceDTO>();
        public ObservableCollection<WorkspaceDTO> Workspaces
        {
            get { return _workspaces; }
            private set
            {
                if (Equals(_workspaces, value))
                {
                    return;
                }

                _workspaces = value;
                RaisePropertyChanged(() => Workspaces);
            }
        }

        private ProjectState _selectedProject;
        /// <summary>
        /// Changing the project refills Workspaces. It uses the workspaces already held in the
        /// project state, or dispatches LoadWorkspaces when that list is null or empty. Update
        /// later copies the loaded list in.
        /// </summary>
        public ProjectState SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (Equals(_selectedProject, value))
                {
                    return;
                }

                _selectedProject = value;
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => SelectedProject);

                // Cleared before the null check, so setting the project to null leaves an empty
                // workspace list.
                Workspaces.Clear();

                if (_selectedProject != null)
                {
                    if (_selectedProject.Workspaces != null && _selectedProject.Workspaces.Count() > 0)
                    {
                        foreach (var workspaceDto in _selectedProject.Workspaces)
                        {
                            Workspaces.Add(workspaceDto);
                        }
                    }
                    else
                    {
                        Dispatch(new LoadWorkspaces(_selectedProject._id, Mvx.Resolve<IWorkspaceReadModel>()));
                    }
                }
            }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            private set
            {
                if (string.Equals(_error, value))
                {
                    return;
                }

                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => CanAccept);
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => Title);
            }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => Description);
            }
        }

        private WorkspaceDTO _selectedWorkspace;
        /// <summary>
        /// Picking a workspace fills the pending copy data from it. Clearing the pick restores the
        /// initial data and empties the title and description.
        /// </summary>
        public WorkspaceDTO SelectedWorkspace
        {
            get { return _selectedWorkspace; }
            set
            {
                if (Equals(_selectedWorkspace, value))
                {
                    return;
                }

                // Cleared first because the Corrected* calls below add new entries to CopyErrors
                // for the newly picked workspace.
                CopyErrors.Clear();
                Error = null;

                _selectedWorkspace = value;
                RaisePropertyChanged(() => CreateWorkspaceCommand);
                RaisePropertyChanged(() => SelectedWorkspace);

                if (value == null)
                {
                    Title = null;
                    Description = null;

                    _copiedLayers = _initialLayers;
                    _copiedReports = _initialReports;
                    _copiedBoundaryViewConfigs = _initialBoundaryViewConfigs;
                    _copiedSeries = _initialSeries;
                    _copiedCoreLogs = _initialCoreLogs;
                }
                else
                {
                    // All later reads use the result of the DTO's Copy() rather than the selected
                    // instance.
                    var workspace = _selectedWorkspace.Copy();
                    // A title the user has already typed is kept. With an empty title, picking
                    // "Survey A" gives "Survey A - Copy". The description is filled in the same
                    // way.
                    Title = string.IsNullOrWhiteSpace(Title) ? _selectedWorkspace.Title + " - Copy" : Title;
                    Description = string.IsNullOrWhiteSpace(Description) ? _selectedWorkspace.Description : Description;
                    _copiedLayers = CorrectedLayers(workspace.Layers);
                    _copiedReports = CorrectedReports(workspace.Graphs);
                    _copiedBoundaryViewConfigs = CorrectedBoundaryData(workspace.BoundaryDataReports);
                    // Series and core logs are taken as they are, with no matching against the
                    // borehole.
                    _copiedSeries = workspace.Series;
                    _copiedCoreLogs = workspace.CoreLogs;
                }

                // A change is raised even if CopyErrors has no new entries, so the view refreshes
                // its error list after each pick.
                RaisePropertyChanged(() => CopyErrors);
            }
        }

        private ObservableCollection<CopyError> _copyErrors = new ObservableCollection<CopyError>();
        public ObservableCollection<CopyError> CopyErrors
        {
            get { return _copyErrors; }
            set
            {
                if (Equals(_copyErrors, value))
                {
                    return;
                }

                _copyErrors = value;
                RaisePropertyChanged(() => CopyErrors);
            }
        }

        /// <summary>
        /// Each read returns a new command object. Its checks run in order and stop at the first
        /// failure: the CanAccept gate, the title, the project, a duplicate title, and then the
        /// copy source.
        /// </summary>
        public ICommand CreateWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (!CanAccept)
                    {
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(Title))
                    {
                        Error = "Please enter a title for your workspace.";
                        return;
                    }

                    // With no project selected the dialog closes without saving.
                    if (SelectedProject == null)
                    {
                        Close(this);
                        return;
                    }

                    // The duplicate title check reads the navigation project from the store, not
                    // SelectedProject, and ignores case. A new title "survey" is rejected when
                    // "Survey" already exists there.
                    if (AppStateSelectors.GetProject(Store.State, _projectId)?.Workspaces?.Any(x => Title.Equals(x.Title, StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        Error = "A workspace with this title already exists, please enter a different title for your workspace.";
                        return;
                    }

                    if (SelectedOption == CreateWorkspaceOptions.Copy && _selectedWorkspace == null)
                    {
                        Error = "Please select a workspace to copy.";
                        return;
                    }

                    // ProjectId is always _projectId, so a workspace copied from another project
                    // is still saved into the navigation project. A null pending collection is
                    // replaced by an empty one.
                    Dispatch(new SaveWorkspace(Mvx.Resolve<IWorkspaceWriteModel>(), Mvx.Resolve<IWorkspaceReadModel>(), new WorkspaceDTO
                    {
                        ProjectId = _projectId,
                        Title = Title,
                        Description = Description,
                        Layers = _copiedLayers ?? new List<WorkspaceLayer>(),
                        Graphs = _copiedReports ?? new List<WorkspaceReport>(),
                        Series = _copiedSeries ?? new Dictionary<string, WorkspaceSeriesContainer>(),
                        CoreLogs = _copiedCoreLogs ?? new List<WorkspaceCoreLog>(),
                        BoundaryDataReports = _copiedBoundaryViewConfigs ?? new List<BoundaryViewConfig>()

                    }, false));

                    // IsBusy goes true only after the dispatch, which turns CanAccept off so a
                    // second click does nothing while the save runs.
                    IsBusy = true;
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Close(this);
                });
            }
        }

        /// <summary>
        /// Keeps the first save state change seen after setup from closing the dialog.
        /// </summary>
        private bool _firstUpdate = true;
        /// <summary>
        /// Setup runs while _projectId is empty. If navigation has no project id yet, the error is
        /// shown and setup is tried again on the next state update.
        /// </summary>
        protected override void Update(AppState state)
        {
            if (string.IsNullOrEmpty(_projectId))
            {
                _projectId = state.NavigationState.ProjectId;

                if (string.IsNullOrEmpty(_projectId))
                {
                    Error = "You can only create a workspace after selecting a project.";
                    return;
                }
                // Adds to the existing list in place, so the Projects setter raises no change
                // notification here.
                Projects.AddRange(state.Projects.ProjectsById.Values);
                // Setting SelectedProject here also fills Workspaces or dispatches a load for it.
                SelectedProject = AppStateSelectors.GetProject(state, _projectId);

                // With no workspace open in the project, the _initial* fields stay null. The
                // create command then saves empty collections.
                if (SelectedProject?.SelectedWorkspace != null)
                {
                    var currentWorkspace = SelectedProject.SelectedWorkspace.Copy();

                    _initialLayers = currentWorkspace.Layers;
                    _copiedLayers = _initialLayers;

                    _initialReports = currentWorkspace.Graphs;
                    _copiedReports = _initialReports;

                    _initialBoundaryViewConfigs = currentWorkspace.BoundaryDataReports;
                    _copiedBoundaryViewConfigs = _initialBoundaryViewConfigs;

                    _initialSeries = currentWorkspace.Series;
                    _copiedSeries = _initialSeries;
                    _initialCoreLogs = currentWorkspace.CoreLogs;
                    _copiedCoreLogs = _initialCoreLogs;
                }
                var boreholeState = AppStateSelectors.GetBorehole(state, state.NavigationState.BoreholeId);
                // Without a borehole in navigation state there is nothing to match copies against,
                // so the dialog closes.
                if (boreholeState == null)
                {
                    Close(this);
                    return;
                }
                // Flattens sensors to sections to subsections and groups them by each subsection's
                // own Sensor. If ImageProducts or Sensors is null, the dictionary is empty.
                _sensorProducts = boreholeState.ImageProducts?.Sensors?.SelectMany(x => x.Sections)?.SelectMany(x => x.SubSections)?.GroupBy(x => x.Sensor)?.ToDictionary(x => x.Key, y => y.ToList()) ?? new Dictionary<Sensor, List<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>>();
                _reportCategories = boreholeState.Reports?.Categories?.ToList() ?? new List<ReportCategory>();
            }

            if (SelectedProject == null)
            {
                return;
            }

            // The save state fields are read only when DidChange reports that its ChangedDate has
            // changed.
            if (DidChange(state.NavigationState.WorkspaceSaveState.ChangedDate))
            {
                IsBusy = state.NavigationState.WorkspaceSaveState.IsBusy;
                Error = state.NavigationState.WorkspaceSaveState.Error;

                // The first time this block runs it never closes the dialog, so a Done flag
                // already in the state when the dialog opens does not close it.
                if (!_firstUpdate && state.NavigationState.WorkspaceSaveState.Done)
                {
                    Close(this);
                }

                _firstUpdate = false;

                // Workspaces are reloaded when the counts differ, for example after LoadWorkspaces
                // fills a project that had none.
                if (Workspaces.Count != (SelectedProject.Workspaces?.Count() ?? 0))
                {
                    Workspaces.Clear();
                    foreach (var workspaceDto in SelectedProject.Workspaces)
                    {
                        Workspaces.Add(workspaceDto);
                    }
                }
            }
        }

        /// <summary>
        /// Oblique falls back to Planar. Planar and both six-colour RGB sensors fall back to
        /// Oblique. Every other sensor maps to Unknown.
        /// </summary>
        private Sensor FallbackSensor(Sensor sensor)
        {
            switch (sensor)
            {
                case Sensor.Oblique:
                    return Sensor.Planar;
                case Sensor.Planar:
                case Sensor.SixColorRgbLeftPosRigt:
                case Sensor.SixColorRgbLeftNegRigt:
                    return Sensor.Oblique;
                default:
                    return Sensor.Unknown;
            }
        }

        /// <summary>
        /// Matches each report to the current borehole's report categories, first by file type,
        /// interval and sensor, then with the fallback sensor. A matched report is copied with the
        /// sensor of the matched file. Unmatched reports are left out and logged as warnings.
        /// </summary>
        private List<WorkspaceReport> CorrectedReports(List<WorkspaceReport> inputReports)
        {
            // A workspace from the navigation project needs no matching and is returned unchanged.
            if (_projectId == SelectedProject?._id)
            {
                return inputReports;
            }

            var correctedWorkspaceReports = new List<WorkspaceReport>();

            foreach (var workspaceReport in inputReports)
            {
                var reportModel = GetReportModel(workspaceReport.FileTypeId, workspaceReport.Interval, workspaceReport.Sensor, _reportCategories);

                if (reportModel == null)
                {
                    reportModel = GetReportModel(workspaceReport.FileTypeId, workspaceReport.Interval, FallbackSensor(workspaceReport.Sensor), _reportCategories);
                }

                if (reportModel != null)
                {
                    var correctedWorkspaceReport = workspaceReport.Copy();
                    // Example: a Planar report that matches only with the Oblique fallback is
                    // stored with the found file's SensorId, which is Oblique.
                    correctedWorkspaceReport.Sensor = (Sensor)reportModel.File.SensorId;
                    correctedWorkspaceReports.Add(correctedWorkspaceReport);
                }
                else
                {
                    if (SelectedProject != null)
                    {

                        // The warning text depends on whether the borehole has image products for
                        // the sensor or its fallback. If it does, only the report is missing. If
                        // not, the whole sensor is.
                        if (_sensorProducts.ContainsKey(workspaceReport.Sensor) || _sensorProducts.ContainsKey(FallbackSensor(workspaceReport.Sensor)))
                        {
                            CopyErrors.Add(new CopyError
                            {
                                Error = $"This report is not available in the project.",
                                IsWarning = true,
                                ItemDescription = FindReportName(SelectedProject, workspaceReport)
                            });
                        }
                        else
                        {
                            CopyErrors.Add(new CopyError
                            {
                                Error = $"Sensor {workspaceReport.Sensor} is not available in the project.",
                                IsWarning = true,
                                ItemDescription = FindReportName(SelectedProject, workspaceReport)
                            });
                        }
                    }
                }
            }

            return correctedWorkspaceReports;
        }

        /// <summary>
        /// Every workspace layer needs to be modified based on the products of the current borehole, as a sensor is only found in certain boreholes.
        /// </summary>
        /// <param name="inputLayers">list of workspace layers to correct</param>
        /// <returns>A new list of corrected layers.</returns>
        private List<WorkspaceLayer> CorrectedLayers(List<WorkspaceLayer> inputLayers)
        {
            if (_projectId == SelectedProject?._id)
            {
                return inputLayers;
            }
            // A layer's sensor is looked up first as it is and then through FallbackSensor. The
            // layer is kept only if a subsection of that sensor has the same ProductId, and it
            // takes that subsection's Sensor.
            var correctedLayers = new List<WorkspaceLayer>();
            foreach (var inputLayer in inputLayers)
            {
                List<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection> boreholeLayers = null;

                if (_sensorProducts.ContainsKey(inputLayer.Sensor))
                {
                    boreholeLayers = _sensorProducts[inputLayer.Sensor];
                }
                else if (_sensorProducts.ContainsKey(FallbackSensor(inputLayer.Sensor)))
                {
                    boreholeLayers = _sensorProducts[FallbackSensor(inputLayer.Sensor)];
                }

                if (boreholeLayers == null)
                {
                    // This is the only CopyError raised with IsWarning false.
                    CopyErrors.Add(new CopyError
                    {
                        Error = $"Sensor {inputLayer.Sensor} is not available in the project.",
                        IsWarning = false,
                        ItemDescription = inputLayer.Title == null
                            ? FindProductTitle(SelectedProject, inputLayer)
                            : FindProductTitle(SelectedProject, inputLayer) + ": " + inputLayer.Title
                    });
                }
                else
                {
                    var boreholeProduct = boreholeLayers.FirstOrDefault(x => x.ProductId == inputLayer.ProductId);
                    if (boreholeProduct != null)
                    {
                        var correctedInputLayer = inputLayer.Copy();
                        correctedInputLayer.Sensor = boreholeProduct.Sensor;
                        correctedLayers.Add(correctedInputLayer);
                    }
                    else
                    {
                        CopyErrors.Add(new CopyError
                        {
                            Error = $"This layer is not available in the project.",
                            IsWarning = true,
                            ItemDescription = inputLayer.Title == null
                                ? FindProductTitle(SelectedProject, inputLayer)
                                : FindProductTitle(SelectedProject, inputLayer) + ": " + inputLayer.Title 
                        });
                    }
                }

            }
            return correctedLayers;
        }

        /// <summary>
        /// Keeps a boundary config only if the navigation project's annotation state has a group
        /// definition named like the config's Title. Kept configs are the same instances, not
        /// copies.
        /// </summary>
        private List<BoundaryViewConfig> CorrectedBoundaryData(List<BoundaryViewConfig> boundaryViewConfigs)
        {
            if (_projectId == SelectedProject?._id)
            {
                return boundaryViewConfigs;
            }

            var correctedBoundaryViewConfigs = new List<BoundaryViewConfig>();

            // With no annotation state for the project, every config is dropped and no CopyError
            // is recorded.
            if (!Store.State.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId))
            {
                return correctedBoundaryViewConfigs;
            }

            var projectAnnotationState = Store.State.AnnotationState.ProjectAnnotationStates[_projectId];

            foreach (var viewConfig in boundaryViewConfigs)
            {
                var annotationgroupdefinition = projectAnnotationState.AnnotationGroupDefinitions.FirstOrDefault(x => x.Name == viewConfig.Title);
                if (annotationgroupdefinition == null)
                {
                    CopyErrors.Add(new CopyError
                    {
                        Error = $"This log category is not available in the project.",
                        IsWarning = true,
                        ItemDescription = viewConfig.Title
                    });
                }
                else
                {
                    correctedBoundaryViewConfigs.Add(viewConfig);
                }
            }

            return correctedBoundaryViewConfigs;
        }

        /// <summary>
        /// Returns the first match found, walking categories and then reports in order. A file
        /// group matches when its file's SensorId equals the sensor and its FileTypeId, as a
        /// string, equals uniqueId. Only the first ReportSensorName group of the first matching
        /// report is examined.
        /// </summary>
        private IXTADOR.Shared.Services.Report.DataTransferObjects.BoreholeReportModel GetReportModel(string uniqueId, double? intervalValue, Sensor sensor, IEnumerable<ReportCategory> reportCategories)
        {
            foreach (var reportCategory in reportCategories)
            {
                foreach (var report in reportCategory.Reports)
                {
                    var boreholeReportModels = new List<IXTADOR.Shared.Services.Report.DataTransferObjects.BoreholeReportModel>();

                    foreach (var interval in report.Intervals)
                    {
                        // AddRange runs the filter at once. The Interval stamped just below is
                        // still visible through these same objects when the interval match reads
                        // it.
                        boreholeReportModels.AddRange(interval.ReportFileGroups.Where(x => x.File.SensorId == (int)sensor && x.File?.FileTypeId.ToString() == uniqueId));

                        foreach (var reportFileGroup in interval.ReportFileGroups)
                        {
                            // Writes each interval's value onto its file groups in the store's
                            // report state. The interval comparison below depends on this.
                            reportFileGroup.Interval = interval.Interval;
                        }
                    }

                    if (boreholeReportModels.Any())
                    {
                        foreach (var groupedModels in boreholeReportModels.GroupBy(x => x.ReportSensorName))
                        {
                            // An exact interval match is preferred; if none, the smallest interval
                            // in the group is taken. A null interval matches only another null
                            // interval.
                            var reportModel = groupedModels.FirstOrDefault(x => x.Interval == intervalValue);

                            if (reportModel == null)
                            {
                                // Nullable ordering puts null intervals before any number. Among
                                // 0.5 and 1.0, a request for 2.0 returns 0.5.
                                reportModel = groupedModels.OrderBy(x => x.Interval).FirstOrDefault();
                            }

                            return reportModel;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the label used in layer CopyErrors. It reads "Name (SensorName)", with the alias
        /// preferred over the name. It falls back to "Product {ProductId} ({Sensor})" when no
        /// product is found.
        /// </summary>
        private string FindProductTitle(ProjectState project, WorkspaceLayer workspaceLayer)
        {
            var boreholeProduct = FindProduct(project, workspaceLayer);

            if (boreholeProduct != null)
            {
                return (boreholeProduct.AliasName ?? boreholeProduct.Name) + " (" + boreholeProduct.SensorName + ")";
            }

            return $"Product {workspaceLayer.ProductId} ({workspaceLayer.Sensor})";
        }

        /// <summary>
        /// Searches every borehole of the given project, skipping null sensor, section and
        /// subsection lists. It returns the first subsection whose UniqueId equals the layer's.
        /// </summary>
        private IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection FindProduct(ProjectState project, WorkspaceLayer  workspaceLayer)
        {
            foreach (var boreholeState in project.Boreholes.Values)
            {
                foreach (var sensor in boreholeState?.ImageProducts?.Sensors ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSensor>())
                {
                    foreach (var section in sensor.Sections ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSection>())
                    {
                        foreach (var subSection in section.SubSections ?? Enumerable.Empty<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSubSection>())
                        {
                            if (subSection.UniqueId == workspaceLayer.UniqueId)
                            {
                                return subSection;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the ReportSensorName of the first matching report file group found in any borehole
        /// of the source project. If nothing matches, it returns "Report {FileTypeId} ({Sensor})".
        /// Matching follows GetReportModel, but models collect across all reports of a category
        /// instead of being reset for each report.
        /// </summary>
        private string FindReportName(ProjectState project, WorkspaceReport workspaceReport)
        {
            foreach (var boreholeState in project.Boreholes.Values)
            {
                if (boreholeState.Reports?.Categories != null)
                {
                    foreach (var reportCategory in boreholeState.Reports.Categories)
                    {
                        if (reportCategory.Reports != null)
                        {
                            var boreholeReportModels = new List<IXTADOR.Shared.Services.Report.DataTransferObjects.BoreholeReportModel>();

                            foreach (var report in reportCategory.Reports)
                            {
                                foreach (var interval in report.Intervals)
                                {
                                    boreholeReportModels.AddRange(interval.ReportFileGroups.Where(x => x.File.SensorId == (int)workspaceReport.Sensor && x.File?.FileTypeId.ToString() == workspaceReport.FileTypeId));

                                    foreach (var reportFileGroup in interval.ReportFileGroups)
                                    {
                                        // Like GetReportModel, this stamps intervals onto the
                                        // project's file groups before the interval comparison
                                        // below reads them.
                                        reportFileGroup.Interval = interval.Interval;
                                    }
                                }

                                if (boreholeReportModels.Count > 0)
                                {
                                    foreach (var groupedModels in boreholeReportModels.GroupBy(x => x.ReportSensorName))
                                    {
                                        var reportModel = groupedModels.FirstOrDefault(x => x.Interval == workspaceReport.Interval);

                                        if (reportModel == null)
                                        {
                                            // No exact interval match, so the smallest interval is
                                            // taken, with null ordered first.
                                            reportModel = groupedModels.OrderBy(x => x.Interval).FirstOrDefault();
                                        }

                                        return reportModel.ReportSensorName;
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return $"Report {workspaceReport.FileTypeId} ({workspaceReport.Sensor})";
        }
    }
}
