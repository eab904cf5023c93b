/*
 * Drives one RGB (three-band) plot panel in a borehole report mosaic: it finds the panel's saved
 * three-band entry in the store state, loads report data from a set data file, an imported report
 * file or a retrieval service, and turns that data into boundary displays placed by depth. The
 * constructor creates the Red, Green and Blue band objects and a fresh InstanceId, and Init,
 * InitWithData or ManualInit then supply the report, borehole and project. The first store update
 * opens the settings wizard, and its Done result is copied onto the bands, the palette and the
 * boundaries. Each store update looks up the saved entry by InstanceId and loads the data again
 * where needed. Depth limits from ChangeDepthLimits bound PanBy, and each change of the visible
 * window recomputes every boundary's start and end fraction once a positive maximum depth is
 * known, while legend colours are tracked in a MineralLegendHolder and closing the panel disposes
 * the three bands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.IoC;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services.Mineral;
using System.Windows.Threading;
using Mitatix.App.Common.Components.ReportManagement;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport
{
    public partial class ThreeBandReportViewModel : MvxComponent<AppState>, IBoundaryItem, IBoreholeItem, IBoreholeDepthItem, IBoreholeItemStartup, IDisposable, ThreeBandReport.Settings.IThreeBandReportSettingRequirements
    {
        private List<BoreholeReportModel> _intervals;
        private ReportInterval _selectedInterval;
        private IBoreholeItemDelegate _delegate;
        private readonly IDepthReportRetriever _reportRetriever;
        private readonly ICsvReportRetriever _csvReportRetriever;
        private readonly IReportExporter _reportExporter;
        private readonly IMvxFileStore _fileStore;
        private readonly IMvxViewModelLoader _loader;
        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;
        /// <summary>
        /// Identity of this panel. The constructor sets it to a new GUID, Update matches it against
        /// the UniqueId of the project's saved three-band entries, and it travels in the compare
        /// and unique-colour messages.
        /// </summary>
        private string _instanceId;
        private bool _showTooltip;
        private string _title;
        private string _sensor;
        private string _reportDescription;
        private ImportedReport _importedReport;
        private BoreholeReportModel _model;
        /// <summary>
        /// Visible window in depth units. Boundary start and end fractions are measured against
        /// this window; the full limits are held separately in _minDepth and _maxDepth.
        /// </summary>
        private double _visibleStartDepth;
        private double _visibleEndDepth;
        /// <summary>
        /// Full depth limits, written only by ChangeDepthLimits. They bound PanBy, feed ResetDepth
        /// and ZoomRatio, and while _maxDepth is zero or less no boundary fractions are computed.
        /// </summary>
        private double _minDepth;
        private double _maxDepth;
        private bool _dataLoaded;
        private double _endDepth;
        private double _startDepth;
        private bool _hasLegend;
        private bool _showLegendOverride;
        private bool _useUniqueColours;
        /// <summary>
        /// Built in Update around the depth report it captures. It takes the unique-colours flag,
        /// passes it to the legend holder with that report's series count, and then recolours the
        /// legend.
        /// </summary>
        private Action<bool> _updateColoursAction;
        private ICommand _retryCommand;
        /// <summary>
        /// Saved wizard context for this panel. ReportName, ReportDescription and
        /// MovingAverageWindowSize all read through it, so its setter raises notifications for each
        /// of them.
        /// </summary>
        private ThreeBandReportWizardContext _result;
        private string _fileId;
        private IFileKey _fileKey;
        private IReportRetrievalRequest _request;
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Raw report text. When set, LoadImportedReport parses it instead of reading
        /// ImportedReport.Path, and the updatable branch of Update returns early instead of reading
        /// the set data file again.
        /// </summary>
        private string _setData;
        /// <summary>
        /// Makes Initialize run once, so the wizard opens on the first store update and not on
        /// later ones.
        /// </summary>
        private bool _initialized;
        private bool _isLoading;
        private bool _userCanExportReport;
        private bool _hasResults;
        private string _errorMessage;
        private bool _didResize;
        private bool _allowExport;
        private bool _isImportedReport;
        private int _order;
        private int _displayOrder;
        private bool _isDragging;
        private bool _isDropTarget;
        private string _seriesToSelect;
        private int _leftMargin;
        private ObservableCollection<ReportGraphTypeModel> _graphTypes;
        private ReportGraphTypeModel _selectedGraphType;
        private ThreeBandItem _red;
        private ThreeBandItem _green;
        private ThreeBandItem _blue;
        private ColorPaletteDisplayModel _selectedColorPalette;
        private bool _disposed;

        public List<BoreholeReportModel> Intervals
        {
            get => _intervals;
            set
            {
                if (Equals(_intervals, value))
                {
                    return;
                }

                _intervals = value;
                RaisePropertyChanged(() => Intervals);
            }
        }

        public ReportInterval SelectedInterval
        {
            get => _selectedInterval;
            set
            {
                if (Equals(_selectedInterval, value))
                {
                    return;
                }

                _selectedInterval = value;
                RaisePropertyChanged(() => SelectedInterval);
            }
        }

        public IBoreholeItemDelegate Delegate
        {
            get => _delegate;
            set
            {
                if (Equals(_delegate, value))
                {
                    return;
                }

                _delegate = value;
                // ShowSettingsCommand returns a new command object on each read, so raising it
                // here makes bindings fetch a fresh one.
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => Delegate);
            }
        }

        public string InstanceId
        {
            get => _instanceId;
            set
            {
                if (string.Equals(_instanceId, value))
                {
                    return;
                }

                _instanceId = value;
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => InstanceId);
            }
        }

        public bool ShowTooltip
        {
            get => _showTooltip;
            set
            {
                if (_showTooltip == value)
                {
                    return;
                }

                _showTooltip = value;
                RaisePropertyChanged(() => ShowTooltip);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Sensor
        {
            get => _sensor;
            set
            {
                if (string.Equals(_sensor, value))
                {
                    return;
                }

                _sensor = value;
                RaisePropertyChanged(() => Sensor);
            }
        }

        /// <summary>
        /// Falls back to "RGB Plot" when there is no Result or its name is null.
        /// </summary>
        public string ReportName => Result?.ReportName ?? "RGB Plot";

        public string ReportDescription
        {
            // A locally set description wins, then the saved Result's description, then an empty
            // string. Setting this to null therefore exposes Result's description again.
            get => _reportDescription ?? Result?.ReportDescription ?? "";
            set
            {
                if (string.Equals(_reportDescription, value))
                {
                    return;
                }

                _reportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        public ImportedReport ImportedReport
        {
            get => _importedReport;
            private set
            {
                if (Equals(_importedReport, value))
                {
                    return;
                }

                _importedReport = value;
                RaisePropertyChanged(() => ImportedReport);
            }
        }

        public BoreholeReportModel Model
        {
            get => _model;
            private set
            {
                if (Equals(_model, value))
                {
                    return;
                }

                _model = value;
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => Model);
            }
        }

        public IEnumerable<BoundaryDisplay> Boundaries
        {
            get => _boundaries;
            private set
            {
                if (Equals(_boundaries, value))
                {
                    return;
                }

                _boundaries = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => Boundaries);
            }
        }

        private IEnumerable<BoundaryDisplay> _boundaries = new List<BoundaryDisplay>();

        public bool DataLoaded
        {
            get => _dataLoaded;
            private set
            {
                if (_dataLoaded == value)
                {
                    return;
                }

                _dataLoaded = value;
                RaisePropertyChanged(() => DataLoaded);
            }
        }

        public double EndDepth
        {
            get => _endDepth;
            private set
            {
                if (_endDepth == value)
                {
                    return;
                }

                _endDepth = value;
                RaisePropertyChanged(() => EndDepth);
            }
        }

        public double StartDepth
        {
            get => _startDepth;
            private set
            {
                if (_startDepth == value)
                {
                    return;
                }

                _startDepth = value;
                RaisePropertyChanged(() => StartDepth);
            }
        }

        public bool HasLegend
        {
            get => _hasLegend;
            protected set
            {
                if (_hasLegend == value)
                {
                    return;
                }

                _hasLegend = value;
                RaisePropertyChanged(() => HasLegend);
            }
        }

        public bool ShowLegendOverride
        {
            get => _showLegendOverride;
            set
            {
                if (_showLegendOverride == value)
                {
                    return;
                }

                _showLegendOverride = value;
                RaisePropertyChanged(() => ShowLegendOverride);
            }
        }

        public bool CanChangeLegendColours => true;

        public bool UseUniqueColours
        {
            get => _useUniqueColours;
            set
            {
                if (_useUniqueColours == value)
                {
                    return;
                }

                // The setter does not write _useUniqueColours. It dispatches
                // UseUniqueReportColoursMessage to the store with InstanceId and the requested
                // value, then raises the change notification.
                Dispatch(new UseUniqueReportColoursMessage(InstanceId, value));

                RaisePropertyChanged(() => UseUniqueColours);
            }
        }

        /// <summary>
        /// Holds the legend colours that are in use, reserved or defined. UpdateLegendColours reads
        /// and fills it as it colours each series.
        /// </summary>
        private MineralLegendHolder _legendHolder = new MineralLegendHolder();
        public string AliasName => ReportName;
        /// <summary>
        /// BoundaryId mirrors FileId, so the FileId setter raises BoundaryId too.
        /// </summary>
        public string BoundaryId => FileId;

        public ICommand RetryCommand
        {
            get => _retryCommand;
            private set
            {
                if (Equals(_retryCommand, value))
                {
                    return;
                }

                _retryCommand = value;
                RaisePropertyChanged(() => RetryCommand);
            }
        }

        /// <summary>
        /// A new command is built on each read. Bindings pick up changes through the IsLoading,
        /// ErrorMessage, AllowExport and UserCanExportReport setters, which raise ExportCommand.
        /// </summary>
        public ICommand ExportCommand =>
            new MvxCommand
            (
                () =>
                {
                    // The command has no can-execute check, so the export condition is tested when
                    // it runs, and nothing happens if CanBeExported is false.
                    if (!CanBeExported)
                    {
                        return;
                    }

                    // Formatters are registered in this order: line-ending normalisation first,
                    // then null-to-empty-string conversion. The exporter then writes Model through
                    // the pipeline.
                    var pipeLine = new ReportFormatterPipeLine();
                    pipeLine.RegisterFormatter(new LineEndingNormalizerFormatter(null));
                    pipeLine.RegisterFormatter(new NullToEmptyStringReportFormatter(true));
                    _reportExporter.Export(Model, pipeLine);
                }
            );

        public bool HasSettings => true;

        public ICommand ShowSettingsCommand => new MvxCommand(ShowSettingsCommandHandler);

        private void ShowSettingsCommandHandler()
        {
            // The wizard dialog view model is loaded with projectId and boreholeId as bundle
            // parameters and cast with as.
            var modal = _loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportWizardDialogViewModel>(
                    new MvxBundle(new Dictionary<string, string>()
                    { { "projectId", ProjectId }, { "boreholeId", BoreholeId } }), null), null)
                as ThreeBandReportWizardDialogViewModel;
            // InitFromParent gives the dialog this panel and the current Result, so it can start
            // from the saved choices.
            modal.InitFromParent(this, Result);
            // The edited context comes back through Done and is applied to this panel by
            // UpdateBoundaries.
            modal.Done += (result) =>
            {
                UpdateBoundaries(result);
            };

            modal.Cancel += () =>
            {
                // clicking cancel should only remove the item if there are no boundaries
                // this is for the case that someone adds this report but gets cold feet before
                // they finish the wizard.
                if (Boundaries == null || !Boundaries.Any())
                {
                    Delegate?.RemoveItemFromBackgroundThread(this);
                }
            };

            // ShowDialog is called only after both Done and Cancel handlers are attached, so a
            // result from the dialog cannot arrive with nobody listening.
            ShowDialog(modal);
        }

        public ThreeBandReportWizardContext Result
        {
            get => _result;
            private set
            {
                if (Equals(_result, value))
                {
                    return;
                }

                _result = value;
                RaisePropertyChanged(() => ReportName);
                RaisePropertyChanged(() => AliasName);
                RaisePropertyChanged(() => ReportDescription);
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => MovingAverageWindowSize);
                RaisePropertyChanged(() => Result);
            }
        }

        /// <summary>
        /// Result is assigned first, so the MovingAverageWindowSize assignment at the end compares
        /// against the new Result's own value and changes nothing. Its notification already comes
        /// from the Result setter.
        /// </summary>
        public void UpdateBoundaries(ThreeBandReportWizardContext result)
        {
            Result = result;
            Boundaries = result.Boundaries;
            // Band choices are copied field by field onto this panel's own ThreeBandItem objects.
            // The objects created in the constructor are kept, not replaced.
            Red.SelectedLinkableDepthReport = result.Red.SelectedLinkableDepthReport;
            Red.SelectedSeries = result.Red.SelectedSeries;
            Green.SelectedLinkableDepthReport = result.Green.SelectedLinkableDepthReport;
            Green.SelectedSeries = result.Green.SelectedSeries;
            Blue.SelectedLinkableDepthReport = result.Blue.SelectedLinkableDepthReport;
            Blue.SelectedSeries = result.Blue.SelectedSeries;
            SelectedColorPalette = result.SelectedColorPalette;
            MovingAverageWindowSize = result.MovingAverageWindowSize;
            // Boundaries is raised again explicitly. The setter raises only when the reference
            // changes, and this covers a context that hands back the same collection instance.
            RaisePropertyChanged(() => Boundaries);
        }

        public string FileId
        {
            get => _fileId;
            private set
            {
                if (string.Equals(_fileId, value))
                {
                    return;
                }

                _fileId = value;
                RaisePropertyChanged(() => BoundaryId);
                RaisePropertyChanged(() => FileId);
            }
        }

        /// <summary>
        /// Assigned together with ImportedReport from ReportHelper.LoadReport in Update, and passed
        /// to the download job in LoadReport.
        /// </summary>
        private IFileKey FileKey
        {
            get => _fileKey;
            set
            {
                if (Equals(_fileKey, value))
                {
                    return;
                }

                _fileKey = value;
                RaisePropertyChanged(() => FileKey);
            }
        }

        private IReportRetrievalRequest RetrievalRequest
        {
            get => _request;
            set
            {
                if (Equals(_request, value))
                {
                    return;
                }

                _request = value;
                RaisePropertyChanged(() => RetrievalRequest);
            }
        }

        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (string.Equals(_projectId, value))
                {
                    return;
                }

                _projectId = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }

        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value))
                {
                    return;
                }

                _boreholeId = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        protected MineralLegendHolder LegendHolder
        {
            get => _legendHolder;
            set
            {
                if (Equals(_legendHolder, value))
                {
                    return;
                }

                _legendHolder = value;
                RaisePropertyChanged(() => LegendHolder);
            }
        }

        public bool HasProjectView => false;

        /// <summary>
        /// A new command is built on each read. It does nothing until Model is set; otherwise it
        /// dispatches a message naming this project, borehole and panel, then navigates to the
        /// project reports view.
        /// </summary>
        public ICommand CompareInProjectCommand => new MvxCommand(() =>
        {
            if (Model != null)
            {
                Dispatch(new ExploreSpecificReportMessage(ProjectId, BoreholeId, InstanceId));
                ShowViewModel<ProjectReportsViewModel>();
            }
        });

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                // When the panel is hidden, the side-panel hover and link properties are raised
                // first so that bindings re-read them.
                if (!value)
                {
                    RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
                    RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
                }

                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public ThreeBandReportViewModel(
            IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever,
            ICsvReportRetriever csvReportRetriever,
            IStore<AppState> store,
            IReportExporter reportExporter,
            IMvxViewModelLoader loader,
            IMineralColorResolverFactory mineralColorResolverFactory) : base(store)
        {
            _fileStore = fileStore;
            _reportRetriever = reportRetriever;
            _csvReportRetriever = csvReportRetriever;
            _reportExporter = reportExporter;
            _loader = loader;
            _mineralColorResolverFactory = mineralColorResolverFactory;
            // A fresh GUID per instance. Until InstanceId is set to a saved entry's UniqueId, the
            // lookup in Update finds no Result for this panel.
            InstanceId = Guid.NewGuid().ToString();
            // Each band gets this panel as its parent. The private band setters are not used again
            // in the shown code, so these three objects last for the panel's lifetime and are
            // disposed with it.
            Red = new ThreeBandItem(this);
            Green = new ThreeBandItem(this);
            Blue = new ThreeBandItem(this);
        }

        internal void Init(BoreholeReportModel reportOptions, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals)
        {
            if (reportOptions == null)
            {
                // A saved RGB report, opened from the report panel: Update reads it from its file.
                ImportedReport = importedReport;
                BoreholeId = importedReport.BoreholeId;
                ReportDescription = importedReport.Description;
                return;
            }

            // With report options given, the panel takes its Model, borehole and project from
            // them. CanBeExported and HasProjectView are computed values, so they are raised by
            // hand afterwards.
            Model = reportOptions;
            // An imported report's name takes precedence. For example, an imported report named
            // "Zones" gives the title "Zones", whatever the IntervalTitle is.
            Title = importedReport?.Name ?? reportOptions.IntervalTitle;
            BoreholeId = reportOptions.BoreholeId;
            ProjectId = reportOptions.ProjectId;
            RaisePropertyChanged(() => CanBeExported);
            RaisePropertyChanged(() => HasProjectView);
        }

        /// <summary>
        /// Copies the stored report options onto this view model through the configured mapping.
        /// A new plot has no original report, and then nothing is copied.
        /// </summary>
        public virtual void ManualInit(ReportDisplayOptions reportOptions)
        {
            // Identity fields are set directly before the mapping, and the mapping then copies the
            // saved report settings onto this view model.
            Title = reportOptions.Name;
            BoreholeId = reportOptions.BoreholeId;
            ProjectId = reportOptions.ProjectId;
            RaisePropertyChanged(() => CanBeExported);
            RaisePropertyChanged(() => HasProjectView);
            Mapper.Map(reportOptions.OriginalReport?.Settings, this);
        }

        /// <summary>
        /// Keeps the raw data so that later loads parse it instead of reading a file. Update's
        /// updatable branch also returns early once _setData is non-null.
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
        /// The first call takes ProjectId from the navigation state and opens the settings wizard.
        /// A Cancel there removes the panel if it still has no boundaries.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;

            ProjectId = state.NavigationState.ProjectId;

            ShowSettingsCommandHandler();
        }

        /// <summary>
        /// Runs on every store change, so each step must hold up when repeated. Nothing happens
        /// while the project has no selected workspace, or when no project in the state matches
        /// ProjectId. Result is looked up again on each pass, and it is null when no saved entry
        /// carries this InstanceId. DataLoaded is only ever set to true here, once Boundaries holds
        /// at least one item.
        /// </summary>
        protected override async void Update(AppState state)
        {
            // initialize
            Initialize(state);
            // The project is looked up by ProjectId and must have a selected workspace before any
            // loading happens.
            if (!Equals(state.GetProject(ProjectId)?.SelectedWorkspace, null))
            {
                // Finds the project record whose _id equals ProjectId, in order to read its saved
                // three-band entries.
                var data = state.Projects.ProjectsById.Values.FirstOrDefault(y =>
                    y._id == ProjectId);
                if (data == null)
                {
                    return;
                }
                // Result is reassigned on every pass; its setter raises notifications only when
                // the found entry differs from the current one.
                Result = data.ThreeBandReports.FirstOrDefault(x => x.UniqueId == InstanceId);
                // When a saved entry exists, its set report and file key are loaded and assigned
                // together from the tuple. The band and palette choices are copied next, and then
                // the entry is passed to ReportHelper.UpdateResultIfOffline.
                if (Result != null)
                {
                    (ImportedReport, FileKey) = await ReportHelper.LoadReport(_fileStore, state, ProjectId, Result.SetReportId);
                    MapInconsistentProperties();
                    await ReportHelper.UpdateResultIfOffline(Result, _fileStore, state);
                }
                // Continues only with an imported report, which can come from Init, InitWithData
                // or the load just above.
                if(ImportedReport != null)
                {
                    // load the imported report if a path is set (WorkspaceReport has no SetDataPath or we couldn't find a set report)
                    if(Result?.SetDataPath == null)
                    {
                        // This branch also runs when Result is null, since the null-conditional
                        // gives a null SetDataPath. A null parse result ends the pass.
                        var importedReport = await LoadImportedReport();
                        if (importedReport == null)
                        {
                            return;
                        }
                        // A model is built from the parsed report and the borehole looked up by
                        // BoreholeId. Init then sets Model, the title from ImportedReport and the
                        // ids from that model.
                        var model = new BoreholeReportModel(importedReport, state.BoreholeState.BoreholeLookup[BoreholeId]);
                        Init(model, ImportedReport, Intervals);

                        // if we could not find a set report, set the color to the current ViewModel
                        var depthReport = importedReport as DefaultDepthReport;
                        // The series resolve their colours through the report's resolver, as in BaseReportViewModel.
                        depthReport.MineralColorResolver = _mineralColorResolverFactory.GetResolver(ProjectId);
                        // The action captures this pass's depth report and state, so it recolours
                        // against the data loaded here.
                        _updateColoursAction = unique =>
                        {
                            LegendHolder.SetUseUniqueColours(unique, depthReport.SeriesIncludingNoValues.Count());
                            UpdateLegendColours(Model, depthReport, state.MineralState.Minerals);
                        };
                        // Legend colours are assigned in the same way whether or not a saved entry
                        // was found.
                        if (Result == null)
                        {
                            UpdateLegendColours(Model, depthReport, state.MineralState.Minerals);
                        }
                        // if we find a set report, set the color of the result VM now.
                        else
                        {
                            UpdateLegendColours(Model, depthReport, state.MineralState.Minerals);
                        }
                        // Colours are set on the series before LoadDepthReport builds boundaries
                        // from the same depth report.
                        LoadDepthReport(depthReport);
                    }
                    // if a setdataPath is set, try to load it else get the data from rbolt
                    else if (ImportedReport.Updatable)
                    {
                        // A non-null _setData means set data was already supplied or read, so
                        // later store updates do not read the file again.
                        if (_setData != null)
                        {
                            return;
                        }

                        try
                        {
                            // The set data file is read and its text kept on Result.Data and in
                            // _setData. It is then parsed according to the imported report's type.
                            string setData = await new FileOnDisk(_fileStore, Result.SetDataPath).ReadAsString();
                            Result.Data = setData;
                            _setData = setData;
                            var report = _reportRetriever.ReportForData(setData, ImportedReport.Type);
                            LoadDepthReport(report);
                            ImportedReport.Updatable = true;
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                // Any failure while reading or parsing the file falls back to
                                // fetching the report for this project, borehole and report id.
                                // _setData is set only after a successful file read, so later
                                // passes try the file again.
                                var request = new RssReportRetrievalRequest(ProjectId, BoreholeId, ImportedReport.Id);
                                var rssReport = await _reportRetriever.ReportForBorehole(request);
                                LoadDepthReport(rssReport);
                                ImportedReport.Updatable = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }

            // Reached on every pass that did not return early. Nothing here sets DataLoaded back
            // to false, so it stays true once boundaries have appeared.
            if (Boundaries.Any())
            {
                DataLoaded = true;
            }
        }

        /// <summary>
        /// Cached text is preferred over the file. An empty string counts as absent, so the file at
        /// ImportedReport.Path is read in that case too.
        /// </summary>
        private async Task<DefaultDepthReport> LoadImportedReport()
        {
            if (string.IsNullOrEmpty(_setData))
            {
                var str = await new FileOnDisk(_fileStore, ImportedReport.Path).ReadAsString();
                return _reportRetriever.ReportForData(str, ImportedReport.Type);
            }
            return _reportRetriever.ReportForData(_setData, ImportedReport.Type);
        }

        /// <summary>
        /// Shows the report's boundaries, read as a boundary report reads its own, over their
        /// depth range. DataLoaded is left to Update.
        /// </summary>
        private void LoadDepthReport(DefaultDepthReport depthReport)
        {
            // Replacing the collection raises Boundaries and ShowSettingsCommand through the
            // setter.
            Boundaries = Mosaic.Lithology.BoundaryReportViewModel.BoundariesOf(depthReport);

            if (Boundaries.Any())
            {
                // The range spans the smallest From to the largest To. Boundaries 10–20 and 15–40
                // give StartDepth 10 and EndDepth 40. With no boundaries, both values are left as
                // they were.
                StartDepth = Boundaries.Min(x => x.From);
                EndDepth = Boundaries.Max(x => x.To);
            }

            // Loading is cleared and HasResults follows whether any boundary exists. Fractions are
            // then recomputed for the current visible window before the delegate is told the data
            // is loaded.
            IsLoading = false;
            HasResults = Boundaries.Any();
            UpdateLogAndLabelLayout();
            Delegate?.DataLoaded(this);
        }

        /// <summary>
        /// Copies from the saved entry what a property-name mapping cannot: the band choices are
        /// copied field by field, since the band objects belong to this panel, and the palette.
        /// The boundaries come from the report's data instead.
        /// </summary>
        private void MapInconsistentProperties()
        {
            // Needs a non-null Result; Update calls this only inside its null check.
            Red.SelectedLinkableDepthReport = Result.Red.SelectedLinkableDepthReport;
            Red.SelectedSeries = Result.Red.SelectedSeries;
            Green.SelectedLinkableDepthReport = Result.Green.SelectedLinkableDepthReport;
            Green.SelectedSeries = Result.Green.SelectedSeries;
            Blue.SelectedLinkableDepthReport = Result.Blue.SelectedLinkableDepthReport;
            Blue.SelectedSeries = Result.Blue.SelectedSeries;
            SelectedColorPalette = Result.SelectedColorPalette;
        }


        /// <summary>
        /// RetryCommand is created on the first call and points back to this method, so a retry
        /// repeats the whole download.
        /// </summary>
        private void LoadReport()
        {
            // initialize retry command
            if (RetryCommand == null)
            {
                RetryCommand = new MvxCommand(() => LoadReport());
            }

            // State is reset before the job is scheduled: loading on, no results and no error.
            IsLoading = true;
            HasResults = false;
            ErrorMessage = null;

            // The job downloads the report for FileKey at normal priority. Its completion is
            // mapped to a DownloadReportCompleted message for this borehole.
            var job = new DownloadReportJob(_csvReportRetriever, FileKey) { JobPriority = JobPriority.Normal };
            var scheduler = new ScheduleJobMessage(job, doneJob =>
            new DownloadReportCompleted(BoreholeId, doneJob));

            // The started message is dispatched before the job is scheduled.
            Dispatch(new DownloadReportStarted(BoreholeId, job));
            Dispatch(scheduler);
        }

        /// <summary>
        /// Recalculates the Start and End percentages of a
        /// Boundary based on the current start and end depths
        /// of the log
        /// </summary>
        /// <param name="display"></param>
        private void UpdateDepthPercentages(BoundaryDisplay display)
        {
            // Fractions are left unchanged until ChangeDepthLimits has given a maximum depth above
            // zero.
            if (_maxDepth <= 0)
            {
                return;
            }

            // With a visible window of 100–200, a boundary from 125 to 150 gets a StartPercentage
            // of 0.25 and an EndPercentage of 0.5.
            display.StartPercentage = GetDepthPercentage(display.From);
            display.EndPercentage = GetDepthPercentage(display.To);
        }

        /// <summary>
        /// Returns the view to the full depth limits. It does nothing while there are no
        /// boundaries.
        /// </summary>
        private void ResetDepth()
        {
            if (!Boundaries.Any())
            {
                return;
            }

            // reset the view
            VisibleStartDepth = _minDepth;
            VisibleEndDepth = _maxDepth;

            UpdateLogAndLabelLayout();
        }

        /// <summary>
        /// Each BoundaryDisplay is updated in place. Boundaries is raised afterwards because the
        /// collection reference has not changed and the setter would not fire.
        /// </summary>
        private void UpdateLogAndLabelLayout()
        {
            foreach (var b in Boundaries)
            {
                UpdateDepthPercentages(b);
            }

            RaisePropertyChanged(() => Boundaries);
        }

        /// <summary>
        /// Timer whose tick handler, Callback, stops it again.
        /// </summary>
        private DispatcherTimer _delayRenderingTimer;

        private double _hoverDepth;


        /// <summary>
        /// Stopping the timer inside its own tick limits it to a single tick per Start.
        /// </summary>
        private void Callback(object sender, EventArgs eventArgs)
        {
            _delayRenderingTimer.Stop();
        }

        
        /// <summary>
        /// Gives each series a colour, trying these sources in order. First a colour already in use
        /// in the legend. Then a reserved colour, which cannot change. Then the colour the report's
        /// data gives the series (an RGB report's zones). Then, when no legend colours
        /// are defined yet, a mineral whose title matches the series name, ignoring case, spaces
        /// and underscores. Then, when model.File is set, a defined legend with the same short code
        /// or title. Then a mineral whose title or short code matches. Last, the next unused
        /// colour. The resolver is passed as a factory so that it is only built for ProjectId when
        /// SetColour needs it.
        /// </summary>
        private void UpdateLegendColours(BoreholeReportModel model, DefaultDepthReport depthReport, IReadOnlyCollection<Mineral> mineralLookupList)
        {
            foreach (var series in depthReport.SeriesIncludingNoValues)
            {
                // A series whose total is zero or less is marked as such when its colour is
                // registered.
                var shouldMarkZero = series.Total <= 0;
                // check in both, this will only be different from the previously calld one if it is the only
                // item in legend which is to mark the colour as the reserved legend
                if (LegendHolder.LegendInUse.ContainsKey(series.ShortCode))
                {
                    // A colour already in use for this short code is reused. Nothing further is
                    // registered for the series here.
                    var lem = LegendHolder.LegendInUse[series.ShortCode];
                    series.SetColour(lem, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                }
                else if (LegendHolder.ReservedLegends.ContainsKey(series.ShortCode))
                {
                    // reserved legends are colours which cannot change, lets auto assign here
                    var lem = LegendHolder.ReservedLegends[series.ShortCode];
                    series.SetColour(lem, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                    // A reserved colour is registered as in use only for a series with a positive
                    // total.
                    if (!shouldMarkZero)
                    {
                        LegendHolder.UseColourFor(series.ShortCode, series, shouldMarkZero);
                    }
                }
                else
                {
                    var set = series.IsColourSet;
                    // if its the only item in the legend, set the color to
                    // be the colour of a predefined legend
                    if (!set && LegendHolder.DefinedLegends.Count < 1)
                    {
                        // Spaces and underscores are stripped before comparing, without regard to
                        // case: "Iron_Oxide" on the series and "Iron Oxide" on a mineral both
                        // become "ironoxide".
                        var formattedTitle = series.Name.Replace(" ", "").Replace("_", "");

                        var firstColor = mineralLookupList.FirstOrDefault(x => x.Title.Replace(" ", "").Replace("_", "").ToLower() == formattedTitle.ToLower());
                        if (firstColor != null)
                        {
                            series.SetColour(firstColor, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                            set = true;
                        }
                    }
                    else if (!set && model?.File != null)
                    {
                        // This comparison is exact and case-sensitive, against either the short
                        // code or the title of a defined legend.
                        var firstColor = LegendHolder.DefinedLegends
                            .Where(mli => mli.ShortCode == series.Name || mli.Title == series.Name)
                            .FirstOrDefault();
                        if (firstColor != null)
                        {
                            series.SetColour(firstColor, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                            set = true;
                        }
                    }
                    // Whichever source supplied the colour, every series that reaches this branch
                    // is then passed to UseColourFor, with a flag telling whether its total is
                    // zero or less.
                    if (!set)
                    {
                        // do a quick lookup for an existing colour
                        var formattedTitle = series.Name.Replace(" ", "").Replace("_", "");

                        // The mineral title is compared exactly, while the short code is compared
                        // after stripping spaces and underscores and ignoring case. The next
                        // available colour is taken only when no mineral matches either way.
                        var firstType = mineralLookupList.FirstOrDefault(x => x.Title == series.Name || x.ShortCode.Replace(" ", "").Replace("_", "").ToLower() == formattedTitle.ToLower());
                        if (firstType != null)
                        {
                            // found a suitable colour
                            series.SetColour(firstType, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                            set = true;
                        }
                        else
                        {
                            // assign an unused colour
                            series.SetColour(LegendHolder.GetNextAvailableColour(), () => _mineralColorResolverFactory.GetResolver(ProjectId));
                        }
                    }
                    // 2nd pass catch defined unused colours
                    LegendHolder.UseColourFor(series.ShortCode, series, series.Total <= 0);
                }
            }
        }

        #region IBoreholeItem

        /// <summary>
        /// CanBeExported and ExportCommand depend on IsLoading, so both are raised with it.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(() => CanBeExported);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool UserCanExportReport
        {
            get => _userCanExportReport;
            private set
            {
                if (_userCanExportReport == value)
                {
                    return;
                }

                _userCanExportReport = value;
                RaisePropertyChanged(() => CanBeExported);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => UserCanExportReport);
            }
        }

        /// <summary>
        /// All four conditions must hold. A loaded report with AllowExport true but an ErrorMessage
        /// set cannot be exported.
        /// </summary>
        public bool CanBeExported => AllowExport && !IsLoading && !HasError && UserCanExportReport;

        public bool HasResults
        {
            get => _hasResults;
            set
            {
                if (_hasResults == value)
                {
                    return;
                }

                _hasResults = value;
                RaisePropertyChanged(() => HasResults);
            }
        }

        /// <summary>
        /// Any non-null message counts as an error, even an empty or whitespace one.
        /// </summary>
        public bool HasError => ErrorMessage != null;

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value))
                {
                    return;
                }

                _errorMessage = value;
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => CanBeExported);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => HasError);

                // Only a message with visible text clears loading and results. An empty string
                // sets HasError but leaves IsLoading unchanged.
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    IsLoading = false;
                    HasResults = false;
                }
            }
        }
        #endregion

        public double HoverDepth => _hoverDepth;

        /// <summary>
        /// Returns a fraction of the visible window, not a percentage. Depths outside the window
        /// give values below 0 or above 1, and a zero-width window makes the double division give
        /// infinity or NaN instead of throwing.
        /// </summary>
        private double GetDepthPercentage(double depth)
        {
            var range = VisibleEndDepth - VisibleStartDepth;
            var depthFrom = depth - VisibleStartDepth;
            return depthFrom / range;
        }

        #region IBoundaryItem

        /// <summary>
        /// The visible depth setters raise no notifications. Views learn of window changes through
        /// the Boundaries notification in UpdateLogAndLabelLayout.
        /// </summary>
        public double VisibleStartDepth
        {
            get => _visibleStartDepth;
            private set => _visibleStartDepth = value;
        }

        public double VisibleEndDepth
        {
            get => _visibleEndDepth;
            private set => _visibleEndDepth = value;
        }


        public bool DidResize
        {
            get => _didResize;
            set
            {
                if (_didResize == value)
                {
                    return;
                }

                _didResize = value;
                RaisePropertyChanged(() => DidResize);
            }
        }

        public bool AllowExport
        {
            get => _allowExport;
            set
            {
                if (_allowExport == value)
                {
                    return;
                }

                _allowExport = value;
                RaisePropertyChanged(() => CanBeExported);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => AllowExport);
                RaisePropertyChanged(() => AllowExport);
                RaisePropertyChanged(() => CanBeExported);
            }
        }

        public bool CanConfigure => false;
        #endregion

        #region ISourceView
        public bool IsImportedReport
        {
            get => _isImportedReport;
            set
            {
                if (_isImportedReport == value)
                {
                    return;
                }

                _isImportedReport = value;
                RaisePropertyChanged(() => IsImportedReport);
            }
        }
        #endregion

        #region IGraphDisplayOptions

        public int Order
        {
            get => _order;
            set
            {
                if (_order == value)
                {
                    return;
                }

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public int DisplayOrder
        {
            get => _displayOrder;
            set
            {
                if (_displayOrder == value)
                {
                    return;
                }

                _displayOrder = value;
                RaisePropertyChanged(() => DisplayOrder);
            }
        }

        public bool IsDragging
        {
            get => _isDragging;
            set
            {
                if (_isDragging == value)
                {
                    return;
                }

                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set
            {
                if (_isDropTarget == value)
                {
                    return;
                }

                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        public string SeriesToSelect
        {
            get => _seriesToSelect;
            set
            {
                if (string.Equals(_seriesToSelect, value))
                {
                    return;
                }

                _seriesToSelect = value;
                RaisePropertyChanged(() => SeriesToSelect);
            }
        }

        /// <summary>
        /// Upper bound applied by the Width setter.
        /// </summary>
        public int MaxWidth => 70;

        private int _width = 70;
        public int Width
        {
            get => _width;
            set
            {
                if (value == _width)
                {
                    return;
                }
                // The comparison happens before clamping. Setting 120 when the width is already 70
                // stores 70 again and still raises the notification. Values below 70 are stored as
                // given, including negative ones.
                _width = Math.Min(MaxWidth, value);
                RaisePropertyChanged(() => Width);
            }
        }

        public int LeftMargin
        {
            get => _leftMargin;
            set
            {
                if (_leftMargin == value)
                {
                    return;
                }

                _leftMargin = value;
                RaisePropertyChanged(() => LeftMargin);
            }
        }

        public void PanBy(double panDepthChange)
        {
            // A pan that would cross either limit is ignored entirely, with no partial move. With
            // limits 0–500 and a window of 450–490, a pan of +20 would end at 510 and does
            // nothing.
            if (VisibleStartDepth + panDepthChange < _minDepth)
            {
                return;
            }

            if (VisibleEndDepth + panDepthChange > _maxDepth)
            {
                return;
            }

            // update the position of the log
            ChangeVisibleDepth(VisibleStartDepth + panDepthChange, VisibleEndDepth + panDepthChange);

            // broadcast pan changed back to the control to replicate on other logs
            Delegate?.UserChangedVisibleDepth(this);
        }

        /// <summary>
        /// Only stores the limits; fractions are not recomputed. A following ChangeVisibleDepth or
        /// ResetDepth brings the layout up to date.
        /// </summary>
        public void ChangeDepthLimits(double min, double max)
        {
            _maxDepth = max;
            _minDepth = min;
        }

        /// <summary>
        /// Unlike PanBy, the window is not checked against the depth limits here.
        /// </summary>
        public void ChangeVisibleDepth(double start, double end)
        {
            VisibleStartDepth = start;
            VisibleEndDepth = end;
            UpdateLogAndLabelLayout();
        }

        /// <summary>
        /// Gives 0 when the full range is visible and approaches 1 as the view zooms in. With
        /// limits 0–400 and a window of 100–200, the result is 1 − 100/400 = 0.75. Both spans are
        /// rounded to two decimals first, and equal limits make the division give infinity or NaN.
        /// </summary>
        public double ZoomRatio()
        {
            var currentDepth = Math.Round(VisibleEndDepth - VisibleStartDepth, 2);
            var zoomLevel = Math.Round(_maxDepth - _minDepth, 2);
            var currentZoom = 1 - (currentDepth / zoomLevel);
            return currentZoom;
        }
        #endregion

        /// <summary>
        /// Supplier of the linkable reports. It is invoked on each read of LinkableDepthReports,
        /// and that property is null until SetLinkableDepthReports is called.
        /// </summary>
        private Func<ObservableCollection<DepthReportDisplayModel>> _getLinkableDepthReports;
        public virtual ObservableCollection<ReportGraphTypeModel> GraphTypes
        {
            get => _graphTypes;
            protected set
            {
                if (Equals(_graphTypes, value))
                {
                    return;
                }

                _graphTypes = value;
                RaisePropertyChanged(() => GraphTypes);
            }
        }

        public virtual ReportGraphTypeModel SelectedGraphType
        {
            get => _selectedGraphType;
            set
            {
                if (Equals(_selectedGraphType, value))
                {
                    return;
                }

                _selectedGraphType = value;
                RaisePropertyChanged(() => SelectedGraphType);
            }
        }

        private bool _isVisible = true;

        internal void SetLinkableDepthReports(Func<ObservableCollection<DepthReportDisplayModel>> value)
        {
            _getLinkableDepthReports = value;
        }

        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports => _getLinkableDepthReports?.Invoke();

        /// <summary>
        /// The band objects come from the constructor. UpdateBoundaries and
        /// MapInconsistentProperties copy values into them and do not replace them.
        /// </summary>
        public ThreeBandItem Red
        {
            get => _red;
            private set
            {
                if (Equals(_red, value))
                {
                    return;
                }

                _red = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => Red);
            }
        }

        public ThreeBandItem Green
        {
            get => _green;
            private set
            {
                if (Equals(_green, value))
                {
                    return;
                }

                _green = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => Green);
            }
        }

        public ThreeBandItem Blue
        {
            get => _blue;
            private set
            {
                if (Equals(_blue, value))
                {
                    return;
                }

                _blue = value;
                RaisePropertyChanged(() => ShowSettingsCommand);
                RaisePropertyChanged(() => Blue);
            }
        }

        public ColorPaletteDisplayModel SelectedColorPalette
        {
            get => _selectedColorPalette;
            internal set
            {
                if (Equals(_selectedColorPalette, value))
                {
                    return;
                }

                _selectedColorPalette = value;
                RaisePropertyChanged(() => SelectedColorPalette);
            }
        }

        /// <summary>
        /// No backing field: the value is read from and written to Result, and it reads 0 when
        /// there is no Result.
        /// </summary>
        public int MovingAverageWindowSize
        {
            get
            {
                return Result?.MovingAverageWindowSize ?? 0;
            }
            set
            {
                if (MovingAverageWindowSize == value)
                {
                    return;
                }
                Result.MovingAverageWindowSize = value;
                RaisePropertyChanged(() => MovingAverageWindowSize);
            }
        }

        /// <summary>
        /// Closing the panel also disposes it, which releases the three band objects.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. The bands are disposed only when
        /// called with disposing set to true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                Red.Dispose();
                Green.Dispose();
                Blue.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// The getter reads the report settings side panel's current state rather than a field
        /// here, so other code must trigger this notification when that state changes.
        /// </summary>
        public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
        }

        /// <summary>
        /// Stored and raised on change; nothing in the shown code invokes it.
        /// </summary>
        private Action<string> _openSeriesCallback;
        public Action<string> OpenSeriesCallback
        {
            get => _openSeriesCallback;
            set
            {
                if (Equals(_openSeriesCallback, value))
                {
                    return;
                }

                _openSeriesCallback = value;
                RaisePropertyChanged(() => OpenSeriesCallback);
            }
        }

        /// <summary>
        /// An RGB plot has no named data to select, hide or categorise; these do nothing.
        /// </summary>
        public void SelectNamedData(string dataName)
        {
        }

        public void ChangeNamedDataVisibility(string dataName, bool isVisible)
        {
        }

        public void ChangeCategorizationSettings(string dataName, CategorizationSettings settings)
        {
        }

        /// <summary>
        /// True while the report settings side panel's hovered depth report refers to this panel.
        /// </summary>
        public bool IsMouseOverInReportSettingsOpen
        {
            get
            {
                var reportSettingsViewModel = ReportSettingsSidePanelViewModel.GetCurrent();
                return reportSettingsViewModel?.ViewModel?.HoverOverDepthReportDisplayModel
                    ?.ViewModel == (this);
            }
        }

        public void RaiseIsLinkedInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
        }

        /// <summary>
        /// True while the report settings side panel's selected linkable depth report refers to
        /// this panel.
        /// </summary>
        public bool IsLinkedInReportSettingsOpen
        {
            get
            {
                var reportSettingsViewModel = ReportSettingsSidePanelViewModel.GetCurrent();
                return reportSettingsViewModel?.ViewModel?.SelectedLinkableDepthReport
                    ?.ViewModel == (this);
            }
        }
    }
}
