/*
 * Shows one boundary report as coloured depth intervals in a borehole mosaic and keeps its toolbar
 * commands in step with the application store. One of Init, ManualInit or InitWithData sets the
 * report's identity. Every store change then reaches UpdateAsync through Update. UpdateAsync
 * refreshes the workspace flags and reads the report once. An imported report is parsed from its
 * given text or from its file. A server report is read only after a background download job,
 * tracked through download statuses in the borehole state, has finished. The series are coloured
 * through the legend holder, paired into BoundaryDisplay intervals, and placed against the visible
 * depth window that ChangeDepthLimits, ChangeVisibleDepth and PanBy set.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ReportManagement;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Reports;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology
{
    public partial class BoundaryReportViewModel : MvxComponent<AppState>, IBoundaryItem, IBoreholeItem, IBoreholeDepthItem, IBoreholeItemStartup, IImportedReport
    {
        /// <summary>
        /// Turns imported report text into a report (ReportForData) and reads a downloaded server
        /// report (ReportForBorehole).
        /// </summary>
        private readonly IDepthReportRetriever _reportRetriever;
        /// <summary>
        /// Handed to each DownloadReportJob that LoadReport schedules.
        /// </summary>
        private readonly ICsvReportRetriever _csvReportRetriever;
        /// <summary>
        /// Used only by ExportCommand, together with a formatter pipeline.
        /// </summary>
        private readonly IReportExporter _reportExporter;
        /// <summary>
        /// Reads the imported report file at ImportedReport.Path when InitWithData supplied no
        /// text.
        /// </summary>
        private readonly IMvxFileStore _fileStore;
        /// <summary>
        /// Gives a colour resolver for a project id. The colouring code passes it to SetColour as a
        /// callback, so a resolver is requested only when a series asks for it.
        /// </summary>
        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;

        /// <summary>
        /// Depth limits set by ChangeDepthLimits. PanBy uses them as bounds, ResetDepth restores
        /// the window to them and ZoomRatio measures against them. While _maxDepth is not positive,
        /// no depth percentages are computed.
        /// </summary>
        private double _minDepth;
        private double _maxDepth;
        /// <summary>
        /// Raw report text from InitWithData. When it is not blank, LoadImportedReport parses it
        /// instead of reading the file.
        /// </summary>
        private string _setData;

        private ReportInterval _selectedInterval;
        public ReportInterval SelectedInterval
        {
            get => _selectedInterval;
            set
            {
                // The early return on an equal value appears in almost every setter of this class,
                // so bindings are notified only on a real change.
                if (Equals(_selectedInterval, value))
                {
                    return;
                }
                _selectedInterval = value;
                RaisePropertyChanged(() => SelectedInterval);
            }
        }

        private IBoreholeItemDelegate _delegate;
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
                RaisePropertyChanged(() => Delegate);
            }
        }

        private string _instanceId;
        /// <summary>
        /// The constructor sets this to a new GUID, so each instance has its own id. UpdateAsync
        /// uses it to find this report's graph in the workspace, and the unique-colour and compare
        /// messages identify the report by it.
        /// </summary>
        public string InstanceId
        {
            get => _instanceId;
            set
            {
                if (string.Equals(_instanceId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _instanceId = value;
                // The command getters build a new command each time they are read, so raising
                // their names makes bindings fetch a command that sees the new value.
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => InstanceId);
            }
        }

        private string _title;
        /// <summary>
        /// Sent as the title of every BoundaryViewConfig that the zone, core and edit commands
        /// build.
        /// </summary>
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => Title);
            }
        }

        private string _sensor;
        public string Sensor
        {
            get => _sensor;
            set
            {
                if (string.Equals(_sensor, value, StringComparison.Ordinal))
                {
                    return;
                }
                _sensor = value;
                RaisePropertyChanged(() => Sensor);
            }
        }

        private string _reportName;
        public string ReportName
        {
            get => _reportName;
            set
            {
                if (string.Equals(_reportName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportName = value;
                RaisePropertyChanged(() => AliasName);
                RaisePropertyChanged(() => ReportName);
            }
        }

        private string _reportDescription;
        public string ReportDescription
        {
            get => _reportDescription;
            set
            {
                if (string.Equals(_reportDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reportDescription = value;
                RaisePropertyChanged(() => ReportDescription);
            }
        }

        private bool _showTooltip;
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

        /// <summary>
        /// When this is not null, UpdateAsync loads the report from the imported data, and
        /// ProductId takes the imported name.
        /// </summary>
        private ImportedReport _importedReport;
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
                RaisePropertyChanged(() => ProductId);
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => ImportedReport);
            }
        }

        /// <summary>
        /// Source of the sensor type, the file type id, the project id and export data. ManualInit
        /// fills it with a minimal model that holds only File.
        /// </summary>
        private BoreholeReportModel _model;
        public BoreholeReportModel Model
        {
            get => _model;
            set
            {
                if (Equals(_model, value))
                {
                    return;
                }
                _model = value;
                RaisePropertyChanged(() => ProductId);
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => ExportCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => Model);
            }
        }

        /// <summary>
        /// Starts empty rather than null, so Any, Min and Max in LoadDepthReport and ResetDepth can
        /// run before any report has been loaded.
        /// </summary>
        private IEnumerable<BoundaryDisplay> _boundaries = Enumerable.Empty<BoundaryDisplay>();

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
                RaisePropertyChanged(() => Boundaries);
            }
        }

        private bool _dataLoaded;
        /// <summary>
        /// Set by LoadDepthReport after boundaries are shown. Once it is true, UpdateAsync only
        /// refreshes workspace flags and never reads the report again.
        /// </summary>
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

        private double _endDepth;
        /// <summary>
        /// Deepest To of the loaded boundaries. It keeps its old value when a report yields no
        /// boundaries.
        /// </summary>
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

        private double _startDepth;
        /// <summary>
        /// Shallowest From of the loaded boundaries, with the same rule as EndDepth.
        /// </summary>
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

        /// <summary>
        /// Derived from ReportName, so the ReportName setter also raises AliasName.
        /// </summary>
        public string AliasName => ReportName;

        /// <summary>
        /// Derived from FileId, so the FileId setter also raises BoundaryId.
        /// </summary>
        public string BoundaryId => FileId;

        private bool _hasLegend;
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

        private bool _showLegendOverride;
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

        /// <summary>
        /// Starts at the same value as MaxWidth.
        /// </summary>
        private int _width = 70;

        private bool _useUniqueColours;
        /// <summary>
        /// The setter does not store the value. It dispatches a message keyed by InstanceId. The
        /// value reaches the field only when UpdateAsync sees the workspace graph with this
        /// InstanceId carrying the new flag.
        /// </summary>
        public bool UseUniqueColours
        {
            get => _useUniqueColours;
            set
            {
                if (_useUniqueColours == value)
                {
                    return;
                }

                var message = new UseUniqueReportColoursMessage(InstanceId, value);
                Dispatch(message);

                RaisePropertyChanged(() => UseUniqueColours);
            }
        }

        /// <summary>
        /// Set in UpdateAsync once a report has been read. Before that it is null, so an earlier
        /// unique-colour change only updates the field and raises the property.
        /// </summary>
        private Action<bool> _updateColoursAction;

        /// <summary>
        /// Created on the first LoadReport call. Running it calls LoadReport again and schedules a
        /// new download.
        /// </summary>
        private ICommand _retryCommand;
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

        private bool _isBackground;
        /// <summary>
        /// True when the selected workspace's cross report comes from this ProductId. It turns
        /// ViewAsZonesCommand into a remove action.
        /// </summary>
        public bool IsBackground
        {
            get => _isBackground;
            set
            {
                if (_isBackground == value)
                {
                    return;
                }
                _isBackground = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => IsBackground);
            }
        }

        private bool _isOnCore;
        /// <summary>
        /// True when the workspace's boundary layer comes from this ProductId. It turns
        /// ShowOnCoreCommand into a remove action.
        /// </summary>
        public bool IsOnCore
        {
            get => _isOnCore;
            set
            {
                if (_isOnCore == value)
                {
                    return;
                }
                _isOnCore = value;
                RaisePropertyChanged(() => ShowOnCoreCommand);
                RaisePropertyChanged(() => IsOnCore);
            }
        }


        /// <summary>
        /// The imported report's name is used first, then the model's file type id as text. For
        /// example, with no import and FileTypeId 7 the result is "7". With neither, the result is
        /// null, and UpdateAsync then keeps IsBackground and IsOnCore false.
        /// </summary>
        public string ProductId
        {
            get
            {
                var t = ImportedReport?.Name;
                if (t == null && Model?.File?.FileTypeId != null)
                {
                    t = Model.File.FileTypeId.ToString();
                }
                return t;
            }
        }


        /// <summary>
        /// Backing field for the private FileKey property declared further down.
        /// </summary>
        private IFileKey _fileKey;
        /// <summary>
        /// Toggles this report as the project's cross report. When it is already the background,
        /// the command removes it; otherwise it asks the store to show it.
        /// </summary>
        public ICommand ViewAsZonesCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (IsBackground)
                    {
                        Dispatch(new RemoveCrossReportMessage(ProductId, BoreholeId));
                        return;
                    }
                    
                    // Records whether ProviderId names an imported report. EditCommand and
                    // ShowOnCoreCommand build the same dictionary.
                    var props = new Dictionary<string, object>();
                    if (ImportedReport != null)
                    {
                        props["importedReport"] = true;
                    }
                    else
                    {
                        props["importedReport"] = false;
                    }

                    // Left null when there is no model or no sensor type. Otherwise the model's
                    // sensor type is cast to the Sensor enum.
                    Sensor? sensor = null;                    
                    if (Model?.SensorType != null)
                    {
                        sensor = (Sensor)Model.SensorType;
                    }
                    // Uses the ProjectId property. Like _projectId, it is resolved only once
                    // UpdateAsync has run.
                    Dispatch(new ShowCrossReportMessage(ProjectId, new BoundaryViewConfig
                    {
                        Title = Title,
                        ProviderId = ProductId,
                        ProviderType = BoundaryDataProviders.BoundaryReport,
                        Sensor = sensor,
                        ProviderProps = props
                    }));
                });
            }
        }

        /// <summary>
        /// Offers an editable copy, because a boundary report itself cannot be changed. It does
        /// nothing unless the project's permission set allows annotation.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // CanAnnotate is refreshed from the store on every UpdateAsync, so the check
                    // follows the current project permissions.
                    if (!CanAnnotate)
                    {
                        return;
                    }

                    var props = new Dictionary<string, object>();
                    if (ImportedReport != null)
                    {
                        props["importedReport"] = true;
                    }
                    else
                    {
                        props["importedReport"] = false;
                    }

                    Sensor? sensor = null;
                    if (Model?.SensorType != null)
                    {
                        sensor = (Sensor)Model.SensorType;
                    }

                    var confirmDialog = new ConfirmDialogViewModel();
                    confirmDialog.ConfigureAsMessageBox(
                        "Create Editable Copy",
                        "This boundary report cannot be modified, but you can create a copy and then modify the copy. Do you want to create an editable copy of the boundary report?",
                        new DialogConfiguration
                        {
                            OnAccepted = () =>
                            {
                                // Runs only when the user accepts the message box. The copy dialog
                                // gets the same provider configuration that ViewAsZonesCommand
                                // would send.
                                var copyViewModel = new CopyBoundaryDataViewModel(Store, new BoundaryViewConfig
                                {
                                    Title = Title,
                                    ProviderId = ProductId,
                                    ProviderType = BoundaryDataProviders.BoundaryReport,
                                    Sensor = sensor,
                                    ProviderProps = props
                                }, "Boundary Report"
                                );
                                ShowDialog(copyViewModel);
                            }
                        });
                    // The confirmation is shown first; the copy dialog opens only from its accept
                    // callback.
                    ShowDialog(confirmDialog);
                });
            }
        }

        /// <summary>
        /// Toggles this report as the boundary layer drawn on the core image, using the same
        /// provider configuration as the cross report.
        /// </summary>
        public ICommand ShowOnCoreCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // When it is already on the core, the command removes the layer keyed by
                    // ProductId and project instead of adding a second one.
                    if (IsOnCore)
                    {
                        Dispatch(new RemoveBoundaryLayerMessage(ProductId, _projectId));
                        return;
                    }
                    var props = new Dictionary<string, object>();
                    if (ImportedReport != null)
                    {
                        props["importedReport"] = true;
                    }
                    else
                    {
                        props["importedReport"] = false;
                    }

                    Sensor? sensor = null;
                    if (Model?.SensorType != null)
                    {
                        sensor = (Sensor)Model.SensorType;
                    }

                    // The layer is drawn at half opacity, so the core image stays visible beneath
                    // it.
                    Dispatch(new ShowBoundaryLayerMessage(_projectId, new BoundaryViewConfig
                    {
                        Opacity = 0.5,
                        Title = Title,
                        ProviderId = ProductId,
                        ProviderType = BoundaryDataProviders.BoundaryReport,
                        Sensor = sensor,
                        ProviderProps = props
                    }));
                });
            }
        }

        /// <summary>
        /// Exports the model through _reportExporter. It returns at once while CanBeExported is
        /// false, that is while loading, after an error, or when export is not allowed.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (!CanBeExported)
                    {
                        return;
                    }

                    // Each export builds a fresh pipeline: line endings are normalised and nulls
                    // are written as empty strings, registered in that order.
                    var formatter = new ReportFormatterPipeLine();
                    formatter.RegisterFormatter(new LineEndingNormalizerFormatter(null));
                    formatter.RegisterFormatter(new NullToEmptyStringReportFormatter(true));
                    _reportExporter.Export(Model, formatter);
                });
            }
        }

        private string _fileId;
        /// <summary>
        /// Taken from Model.UniqueId in Init or from the options key in ManualInit.
        /// </summary>
        public string FileId
        {
            get => _fileId;
            private set
            {
                if (string.Equals(_fileId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fileId = value;
                RaisePropertyChanged(() => BoundaryId);
                RaisePropertyChanged(() => FileId);
            }
        }

        /// <summary>
        /// When it is set and there is no imported report, UpdateAsync takes the server path. Its
        /// FileId is the key into the borehole's download statuses, and the download job is created
        /// for it.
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

        private IReportRetrievalRequest _retrievalRequest;
        /// <summary>
        /// Passed to ReportForBorehole once the download status shows a finished job without an
        /// error.
        /// </summary>
        private IReportRetrievalRequest RetrievalRequest
        {
            get => _retrievalRequest;
            set
            {
                if (Equals(_retrievalRequest, value))
                {
                    return;
                }
                _retrievalRequest = value;
                RaisePropertyChanged(() => RetrievalRequest);
            }
        }

        private string _boreholeId;
        /// <summary>
        /// Selects the borehole state whose download statuses are checked, and is sent with the
        /// download and compare messages.
        /// </summary>
        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => ViewAsZonesCommand);
                RaisePropertyChanged(() => CompareInProjectCommand);
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        /// <summary>
        /// Resolved again on each UpdateAsync. Until then it is null, which ShowOnCoreCommand and
        /// the colour resolver calls would receive.
        /// </summary>
        private string _projectId;
        public string ProjectId => _projectId;

        private List<BoreholeReportModel> _intervals;
        /// <summary>
        /// Only Init sets this. A null argument leaves it null rather than empty.
        /// </summary>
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

        /// <summary>
        /// Shared colour bookkeeping: colours in use, reserved legends, defined legends and the
        /// next free colour. ManualInit can swap in a holder from the display options, so several
        /// reports can draw from the same colours.
        /// </summary>
        private MineralLegendHolder _legendHolder = new MineralLegendHolder();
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

        /// <summary>
        /// Always true; the init methods raise it so bindings pick up the view once a report is
        /// set.
        /// </summary>
        public bool HasProjectView => true;

        /// <summary>
        /// Opens the project reports view focused on this report. A model-backed report is
        /// identified by InstanceId and an imported one by its name. With neither, nothing happens.
        /// </summary>
        public ICommand CompareInProjectCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (Model != null)
                    {
                        Dispatch(new ExploreSpecificReportMessage(_projectId, BoreholeId, InstanceId));
                        ShowViewModel<ProjectReportsViewModel>();
                    }
                    else if (ImportedReport != null)
                    {
                        Dispatch(new ExploreSpecificReportMessage(_projectId, BoreholeId, ImportedReport.Name));
                        ShowViewModel<ProjectReportsViewModel>();
                    }
                });
            }
        }

        /// <summary>
        /// Each dependency is stored for later calls; no report is loaded until an init method runs
        /// and the store next calls Update.
        /// </summary>
        public BoundaryReportViewModel(IMvxFileStore fileStore, IDepthReportRetriever reportRetriever, ICsvReportRetriever csvReportRetriever, IStore<AppState> store, IReportExporter reportExporter, IMineralColorResolverFactory mineralColorResolverFactory) : base(store)
        {
            _fileStore = fileStore;
            _reportRetriever = reportRetriever;
            _csvReportRetriever = csvReportRetriever;
            _reportExporter = reportExporter;
            _mineralColorResolverFactory = mineralColorResolverFactory;

            // A fresh GUID per instance, so two views of the same report keep separate workspace
            // graphs and colour settings.
            InstanceId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// When a model is given, the imported report is ignored. When both are null, only
        /// HasProjectView is raised, and UpdateAsync later finds no source and returns.
        /// </summary>
        public void Init(BoreholeReportModel model, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals)
        {
            if (model != null)
            {
                Model = model;
                // For example, sensor title "SWIR" and alias "Boundaries" give the title "SWIR
                // Boundaries". This line and the sensor line read model.File, so the model must
                // carry a file.
                Title = $"{model.File.SensorTitle} {model.AliasName}";
                ReportName = model.AliasName;
                ReportDescription = model.Description;

                Sensor = model.File.SensorTitle;
                Intervals = intervals?.ToList();
                BoreholeId = Model.BoreholeId;
                FileId = Model.UniqueId;
                FileKey = Model.AsFileKey;
                RetrievalRequest = Model.AsRetrievalRequest();
                // The model decides whether export is allowed. CanBeExported is raised explicitly,
                // because the setter does not fire when the value is already equal.
                UserCanExportReport = Model.CanBeExported;
                RaisePropertyChanged(() => CanBeExported);
            }
            else if (importedReport != null)
            {
                ImportedReport = importedReport;
                Title = importedReport.Name;
                BoreholeId = importedReport.BoreholeId;
                ReportName = importedReport.Name;
                ReportDescription = importedReport.Description;
            }
            RaisePropertyChanged(() => HasProjectView);
        }

        /// <summary>
        /// Sets up a server report from display options instead of a model. The Model built here
        /// holds only the sensor id and file type id, which makes ProductId the file type id. The
        /// model's ProjectId is left unset, so UpdateAsync takes the project id from navigation
        /// state or keeps the previous one.
        /// </summary>
        public virtual void ManualInit(ReportDisplayOptions reportOptions)
        {
            Title = reportOptions.Name;
            ReportName = reportOptions.Name;
            BoreholeId = reportOptions.BoreholeId;
            FileId = reportOptions.Key.FileId;
            FileKey = reportOptions.Key;
            RetrievalRequest = reportOptions.RetrievalRequest;
            UserCanExportReport = reportOptions.CanBeExported;
            // When the options carry no holder, the current holder is kept.
            LegendHolder = reportOptions.LegendHolder ?? LegendHolder;
            Model = new BoreholeReportModel
            {
                File = new File
                {
                    SensorId = (int)reportOptions.SensorId,
                    FileTypeId = reportOptions.FileTypeId
                }
            };
            RaisePropertyChanged(() => CanBeExported);
            RaisePropertyChanged(() => HasProjectView);
        }

        /// <summary>
        /// The data is stored and parsed only when UpdateAsync next loads the report. BoreholeId is
        /// not set here.
        /// </summary>
        public virtual void InitWithData(ImportedReport importedReport, string data)
        {
            ImportedReport = importedReport;
            Title = importedReport.Name;
            ReportName = importedReport.Name;
            ReportDescription = importedReport.Description;
            _setData = data;
            RaisePropertyChanged(() => HasProjectView);
        }

        private bool _canAnnotate;
        /// <summary>
        /// Copied from the project's permission set on every UpdateAsync. It is false when there is
        /// no project, no permission set, or annotation is not allowed.
        /// </summary>
        public bool CanAnnotate
        {
            get => _canAnnotate;
            set
            {
                if (_canAnnotate == value)
                {
                    return;
                }
                _canAnnotate = value;
                RaisePropertyChanged(() => EditCommand);
                RaisePropertyChanged(() => CanAnnotate);
            }
        }

        /// <summary>
        /// The task from UpdateAsync is not awaited, so Update returns while a read may still be
        /// running. _isReadingReport keeps overlapping store updates from starting a second read.
        /// </summary>
        protected override void Update(AppState state)
        {
            UpdateAsync(state);
        }

        /// <summary>
        /// True only while a read is being awaited. It is set just before each await and cleared in
        /// the finally block.
        /// </summary>
        private bool _isReadingReport;

        /// <summary>
        /// Runs on every store change. It follows the selected workspace (shown as zones, shown on
        /// the core, unique colours for this report) and reads the report once: an imported report
        /// from its data or file, a server report once its download has finished; the download is
        /// started when there is none yet, and a failed one shows its error. The task ends once
        /// this pass is done, so a caller can wait for the boundaries it filled.
        /// </summary>
        public async Task UpdateAsync(AppState state)
        {
            // The project id comes from the model first, then the imported report, then the
            // navigation state. When all of these are null, the last resolved id is kept.
            _projectId = Model?.ProjectId ?? ImportedReport?.ProjectId ?? state.NavigationState.ProjectId ?? _projectId;

            var workspace = state.GetProject(_projectId)?.SelectedWorkspace;
            IsBackground = ProductId != null && workspace?.CrossReport?.ProviderId == ProductId;
            IsOnCore = ProductId != null && workspace?.BoundaryLayerConfig?.ProviderId == ProductId;
            // The comparison with true makes a missing project or permission set count as no
            // permission.
            CanAnnotate = state.GetProject(_projectId)?.PermissionSet?.CanAnnotate == true;
            var workspaceReport = workspace?.Graphs?.FirstOrDefault(x => x.UniqueId == InstanceId);
            // The field is written directly, because the public setter would dispatch the
            // unique-colour message again. The stored action then recolours an already loaded
            // report.
            if (workspaceReport != null && workspaceReport.UseUniqueColours != _useUniqueColours)
            {
                _useUniqueColours = workspaceReport.UseUniqueColours;
                _updateColoursAction?.Invoke(_useUniqueColours);
                RaisePropertyChanged(() => UseUniqueColours);
            }

            if (DataLoaded || _isReadingReport)
            {
                return;
            }

            DefaultDepthReport depthReport;
            try
            {
                // An imported report takes precedence over a file key, even when both are set.
                if (ImportedReport != null)
                {
                    _isReadingReport = true;
                    depthReport = await LoadImportedReport();
                }
                else if (FileKey != null)
                {
                    var reports = state.GetBoreholeState(_projectId, BoreholeId)?.Reports;
                    var status = default(ReportFileStatus);
                    // When there is no status for this file, a download is started unless one is
                    // already loading. The method then returns, and a later store change that
                    // carries the status resumes from here.
                    if (reports?.DownloadStatuses == null || !reports.DownloadStatuses.TryGetValue(FileKey.FileId, out status))
                    {
                        if (!IsLoading)
                        {
                            LoadReport();
                        }
                        return;
                    }

                    // While the job runs there is nothing to read yet. The completion message
                    // changes the store, and the next pass continues.
                    if (status.Downloading)
                    {
                        return;
                    }

                    // A failed download shows its message and skips the read. DataLoaded stays
                    // false, so later passes reach this point again, and RetryCommand can start a
                    // new download.
                    if (status.Exception != null)
                    {
                        ErrorMessage = status.ErrorMessage;
                        return;
                    }

                    _isReadingReport = true;
                    depthReport = await _reportRetriever.ReportForBorehole(RetrievalRequest);
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return;
            }
            finally
            {
                _isReadingReport = false;
            }

            // A null report shows nothing and leaves DataLoaded false, so the next store change
            // tries the read again.
            if (depthReport == null)
            {
                return;
            }

            // The series resolve their colours through the report's resolver, as in BaseReportViewModel.
            depthReport.MineralColorResolver = _mineralColorResolverFactory.GetResolver(_projectId);
            // Kept so a later change of unique colours can recolour this report's series.
            _updateColoursAction = unique =>
            {
                LegendHolder.SetUseUniqueColours(unique, depthReport.SeriesIncludingNoValues.Count());
                UpdateLegendColours(Model, depthReport, state.MineralState.Minerals, state.MineralState.MineralGroups);
                UpdateLogAndLabelLayout();
            };
            // Colours are set before LoadDepthReport, because each boundary takes its series as
            // its background colour.
            UpdateLegendColours(Model, depthReport, state.MineralState.Minerals, state.MineralState.MineralGroups);
            LoadDepthReport(depthReport);
        }

        /// <summary>
        /// Shows the report's boundaries (see BoundariesOf); the depth range is their extent.
        /// </summary>
        private void LoadDepthReport(DefaultDepthReport depthReport)
        {
            // Replaces the boundaries, and then sets the extent, the flags and the layout.
            // DataLoaded is set last, and the delegate is told after it.
            Boundaries = BoundariesOf(depthReport);

            // With no boundaries, Min and Max would throw, so StartDepth and EndDepth keep their
            // previous values.
            if (Boundaries.Any())
            {
                StartDepth = Boundaries.Min(x => x.From);
                EndDepth = Boundaries.Max(x => x.To);
            }

            IsLoading = false;
            HasResults = Boundaries.Any();
            UpdateLogAndLabelLayout();
            DataLoaded = true;
            Delegate?.DataLoaded(this);
        }

        /// <summary>
        /// One boundary per interval of each series, titled and coloured by that series, in depth
        /// order: a from/to series gives its intervals with a value above zero; any other series
        /// holds each interval as a start point followed by an end point.
        /// </summary>
        internal static List<BoundaryDisplay> BoundariesOf(DefaultDepthReport depthReport)
        {
            // Intervals are collected series by series and then sorted by From. OrderBy is stable,
            // so boundaries with the same From keep the order of their series.
            var boundaries = new List<BoundaryDisplay>();
            foreach (var series in depthReport.Series)
            {
                // For chip series, an interval needs a value above zero and both depths. For other
                // series, NaN marks a gap and is removed first; the remaining points are then
                // paired by position i/2. For example, keys 10, 12, 15, 18 and 20 give (10, 12)
                // and (15, 18), and the lone 20 is dropped because its group has one point.
                var intervals = series.IsChipReport
                    ? series.ChipReportItems
                        .Where(x => x.Value > 0 && x.FromDepth.HasValue && x.ToDepth.HasValue)
                        .Select(x => Tuple.Create(x.FromDepth.Value, x.ToDepth.Value))
                    : series.ItemsGapsAsNaN
                        .Where(x => !double.IsNaN(x.Value))
                        .Select((x, i) => new { x.Key, Pair = i / 2 })
                        .GroupBy(x => x.Pair)
                        .Where(x => x.Count() == 2)
                        .Select(x => Tuple.Create(x.First().Key, x.Last().Key));

                // Title and colour come from the owning series, and the series itself serves as
                // the background colour.
                boundaries.AddRange(intervals.Select(x => new BoundaryDisplay(x.Item1, x.Item2)
                {
                    Title = series.Title,
                    BackgroundColour = series
                }));
            }

            return boundaries.OrderBy(x => x.From).ToList();
        }

        /// <summary>
        /// A boundary report has no named data to select, hide or categorise; these do nothing.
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
        /// Whitespace-only text counts as no text, and the file at ImportedReport.Path is read
        /// instead. Both branches parse with the imported report's type.
        /// </summary>
        private async Task<DefaultDepthReport> LoadImportedReport()
        {
            if (string.IsNullOrWhiteSpace(_setData))
            {
                var file = new FileOnDisk(_fileStore, ImportedReport.Path);
                var data = await file.ReadAsString();
                return _reportRetriever.ReportForData(data, ImportedReport.Type);
            }
            else
            {
                return _reportRetriever.ReportForData(_setData, ImportedReport.Type);
            }
        }

        /// <summary>
        /// Starts a background download of the report file. The results arrive through the store,
        /// not as a return value.
        /// </summary>
        private void LoadReport()
        {
            if (RetryCommand == null)
            {
                RetryCommand = new MvxCommand(() => LoadReport());
            }

            // These flags put the view into its loading state, and clearing the error also clears
            // HasError, so an earlier failure no longer blocks export or shows.
            IsLoading = true;
            HasResults = false;
            ErrorMessage = null;

            // The job runs at background priority. The message carries a function that builds
            // DownloadReportCompleted for the borehole from the finished job.
            var retrievalJob = new DownloadReportJob(_csvReportRetriever, FileKey) { JobPriority = JobPriority.Background };
            var jobMessage = new ScheduleJobMessage(retrievalJob, doneJob => new DownloadReportCompleted(BoreholeId, doneJob));

            // The start message is dispatched before the job is scheduled.
            Dispatch(new DownloadReportStarted(BoreholeId, retrievalJob));
            Dispatch(jobMessage);
        }

        /// <summary>
        /// Sets the start and end fractions of one boundary within the visible window. Before the
        /// depth limits have a positive maximum, it returns and leaves the boundary's fractions
        /// unchanged.
        /// </summary>
        private void UpdateDepthPercentages(BoundaryDisplay display)
        {
            if (_maxDepth <= 0)
            {
                return;
            }

            // For example, with a visible window of 100 to 200, From 125 gives 0.25 and To 250
            // gives 1.5. Values outside 0 to 1 mean the edge lies outside the window.
            display.StartPercentage = GetDepthPercentage(display.From);
            display.EndPercentage = GetDepthPercentage(display.To);
        }

        /// <summary>
        /// Restores the visible window to the full depth limits and relays it out. Without
        /// boundaries there is nothing to place, so it returns.
        /// </summary>
        private void ResetDepth()
        {
            if (!Boundaries.Any())
            {
                return;
            }

            VisibleStartDepth = _minDepth;
            VisibleEndDepth = _maxDepth;
            UpdateLogAndLabelLayout();
        }

        /// <summary>
        /// The displays are changed in place, so assigning Boundaries would not notify. Raising the
        /// property directly makes bindings redraw with the new fractions.
        /// </summary>
        private void UpdateLogAndLabelLayout()
        {
            foreach (var boundary in Boundaries)
            {
                UpdateDepthPercentages(boundary);
            }

            RaisePropertyChanged(() => Boundaries);
        }

        /// <summary>
        /// The holder's colours in use are checked first, then the reserved legends, and only then
        /// the three steps. When no legends are defined, the mineral lookup is step 1. Step 2 runs
        /// only with defined legends and a model file.
        /// </summary>
        private void UpdateLegendColours(BoreholeReportModel model, DefaultDepthReport depthReport,
            IReadOnlyCollection<Mineral> mineralLookupList, IReadOnlyCollection<MineralGroup> mineralGroups)
        {

            // Gather legend colours
            // There are 3 steps
            // 1. Go through all series and use any colours from the definition if they have been specified
            // 2. Go through series and use any similarly named minerals if we don't have any colours
            // 3. Go through series and use default colours from legend order for those missing colours
            foreach (var series in depthReport.SeriesIncludingNoValues)
            {
                // A series with a total of zero or less counts as empty. This affects how the
                // holder marks its colour.
                var seriesIsEmpty = series.Total <= 0;

                // If we've already resolved a colour for this series we can just use it as is, otherwise
                // continue to resolve colours based on legends
                if (LegendHolder.LegendInUse.ContainsKey(series.ShortCode))
                {
                    var reservedLegend = LegendHolder.LegendInUse[series.ShortCode];
                    series.SetColour(reservedLegend, () => _mineralColorResolverFactory.GetResolver(_projectId));
                    continue;
                }

                // A reserved colour is always applied. It is entered into the holder only for a
                // series that has values, so an empty series does not claim it.
                if (LegendHolder.ReservedLegends.ContainsKey(series.ShortCode))
                {
                    var reservedLegend = LegendHolder.ReservedLegends[series.ShortCode];
                    series.SetColour(reservedLegend, () => _mineralColorResolverFactory.GetResolver(_projectId));

                    // Add the colour to the dictionary and mark it as used depending
                    // upon empty state. If series is empty mark as used only
                    if (!seriesIsEmpty)
                    {
                        LegendHolder.UseColourFor(series.ShortCode, series, seriesIsEmpty);
                    }
                    continue;
                }

                // 1. Determine if the series exists in the defined legend
                // only do this if we don't have a legend in use, otherwise
                // for defined legends we'll want to keep track of minerals used
                var colourResolved = series.IsColourSet;
                // IsColourSet skips all lookups when the series already has a colour from its
                // definition.
                if (!colourResolved && LegendHolder.DefinedLegends.Count < 1)
                {
                    // We don't have any predefined mineral, use the mineral colour if we have one
                    var mineralColour = GetMineralColour(series.Name, mineralLookupList, mineralGroups);
                    if (mineralColour != null)
                    {
                        series.SetColour(mineralColour, () => _mineralColorResolverFactory.GetResolver(_projectId));
                        colourResolved = true;
                    }
                }
                else if (!colourResolved)
                {
                    // 2. Grab any similar minerals to our series
                    if (model?.File != null)
                    {
                        // A defined legend matches when its short code or its title equals the
                        // series name exactly, with case and spacing compared as they are.
                        var similarLegend =
                            LegendHolder.DefinedLegends.Where(
                                mli => mli.ShortCode == series.Name || mli.Title == series.Name).FirstOrDefault();
                        if (similarLegend != null)
                        {
                            series.SetColour(similarLegend, () => _mineralColorResolverFactory.GetResolver(_projectId));
                            colourResolved = true;
                        }
                    }
                }

                // 3. Get a default colour
                if (!colourResolved)
                {
                    // This retries the mineral lookup, because that lookup was not tried when
                    // defined legends exist. When it still fails, the holder's next available
                    // colour is used.
                    var mineralColour = GetMineralColour(series.Name, mineralLookupList, mineralGroups);
                    if (mineralColour != null)
                    {
                        series.SetColour(mineralColour, () => _mineralColorResolverFactory.GetResolver(_projectId));
                        colourResolved = true;
                    } else
                    {
                        var colour = LegendHolder.GetNextAvailableColour();
                        series.SetColour(colour, () => _mineralColorResolverFactory.GetResolver(_projectId));
                    }
                }

                // Every series that reaches this point is recorded with its empty flag, including
                // those coloured by the default step.
                LegendHolder.UseColourFor(series.ShortCode, series, series.Total <= 0);
            }
        }

        /// <summary>
        /// Matches a series name to a mineral title first and then to a mineral group title,
        /// ignoring spaces, underscores and case. For example, "Iron Oxide" and "iron_oxide" both
        /// become "ironoxide". It returns null when neither list matches.
        /// </summary>
        private IMineralColour GetMineralColour(string mineral, IReadOnlyCollection<Mineral> mineralLookupList, IReadOnlyCollection<MineralGroup> mineralGroups)
        {
            // Mineral definitions rarely exist as concatenated formatted, so let's remove spaces and underscores
            var formattedTitle = mineral.Replace(" ", "").Replace("_", "");

            // Find the colour in the legend
            IMineralColour colour = mineralLookupList.FirstOrDefault(x => x.Title.Replace(" ", "").Replace("_", "").ToLower() == formattedTitle.ToLower());
            if (colour == null)
            {
                colour = mineralGroups.FirstOrDefault(x => x.Title.Replace(" ", "").Replace("_", "").ToLower() == formattedTitle.ToLower());
            }

            return colour;
        }


        private bool _isLoading;
        /// <summary>
        /// Set by LoadReport and cleared by LoadDepthReport or by a non-blank error. Its setter
        /// also refreshes the export state.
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

        private bool _userCanExportReport;
        /// <summary>
        /// Comes from the model or the display options, and is one of the four conditions of
        /// CanBeExported.
        /// </summary>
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
        /// Export needs all four: AllowExport, no loading, no error and permission. AllowExport
        /// starts false, so export stays off until a host enables it.
        /// </summary>
        public bool CanBeExported => AllowExport && !IsLoading && !HasError && UserCanExportReport;

        private bool _hasResults;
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
        /// Any non-null message counts, including an empty one.
        /// </summary>
        public bool HasError => ErrorMessage != null;

        private string _errorMessage;
        /// <summary>
        /// A non-blank message also ends the loading state and clears HasResults. Null or
        /// whitespace changes only the error itself.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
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

                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    IsLoading = false;
                    HasResults = false;
                }
            }
        }


        private double _hoverDepth;
        public double HoverDepth => _hoverDepth;

        /// <summary>
        /// Determines the depth percentage against the total span of depths
        /// </summary>
        private double GetDepthPercentage(double depth)
        {
            var totalDepth = VisibleEndDepth - VisibleStartDepth;
            return (depth - VisibleStartDepth) / totalDepth;
        }

        private double _visibleStartDepth;
        /// <summary>
        /// Neither window setter raises a change. Views see a new window through the Boundaries
        /// notification in UpdateLogAndLabelLayout.
        /// </summary>
        public double VisibleStartDepth
        {
            get => _visibleStartDepth;
            private set => _visibleStartDepth = value;
        }

        private double _visibleEndDepth;
        public double VisibleEndDepth
        {
            get => _visibleEndDepth;
            private set => _visibleEndDepth = value;
        }

        private bool _didResize;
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

        private bool _allowExport;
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

        private bool _isImportedReport;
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

        private int _order;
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

        private int _displayOrder;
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

        private bool _isDragging;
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

        private bool _isDropTarget;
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

        private string _seriesToSelect;
        public string SeriesToSelect
        {
            get => _seriesToSelect;
            set
            {
                if (string.Equals(_seriesToSelect, value, StringComparison.Ordinal))
                {
                    return;
                }

                _seriesToSelect = value;
                RaisePropertyChanged(() => SeriesToSelect);
            }
        }

        public int MaxWidth => 70;
        /// <summary>
        /// Values above MaxWidth are stored as MaxWidth; for example, 90 becomes 70. Smaller values
        /// are stored as given.
        /// </summary>
        public int Width
        {
            get => _width;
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

        private int _leftMargin;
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


        private Action<string> _openSeriesCallback = null;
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
        /// The whole pan is rejected when either edge would leave the depth limits; there is no
        /// partial move. For example, with limits 0 to 100 and a window of 80 to 95, a pan of +10
        /// would end at 105, so nothing changes. The delegate is told only about pans that were
        /// applied.
        /// </summary>
        public void PanBy(double panDepthChange)
        {
            if (VisibleStartDepth + panDepthChange < _minDepth)
            {
                return;
            }
            if (VisibleEndDepth + panDepthChange > _maxDepth)
            {
                return;
            }
            ChangeVisibleDepth(VisibleStartDepth + panDepthChange, VisibleEndDepth + panDepthChange);
            Delegate?.UserChangedVisibleDepth(this);
        }

        /// <summary>
        /// Only stores the limits. Layout changes at the next ChangeVisibleDepth, ResetDepth or
        /// pan.
        /// </summary>
        public void ChangeDepthLimits(double min, double max)
        {
            _maxDepth = max;
            _minDepth = min;
        }

        /// <summary>
        /// Sets both window edges before relaying out, so the percentages use the new pair
        /// together.
        /// </summary>
        public void ChangeVisibleDepth(double start, double end)
        {
            VisibleStartDepth = start;
            VisibleEndDepth = end;
            UpdateLogAndLabelLayout();
        }

        /// <summary>
        /// The result is zero when the whole range is visible and approaches 1 when zoomed in. For
        /// example, limits 0 to 200 and a window of 50 to 100 give 1 - 50/200 = 0.75. Both spans
        /// are rounded to two decimals first.
        /// </summary>
        public double ZoomRatio()
        {
            var visibleDepth = Math.Round(VisibleEndDepth - VisibleStartDepth, 2);
            var totalDepth = Math.Round(_maxDepth - _minDepth, 2);
            return 1 - (visibleDepth / totalDepth);
        }

        private ObservableCollection<ReportGraphTypeModel> _graphTypes;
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

        private ReportGraphTypeModel _selectedGraphType;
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
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public ICommand ShowSettingsCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                });
            }
        }

        /// <summary>
        /// IsMouseOverInReportSettingsOpen is computed from the current side panel, so outside code
        /// calls this to make bindings read it again.
        /// </summary>
        public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
        }

        /// <summary>
        /// True only when the report the current settings side panel is hovering over is this view
        /// model. It is false when no side panel is open.
        /// </summary>
        public bool IsMouseOverInReportSettingsOpen
        {
            get
            {
                var sidePanelViewModel = ReportSettingsSidePanelViewModel.GetCurrent();

                return sidePanelViewModel?.ViewModel?.HoverOverDepthReportDisplayModel?.ViewModel == this;
            }
        }

        /// <summary>
        /// Like the hover check, the linked flag is computed on read, so it is refreshed only when
        /// this is called.
        /// </summary>
        public void RaiseIsLinkedInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
        }

        /// <summary>
        /// True only when the settings side panel's selected linkable report is this view model.
        /// </summary>
        public bool IsLinkedInReportSettingsOpen
        {
            get
            {
                var sidePanelViewModel = ReportSettingsSidePanelViewModel.GetCurrent();

                return sidePanelViewModel?.ViewModel?.SelectedLinkableDepthReport?.ViewModel == this;
            }
        }
    }
}
