/*
 * Runs an export dialog for one project's reports and annotation logs, reading project state from
 * a Redux-style store. Update rebuilds the list of exportable items once the report status,
 * annotation state and group instances are all downloaded. It also rebuilds the borehole checklist
 * when the project's boreholes change. Selecting an exportable runs its GetBoreholes delegate,
 * which checks and enables only the boreholes that have data for that item. AcceptCommand then
 * calls the item's Export delegate: with CombineReports set, it dispatches a store action and
 * tells the user an email will follow; otherwise it exports the checked boreholes through
 * IReportExporter and closes the dialog. Setup supplies the project id that Update and both export
 * paths depend on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Report.ReportFormatters;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectReports;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    /// <summary>
    /// Update is overridden from the base component and receives the whole AppState each time it is
    /// called; the export paths use the inherited Dispatch, ShowDialog and Close.
    /// </summary>
    public class ProjectExportViewModel : MvxComponent<AppState>
    {
        private readonly IReportExporter _reportExporter;

        private string _projectId;
        /// <summary>
        /// Maps an annotation group definition id to every instance of that group across all
        /// boreholes. It is filled lazily on a cache miss in GetAnnotationBoreholes, and
        /// ExportAnnotations refuses to export when the selected id is not a key.
        /// </summary>
        private Dictionary<string, List<AnnotationGroupInstance>> _annotationBoreholes = new Dictionary<string, List<AnnotationGroupInstance>>();
        private ObservableCollection<Exportable> _exportables = new ObservableCollection<Exportable>();
        private string _subject;
        private bool _isLoading;
        private bool _isProcessing;
        private bool _combineReports;
        private string _validationError;
        private string _requestError;
        /// <summary>
        /// Holds one checklist row per project borehole. The GetBoreholes delegates change
        /// IsChecked and IsEnabled on these same objects, and GetBoreholesToExport reads the
        /// checked rows.
        /// </summary>
        private List<ExportableBorehole> _exportableBoreholes = new List<ExportableBorehole>();

        private Exportable _selectedExportable;
        private ProjectReportStatus _projectReportStatus;
        private ProjectAnnotationState _projectAnnotationState;

        public string Subject
        {
            get => _subject;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and raises a notification.
                if (string.Equals(_subject, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subject = value;
                RaisePropertyChanged(() => Subject);
            }
        }

        public string Title => "Export Reports";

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
                // Busy is computed from both flags, so it is re-announced here. AcceptCommand
                // returns a new MvxCommand on every read, so raising it makes bound views fetch a
                // fresh command.
                RaisePropertyChanged(() => Busy);
                RaisePropertyChanged(() => AcceptCommand);

                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool IsProcessing
        {
            get => _isProcessing;
            set
            {
                if (_isProcessing == value)
                {
                    return;
                }

                _isProcessing = value;
                RaisePropertyChanged(() => Busy);
                RaisePropertyChanged(() => AcceptCommand);

                RaisePropertyChanged(() => IsProcessing);
            }
        }

        public bool CombineReports
        {
            get => _combineReports;
            set
            {
                if (_combineReports == value)
                {
                    return;
                }

                _combineReports = value;
                RaisePropertyChanged(() => CombineReports);
            }
        }

        /// <summary>
        /// While either flag is true, AcceptCommand returns without exporting.
        /// </summary>
        public bool Busy => IsLoading || IsProcessing;

        public string ValidationError
        {
            get => _validationError;
            set
            {
                if (string.Equals(_validationError, value, StringComparison.Ordinal))
                {
                    return;
                }
                _validationError = value;
                // Error is derived from this value, so it is re-announced. AcceptCommand is raised
                // too because a non-blank ValidationError blocks it.
                RaisePropertyChanged(() => Error);
                RaisePropertyChanged(() => AcceptCommand);

                RaisePropertyChanged(() => ValidationError);
            }
        }

        public string RequestError
        {
            get => _requestError;
            set
            {
                if (string.Equals(_requestError, value, StringComparison.Ordinal))
                {
                    return;
                }

                _requestError = value;
                RaisePropertyChanged(() => Error);
                RaisePropertyChanged(() => RequestError);

            }
        }

        /// <summary>
        /// ValidationError takes precedence. If both are set, only ValidationError is shown, and
        /// RequestError appears only once ValidationError is null.
        /// </summary>
        public string Error => ValidationError ?? RequestError;

        public ObservableCollection<Exportable> Exportables
        {
            get => _exportables;
            set
            {
                if (Equals(_exportables, value))
                {
                    return;
                }

                _exportables = value;
                RaisePropertyChanged(() => Exportables);
            }
        }

        public List<ExportableBorehole> ExportableBoreholes
        {
            get => _exportableBoreholes;
            set
            {
                if (Equals(_exportableBoreholes, value))
                {
                    return;
                }

                _exportableBoreholes = value;
                RaisePropertyChanged(() => ExportableBoreholes);
            }
        }

        public Exportable SelectedExportable
        {
            get => _selectedExportable;
            set
            {
                if (_selectedExportable == value)
                {
                    return;
                }

                _selectedExportable = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => SelectedExportable);

                // Setting the selection to null leaves the errors and the borehole checks as they
                // were. A non-null selection clears both errors and recomputes which boreholes are
                // checked and enabled.
                if (_selectedExportable != null)
                {
                    ValidationError = null;
                    RequestError = null;
                    _selectedExportable.GetBoreholes?.Invoke();
                }
            }
        }

        public ProjectExportViewModel(IStore<AppState> store, IReportExporter reportExporter) :
            base(store)
        {
            _reportExporter = reportExporter;
        }

        /// <summary>
        /// Only stores the id; Update uses it to find the project and its annotation state, and
        /// both export paths send it to the exporter or store.
        /// </summary>
        public async void Setup(string projectId) => _projectId = projectId;

        /// <summary>
        /// Builds one Exportable per annotation group definition and one per report group, then
        /// refills Exportables in DisplayName order. Clearing and refilling the existing collection
        /// raises collection-change events on the same instance rather than a property change.
        /// </summary>
        private void ExportablesLoaded()
        {
            ValidationError = null;
            RequestError = null;

            var exportables = new List<Exportable>();

            foreach (var annotationGroup in _projectAnnotationState.AnnotationGroupDefinitions)
            {
                var exportable = new Exportable
                {
                    Id = annotationGroup._id,
                    DisplayName = annotationGroup.Name,
                    ReportTypeDescription = annotationGroup.ReportTypeDescription(),
                    GetBoreholes = () => GetAnnotationBoreholes(annotationGroup),
                    Export = ExportAnnotations
                };

                exportables.Add(exportable);
            }

            foreach (var reportGroup in _projectReportStatus.ProductDictionary)
            {
                var reportGroupProducts = reportGroup.Value;
                var exportable = new Exportable
                {
                    Id = reportGroup.Key,
                    DisplayName = reportGroupProducts.Name,
                    ReportTypeDescription = reportGroupProducts.ReportType == ReportType.MultiSeriesSelection ? "Mineral Report" : reportGroupProducts.ReportType == ReportType.Boundary ? "Boundary Report" : "Spectral Report",
                    Intervals = new ExportableOption<KeyValuePair<string, IEnumerable<BoreholeReportInfo>>>
                    {
                        Name = "Interval"
                    },
                    Sensors = new ExportableOption<KeyValuePair<string, Sensor>>
                    {
                        Name = "Sensor"
                    },
                    Export = ExportReports
                };

                // Each interval becomes an option. Sensors are gathered across all intervals,
                // deduplicated by value and kept in first-seen order. For example, interval A with
                // S1 and S2 plus interval B with S2 and S3 yields sensor options S1, S2 and S3.
                foreach (var interval in reportGroupProducts.Intervals)
                {
                    exportable.Intervals.Options.Add(interval);

                    foreach (var boreholeReportInfo in interval.Value)
                    {
                        if (exportable.Sensors.Options.Any(x => x.Value == boreholeReportInfo.SensorId))
                        {
                            continue;
                        }

                        exportable.Sensors.Options.Add(new KeyValuePair<string, Sensor>(boreholeReportInfo.SensorId.GetDescription(), boreholeReportInfo.SensorId));
                    }
                }

                // With no intervals, FirstOrDefault yields a default pair whose Value is null, and
                // GetReportBoreholes then disables every borehole.
                exportable.SelectedInterval = exportable.Intervals.Options.FirstOrDefault();
                exportable.SelectedSensor = exportable.Sensors.Options.FirstOrDefault();
                // The lambda reads SelectedInterval and SelectedSensor when it is invoked, not
                // when it is built, so a later change of selection takes effect on the next call.
                exportable.GetBoreholes = () => GetReportBoreholes(exportable.SelectedInterval, exportable.SelectedSensor);
                exportables.Add(exportable);
            }

            Exportables.Clear();

            foreach (var exportable in exportables.OrderBy(x => x.DisplayName))
            {
                Exportables.Add(exportable);
            }
        }

        /// <summary>
        /// Steps run in order: project lookup, report error check, annotation state lookup,
        /// download check, then borehole refresh. Either early return skips the borehole refresh.
        /// </summary>
        protected override void Update(AppState state)
        {
            var project = state.GetProject(_projectId);

            if (project == null)
            {
                // IsLoading is left as it was on this path.
                ValidationError = "Project not found.";
                return;
            }

            _projectReportStatus = project.ProjectReportStatus;

            if(!string.IsNullOrWhiteSpace(_projectReportStatus.ErrorMessage))
            {
                ValidationError = _projectReportStatus.ErrorMessage;
                IsLoading = false;
                return;
            }

            // This is null when the store holds no annotation state for this project.
            _projectAnnotationState = state.AnnotationState.ProjectAnnotationStates.ContainsKey(_projectId) ? state.AnnotationState.ProjectAnnotationStates[_projectId] : null;

            // All three parts must be downloaded before Exportables is built. Until then IsLoading
            // stays true, which keeps AcceptCommand inert. After that, every Update rebuilds
            // Exportables again.
            if (_projectReportStatus.Downloaded() && _projectAnnotationState.Downloaded() && _projectAnnotationState.GroupInstancesState.Downloaded())
            {
                IsLoading = false;
                ExportablesLoaded();
            }
            else
            {
                IsLoading = true;
            }

            // The borehole list is rebuilt only when LastUpdated changed and the ids or names of
            // the boreholes differ from the ones on screen.
            if (DidChange(project.LastUpdated) && !project.Boreholes.Values.Select(x => x._id + "\n" + x.Name).SequenceEqual(ExportableBoreholes.Select(x => x.BoreholeId + "\n" + x.DisplayName)))
            {
                // SequenceEqual compares in enumeration order, so the same boreholes in a
                // different order also trigger a rebuild.
                UpdateBoreholes(project.Boreholes.Values);
            }
        }

        /// <summary>
        /// Recreates every row unchecked and disabled; rows stay that way until a GetBoreholes
        /// delegate runs for a selection. The list is mutated in place, which bypasses the setter,
        /// so the change is raised by hand.
        /// </summary>
        private void UpdateBoreholes(Dictionary<string, Mosaic.BoreholeState>.ValueCollection values)
        {
            ExportableBoreholes.Clear();

            foreach (var borehole in values)
            {
                var exportable = new ExportableBorehole
                {
                    BoreholeId = borehole._id,
                    DisplayName = borehole.Name,
                    IsChecked = false,
                    IsEnabled = false
                };

                ExportableBoreholes.Add(exportable);
            }

            RaisePropertyChanged(() => ExportableBoreholes);
        }

        /// <summary>
        /// Groups instances by definition id across all boreholes. For example, if B1 has instances
        /// of G1 and G2 and B2 has G1, the result is G1 with two instances and G2 with one. With no
        /// annotation state it returns without clearing, so earlier entries remain.
        /// </summary>
        private void PopulateAnnotationBoreholeCache()
        {
            if (_projectAnnotationState == null)
            {
                return;
            }

            _annotationBoreholes.Clear();

            foreach (var borehole in _projectAnnotationState.BoreholeAnnotationStates)
            {
                foreach (var annotation in borehole.Value.AnnotationGroupInstanceStates)
                {
                    var annotationGroup = _annotationBoreholes.ContainsKey(annotation.Key) ? _annotationBoreholes[annotation.Key] : new List<AnnotationGroupInstance>();
                    annotationGroup.Add(annotation.Value.Instance);
                    _annotationBoreholes[annotation.Key] = annotationGroup;
                }
            }
        }

        /// <summary>
        /// Reads the cache and repopulates it once on a miss. If the id is still missing, instances
        /// stays empty and every borehole is unchecked and disabled. A borehole is enabled when any
        /// instance carries its BoreholeId. An exception sets ValidationError, which blocks
        /// AcceptCommand.
        /// </summary>
        public void GetAnnotationBoreholes(AnnotationGroupDefinition annotationGroupDefinition)
        {
            IEnumerable<AnnotationGroupInstance> instances = new List<AnnotationGroupInstance>();

            try
            {
                ValidationError = null;
                RequestError = null;

                if (_annotationBoreholes.ContainsKey(annotationGroupDefinition._id))
                {
                    instances = _annotationBoreholes[annotationGroupDefinition._id];
                }
                else
                {
                    PopulateAnnotationBoreholeCache();

                    if (_annotationBoreholes.ContainsKey(annotationGroupDefinition._id))
                    {
                        instances = _annotationBoreholes[annotationGroupDefinition._id];
                    }
                }

                foreach (var borehole in ExportableBoreholes)
                {
                    var enabled = instances.Any(x => x.BoreholeId == borehole.BoreholeId);
                    borehole.IsChecked = enabled;
                    borehole.IsEnabled = enabled;
                }

                IsLoading = false;
            }
            catch (Exception exc)
            {
                IsLoading = false;
                ValidationError = exc.Message;
            }
        }

        /// <summary>
        /// A borehole is enabled only when the selected interval has an entry for it with the
        /// selected sensor. For example, with an interval holding (B1, S1) and (B2, S2) and sensor
        /// S1 selected, only B1 is checked.
        /// </summary>
        private void GetReportBoreholes(KeyValuePair<string, IEnumerable<BoreholeReportInfo>> selectedInterval, KeyValuePair<string, Sensor> selectedSensor)
        {
            foreach (var borehole in ExportableBoreholes)
            {
                var enabled = selectedInterval.Value != null && selectedInterval.Value.Any(x => x.BoreholeId == borehole.BoreholeId && x.SensorId == selectedSensor.Value);
                borehole.IsChecked = enabled;
                borehole.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// IsProcessing is set before either path runs. On the combined path's success, the
        /// callback shows a message box and leaves IsProcessing set, so Busy stays true and further
        /// accepts do nothing.
        /// </summary>
        private async void ExportReports()
        {
            if (SelectedExportable == null)
            {
                ValidationError = "Please select a report to export.";
                return;
            }

            try
            {
                ValidationError = null;
                RequestError = null;
                IsProcessing = true;

                if (CombineReports)
                {
                    // The callback receives an exception on failure and null on success. A failure
                    // clears IsProcessing so the user can try again.
                    Dispatch(new GenerateProjectReportAction(_projectId, SelectedExportable.Id, SelectedExportable.SelectedInterval.Key, SelectedExportable.SelectedSensor.Value, exc => {

                        if (exc != null)
                        {
                            RequestError = exc.Message;
                            IsProcessing = false;
                        }
                        else
                        {
                            ConfirmDialogViewModel confirmViewModel = new ConfirmDialogViewModel();
                            confirmViewModel.ConfigureAsMessageBox($"Export {_selectedExportable.DisplayName}", "The report is being generated and can take a couple of minutes. \n\nYou will receive an email with the link once it is ready.", new DialogConfiguration { AcceptText = "OK", ShowReject = false });
                            ShowDialog(confirmViewModel);
                        }


                    }));

                    return;
                }

                var pipeline = new ReportFormatterPipeLine();
                pipeline.RegisterFormatter(new LineEndingNormalizerFormatter(null));
                pipeline.RegisterFormatter(new NullToEmptyStringReportFormatter(true));

                // Only checked boreholes are sent, together with the selected interval key and
                // sensor. Close runs only after the export task completes, and an exception goes
                // to the catch, which clears IsProcessing.
                await _reportExporter.Export(_projectId, SelectedExportable.Id, SelectedExportable.SelectedInterval.Key, SelectedExportable.SelectedSensor.Value, GetBoreholesToExport(), pipeline);
                Close(this);
            }
            catch (Exception e)
            {
                RequestError = e.Message;
                IsProcessing = false;
            }
        }

        /// <summary>
        /// Requires a cache entry for the selected id, which exists only after
        /// PopulateAnnotationBoreholeCache has found instances of that group.
        /// </summary>
        private async void ExportAnnotations()
        {
            if (SelectedExportable == null)
            {
                ValidationError = "Please select a report to export.";
                return;
            }

            if (!_annotationBoreholes.ContainsKey(SelectedExportable.Id))
            {
                ValidationError = "Information about the log failed to load.";
                return;
            }

            try
            {
                ValidationError = null;
                RequestError = null;
                IsProcessing = true;

                if (CombineReports)
                {
                    // firstBorehole serves only as a check that the group has at least one
                    // instance; it is not sent with the action.
                    var firstBorehole = _annotationBoreholes[SelectedExportable.Id]?.FirstOrDefault();

                    if (firstBorehole == null)
                    {
                        ValidationError = "No data to export.";
                        IsProcessing = false;
                        return;
                    }

                    Dispatch(new GenerateProjectAnnotationAction(_projectId, SelectedExportable.Id, exc =>
                    {

                        if (exc != null)
                        {
                            RequestError = exc.Message;
                            IsProcessing = false;
                        }
                        else
                        {
                            ConfirmDialogViewModel confirmViewModel = new ConfirmDialogViewModel();
                            confirmViewModel.ConfigureAsMessageBox($"Export {_selectedExportable.DisplayName}", "The report is being generated and can take a couple of minutes. \n\nYou will receive an email with the link once it is ready.", new DialogConfiguration { AcceptText = "OK", ShowReject = false });
                            ShowDialog(confirmViewModel);
                        }


                    }));

                    return;
                }

                // Without combining, the checked boreholes are exported with a view config that
                // names the selected group as the AnnotationZones provider.
                var viewConfig = new BoundaryViewConfig
                {
                    ProviderId = SelectedExportable.Id,
                    ProviderType = BoundaryDataProviders.AnnotationZones,
                    Title = SelectedExportable.DisplayName
                };

                await _reportExporter.Export(_projectId, GetBoreholesToExport(), viewConfig);
                Close(this);
            }
            catch (Exception e)
            {
                RequestError = e.Message;
                IsProcessing = false;
            }
        }

        private IEnumerable<string> GetBoreholesToExport()
        {
            // The query is lazy, so IsChecked is read only when the exporter enumerates the
            // result.
            return ExportableBoreholes.Where(x => x.IsChecked).Select(x => x.BoreholeId);
        }

        /// <summary>
        /// Closes the dialog whether or not an export is busy.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(() => Close(this));

        /// <summary>
        /// Blocked while busy, when ValidationError is non-blank, or when the selection has no
        /// Export delegate. RequestError does not block it, so a failed request can be retried.
        /// </summary>
        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            if (Busy) { return; }
            if (!string.IsNullOrWhiteSpace(ValidationError))
            {
                return;
            }

            if (SelectedExportable?.Export == null)
            {
                return;
            }
            SelectedExportable.Export();
        }
        );
    }
}
