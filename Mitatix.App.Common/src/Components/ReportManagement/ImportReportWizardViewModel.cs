/*
 * Runs a step-by-step wizard that imports a CSV file as reports for one or more boreholes of a
 * project. ImportFile reads the file into a shared ImportReportContext. Start chains the step view
 * models together, and HandleReportTypeChange rewires that chain whenever the chosen report type
 * changes. When the last step finishes, its done callback either writes one CSV report per
 * borehole through the file store and dispatches store actions, or dispatches an upload action for
 * the server. Update copies project and client details from the store state into the same context,
 * and it closes the wizard when the project or borehole can no longer be found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class ImportReportWizardViewModel : StepWizard
    {
        /// <summary>
        /// Read in Import to look up the current project before local reports are written.
        /// </summary>
        private readonly IStore<AppState> _store;
        private readonly IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// Used both to read the source CSV in ImportFile and to write the generated report files.
        /// </summary>
        private readonly IMvxFileStore _fileStore;

        /// <summary>
        /// A new command is built on each read of the property; running it clears the error shown
        /// to the user.
        /// </summary>
        public ICommand ClearErrorCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Error = null;
                });
            }
        }

        private string _clientId;
        /// <summary>
        /// Like the other string properties here, the setter compares ordinally, so PropertyChanged
        /// is raised only for a real change, including a change to or from null.
        /// </summary>
        public string ClientId
        {
            get => _clientId;
            set
            {
                if (string.Equals(_clientId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        private string _projectId;
        public string ProjectId
        {
            get => _projectId;
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private string _boreholeId;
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
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        /* STEP VIEW MODELS */
        private DepthColumnSelectionViewModel _depthVM;
        /// <summary>
        /// Kept as fields because HandleReportTypeChange relinks them after Start; the information
        /// and borehole steps never change, so Start keeps them only as locals.
        /// </summary>
        private DataColumnSelectionViewModel _dataVM;
        private BoundaryDataSelectionViewModel _boundaryVM;
        private CoreLogDataSelectionViewModel _coreLogDataVM;
        private CoreLogSchemaViewModel _coreLogSchemaVM;
        private PreviewViewModel _previewViewModel;

        /* UPLOADER VIEW MODEL */
        private LoaderViewModel _uploader;
        public LoaderViewModel Uploader
        {
            get => _uploader;
            private set
            {
                if (Equals(_uploader, value))
                {
                    return;
                }

                _uploader = value;
                RaisePropertyChanged(() => Uploader);
            }
        }

        /* CONTEXT */
        private ImportReportContext _context = new ImportReportContext();

        /* PROJECT STATE */
        private ProjectState _latestProjectState;

        /* FILE PROPERTIES */
        private string _title;
        /// <summary>
        /// Set by ImportFile and by a failed upload, and cleared by ClearErrorCommand.
        /// </summary>
        private string _error;
        private string _fileName;

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Error
        {
            get => _error;
            private set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public string FileName
        {
            get => _fileName;
            private set
            {
                if (string.Equals(_fileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        public ImportReportWizardViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store, IMvxFileStore fileStore) : base(store, viewModelLoader)
        {
            _store = store;
            _viewModelLoader = viewModelLoader;

            Uploader = new LoaderViewModel(() => { });
            _fileStore = fileStore;
        }

        /// <summary>
        /// Start reads these ids through GetViewModel, so they have to be set before Start runs.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        /// <summary>
        /// Passes the wizard's current project and borehole ids to the base loader, so every step
        /// is created for the same borehole.
        /// </summary>
        private TViewModel GetViewModel<TViewModel>() where TViewModel : class, IMvxViewModel
        {
            return GetViewModel<TViewModel>(ProjectId, BoreholeId);
        }

        /// <summary>
        /// Step order starts as information, borehole, depth, data, preview. The depth step gets
        /// its next step only from HandleReportTypeChange. The boundary and core log steps are
        /// created here but enter StepsSource only when their report type is picked.
        /// </summary>
        public override void Start()
        {
            base.Start();

            var reportInformationViewModel = GetViewModel<ReportInformationViewModel>();
            var boreholeSelectionViewModel = GetViewModel<BoreholeSelectionViewModel>();
            _depthVM = GetViewModel<DepthColumnSelectionViewModel>();
            _dataVM = GetViewModel<DataColumnSelectionViewModel>();
            _boundaryVM = GetViewModel<BoundaryDataSelectionViewModel>();
            _coreLogDataVM = GetViewModel<CoreLogDataSelectionViewModel>();
            _coreLogSchemaVM = GetViewModel<CoreLogSchemaViewModel>();

            // The information step calls this back when the user picks a report type, which
            // switches the steps that follow the depth step.
            reportInformationViewModel.SelectedReportTypeChanged = HandleReportTypeChange;

            reportInformationViewModel.SetNextStep(boreholeSelectionViewModel);
            // Gives the first step the wizard's _context instance, the same object that Update
            // fills with project and client details.
            reportInformationViewModel.Input(_context);
            reportInformationViewModel.IsSelected = true;

            boreholeSelectionViewModel.SetNextStep(_depthVM);

            _previewViewModel = GetViewModel<PreviewViewModel>();
            _previewViewModel.SetDoneCallback(DoneHandler, "DONE");
            _dataVM.SetNextStep(_previewViewModel);
            _boundaryVM.SetNextStep(_previewViewModel);

            _coreLogDataVM.SetNextStep(_coreLogSchemaVM);
            // For core log reports the schema step, not the preview, is the last step, and it
            // finishes through DoneCoreLogHandler.
            _coreLogSchemaVM.SetDoneCallback(DoneCoreLogHandler, "DONE");

            // Cleared first so that running Start again does not add the steps a second time.
            StepsSource.Clear();
            StepsSource.Add(reportInformationViewModel);
            StepsSource.Add(boreholeSelectionViewModel);
            StepsSource.Add(_depthVM);
            StepsSource.Add(_dataVM);
            StepsSource.Add(_previewViewModel);

            SelectedStep = reportInformationViewModel;
        }

        /// <summary>
        /// Returns without action if it is called before Start has created the steps. The preview
        /// is removed first and added back at the end, so it stays last. Example: from [info,
        /// borehole, depth, data, preview], choosing Boundary removes preview and data and then
        /// appends boundary and preview, giving [info, borehole, depth, boundary, preview].
        /// </summary>
        private void HandleReportTypeChange(ReportType reportType)
        {
            if (_dataVM == null || _boundaryVM == null || _depthVM == null)
            {
                return;
            }

            StepsSource.Remove(_previewViewModel);

            if (reportType == ReportType.Boundary)
            {
                _depthVM.SetNextStep(_boundaryVM);

                if (StepsSource.Contains(_dataVM))
                {
                    StepsSource.Remove(_dataVM);
                }

                if (StepsSource.Contains(_coreLogDataVM))
                {
                    StepsSource.Remove(_coreLogDataVM);
                }

                if (StepsSource.Contains(_coreLogSchemaVM))
                {
                    StepsSource.Remove(_coreLogSchemaVM);
                }

                if (!StepsSource.Contains(_boundaryVM))
                {
                    StepsSource.Add(_boundaryVM);
                }

                StepsSource.Add(_previewViewModel);
            }
            else if (reportType == ReportType.CoreLog)
            {
                // The core log branch does not add the preview back; the schema step ends this
                // flow.
                _depthVM.SetNextStep(_coreLogDataVM);

                if (StepsSource.Contains(_boundaryVM))
                {
                    StepsSource.Remove(_boundaryVM);
                }

                if (StepsSource.Contains(_dataVM))
                {
                    StepsSource.Remove(_dataVM);
                }

                if (!StepsSource.Contains(_coreLogDataVM))
                {
                    StepsSource.Add(_coreLogDataVM);
                }

                if (!StepsSource.Contains(_coreLogSchemaVM))
                {
                    StepsSource.Add(_coreLogSchemaVM);
                }
            }
            else
            {
                _depthVM.SetNextStep(_dataVM);

                if (StepsSource.Contains(_boundaryVM))
                {
                    StepsSource.Remove(_boundaryVM);
                }

                if (StepsSource.Contains(_coreLogDataVM))
                {
                    StepsSource.Remove(_coreLogDataVM);
                }

                if (StepsSource.Contains(_coreLogSchemaVM))
                {
                    StepsSource.Remove(_coreLogSchemaVM);
                }

                if (!StepsSource.Contains(_dataVM))
                {
                    StepsSource.Add(_dataVM);
                }

                StepsSource.Add(_previewViewModel);
            }

            // Tells bound views that the step list has changed.
            RaisePropertyChanged(() => StepsSource);
        }

        /// <summary>
        /// Does nothing unless a depth writer exists, at least one data column is included and at
        /// least one borehole is selected; these cases set no Error. Only a result that passes all
        /// three checks replaces _context.
        /// </summary>
        private void DoneHandler(ImportReportContext result)
        {
            if (result.DepthColumnWriter == null)
            {
                return;
            }

            var atLeastOneDataColumnIsIncluded = result.DataColumns.Any(x => x.Include);

            if (!atLeastOneDataColumnIsIncluded)
            {
                return;
            }

            var firstBorehole = result.Boreholes.FirstOrDefault();

            if (firstBorehole == null)
            {
                return;
            }

            _context = result;

            Import(result);
        }

        /// <summary>
        /// The wizard closes only when the schema step's import reports true. The drag-and-drop
        /// hint is hidden whatever the outcome, even if no import was started.
        /// </summary>
        private void DoneCoreLogHandler(ImportReportContext result)
        {
            if (result.NameColumn != null && result.ReportType == ReportType.CoreLog)
            {
                _coreLogSchemaVM.Import(done =>
                {
                    if (done)
                    {
                        Close(this);
                    }
                });
            }

            Dispatch(new HideDragDropHintMessage());
        }

        /// <summary>
        /// Marks the current step busy. The flag is cleared only when an upload fails; the other
        /// paths close the wizard.
        /// </summary>
        private void Import(ImportReportContext result)
        {
            var importedReports = new List<ImportedReport>();

            SelectedStep.IsBusy = true;

            if (ShouldReportBeStoredLocally(result))
            {
                var project = AppStateSelectors.GetProject(_store.State, ProjectId);

                ImportReportsLocally(result, importedReports, project);
            }
            else
            {
                UploadReportsToServer(result);
            }
        }

        /// <summary>
        /// Private forces local storage and Shared forces an upload. Default, and any other value,
        /// defers to the IsPrivate flag of the target collection.
        /// </summary>
        private bool ShouldReportBeStoredLocally(ImportReportContext result)
        {
            switch (result.StoredReportAccess)
            {
                case StoredReportAccessOption.Private:
                    return true;
                case StoredReportAccessOption.Shared:
                    return false;
                case StoredReportAccessOption.Default:
                default:
                    return result.ExternalReportCollection.IsPrivate;
            }
        }

        /// <summary>
        /// Existing reports are collected once, before the loop, so reports added inside it are
        /// never treated as conflicts. With Overwrite, the new report is added first and the older
        /// report for the same borehole is deleted after it. With Skip, any borehole that already
        /// has a matching report is left out completely.
        /// </summary>
        private void ImportReportsLocally(ImportReportContext result, List<ImportedReport> importedReports, ProjectState project)
        {
            var existingReports = GetExistingReports(result, project);

            foreach (var borehole in result.Boreholes)
            {
                var skipBorehole = ShouldSkipBorehole(result, existingReports, borehole);

                if (skipBorehole)
                {
                    continue;
                }

                var reportFileData = GetReportData(result, borehole);
                var importedReport = GetImportedReport(result, borehole);

                // The path written next comes from the ImportedReport, so this folder is ensured
                // on every pass before each write.
                _fileStore.EnsureFolderExists("Mitatix/ImportedReports/");
                _fileStore.WriteFile(importedReport.Path, reportFileData);

                importedReports.Add(importedReport);
                Dispatch(new AddImportedReport(importedReport));

                if (result.ConflictResolution == ConflictResolutionOption.Overwrite)
                {
                    var reportToDelete = existingReports.FirstOrDefault(x => x.BoreholeId == borehole.BoreholeId);

                    if (reportToDelete != null)
                    {
                        Dispatch(new DeleteImportedReport(reportToDelete, _fileStore));
                    }
                }
            }

            // All reports written in this run are added to the collection with one action after
            // the loop.
            var addReports = new AddReportsToExternalReportCollection(result.ExternalReportCollection, importedReports);

            Dispatch(addReports);
            Dispatch(new HideDragDropHintMessage());
            Close(this);
        }

        private List<ImportedReport> GetExistingReports(ImportReportContext result, ProjectState project)
        {
            // Matches on both type and name across every borehole in the project, not only the
            // boreholes selected for import.
            return project.Boreholes.Values.SelectMany(b => b.Reports.ImportedReports).Where(r => r.Type == result.ReportType && r.Name == result.ReportName).ToList();
        }

        /// <summary>
        /// Returns true only when the option is Skip and a report with the same type and name
        /// already exists for this borehole id.
        /// </summary>
        private bool ShouldSkipBorehole(ImportReportContext result, List<ImportedReport> existingReports, BoreholeInfo borehole)
        {
            var conflictResolutionIsSkip = result.ConflictResolution == ConflictResolutionOption.Skip;
            var skipBorehole = conflictResolutionIsSkip && existingReports.Any(x => x.BoreholeId == borehole.BoreholeId);

            return skipBorehole;
        }

        /// <summary>
        /// Builds the same CSV text as the local path for each borehole and keys it by borehole id.
        /// Dictionary.Add throws if two selected boreholes share an id.
        /// </summary>
        private void UploadReportsToServer(ImportReportContext result)
        {
            var externalCollection = result.ExternalReportCollection;
            var boreholeNameById = new Dictionary<string, string>();

            foreach (var borehole in result.Boreholes)
            {
                var reportFileData = GetReportData(result, borehole);

                boreholeNameById.Add(borehole.BoreholeId, reportFileData);
            }

            // On failure the message is shown and the busy flag is cleared, so the user can try
            // again from the same step; on success the wizard closes.
            Dispatch(new UploadAdditionalReportsToCollection(ClientId, externalCollection, boreholeNameById, exception => {
                if (exception != null)
                {
                    Error = exception.Message;
                    SelectedStep.IsBusy = false;
                }
                else
                {
                    Close(this);
                }
            }));
        }

        private ImportedReport GetImportedReport(ImportReportContext result, BoreholeInfo borehole)
        {
            // A new GUID per call gives every imported report its own id, even when the name and
            // borehole repeat.
            return new ImportedReport
            {
                Id = Guid.NewGuid().ToString(),
                Name = result.ReportName,
                BoreholeId = borehole.BoreholeId,
                ProjectId = ProjectId,
                Type = result.ReportType,
                Description = result.ReportDescription
            };
        }

        /// <summary>
        /// Produces the report text for one borehole: a heading row, then one line for each depth
        /// row that passes the borehole filter. For writer row i the parser is read at row i + 1.
        /// </summary>
        private static string GetReportData(ImportReportContext result, BoreholeInfo borehole)
        {
            Func<int, bool> evaluation;

            // With no borehole column every row belongs to every borehole. Otherwise the row's
            // cell, lower-cased, has to appear in the borehole's lower-cased values, so "BH-1"
            // matches "bh-1".
            if (result.BoreholeColumn == null)
            {
                evaluation = input => true;
            }
            else
            {
                var lowercaseNames = borehole.LowercasedRowValues;

                evaluation = input =>
                {
                    var valueLower = result.CsvParser.ValueFor(result.BoreholeColumn.Item1, input)?.ToLowerInvariant();
                    return lowercaseNames.Contains(valueLower);
                };
            }

            var includedDataColumns = new List<PotentialDataColumn>();
            var writer = result.DepthColumnWriter;
            // The writer owns this builder, so the depth heading and values it writes and the data
            // cells appended here end up in one text.
            var builder = writer.StringBuilder;

            includedDataColumns = result.DataColumns.Where(x => x.Include).ToList();

            writer.WriteHeading();

            foreach (var column in includedDataColumns)
            {
                // Item2 serves as the heading text and Item1 as the parser's column key. Example:
                // included columns Temp and Pressure add ",Temp,Pressure" after the depth heading.
                builder.Append("," + column.Column.Item2);
            }

            builder.AppendLine();

            // Depths come either from one depth column or from a pair of from and end columns.
            if (result.UseSingleDepthColumn)
            {
                writer.InitializeWithValues(result.CsvParser.DoubleValuesForColumn(result.SelectedDepthColumn.Item1));
            }
            else
            {
                writer.InitializeWithValues(result.CsvParser.DoubleValuesForColumn(result.SelectedFromDepthColumn.Item1), 
                                            result.CsvParser.DoubleValuesForColumn(result.SelectedEndDepthColumn.Item1));
            }

            for (int i = 0; i < writer.RowCount; i++)
            {
                var evaluationPassed = evaluation(i + 1);

                // Because of the && short-circuit, the writer is never asked to write rows that
                // the filter rejects. A row is also left out when WriteValuesForRow returns false.
                if (evaluationPassed && writer.WriteValuesForRow(i))
                {
                    foreach (var column in includedDataColumns)
                    {
                        // A missing value becomes an empty cell, so a row keeps its column count,
                        // for example "12.5,,3".
                        var result_value = result.CsvParser.ValueFor(column.Column.Item1, i + 1) ?? "";

                        builder.Append("," + result_value);
                    }

                    builder.AppendLine();
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Closes the wizard if the ids were never set or if the store no longer holds the borehole
        /// or the project. Otherwise it refreshes the shared context. CanShareReports is null when
        /// the project has no permission set.
        /// </summary>
        protected override void Update(AppState state)
        {
            if (ProjectId == null || BoreholeId == null)
            {
                Close(this);
                return;
            }

            var borehole = AppStateSelectors.GetBorehole(state, ProjectId, BoreholeId);
            _latestProjectState = AppStateSelectors.GetProject(state, ProjectId);

            if (borehole == null || _latestProjectState == null)
            {
                Close(this);
                return;
            }

            _context.ProjectId = ProjectId;
            _context.BoreholeId = BoreholeId;
            _context.ClientId = _latestProjectState.ClientId;
            _context.CanShareReports = _latestProjectState.PermissionSet?.CanShareReports;

            ClientId = _latestProjectState.ClientId;
        }

        public string ImportFile(string path)
        {
            // Set to the failure title first so that every early return shows it. Once a file name
            // is known, the title changes to that name, even if the extension is rejected
            // afterwards.
            Title = "Import Report Failed";

            if (string.IsNullOrWhiteSpace(path))
            {
                Error = "The file path is empty";
                return null;
            }

            // Comparing with != true treats any result other than true as a read failure.
            if (_fileStore.TryReadTextFile(path, out var data) != true)
            {
                Error = "The file could not be read, please try again.";
                return null;
            }

            // Takes the last segment after both '/' and '\'. Example: "C:\data/logs\run.CSV"
            // becomes "logs\run.CSV" and then "run.CSV".
            FileName = path.Split('/').LastOrDefault()?.Split('\\')?.LastOrDefault();

            if (FileName != null)
            {
                Title = $"Import: {FileName}";

                var split = FileName.LastIndexOf('.');

                // A dot must come after the first character and be followed by at least one
                // character. So ".csv" and "report." are both rejected, while "run.CSV" passes
                // because the extension is lower-cased before the check.
                if (split > 0 && FileName.Length > split + 1)
                {
                    var extension = FileName.Substring(split + 1).ToLowerInvariant();
                    if (extension != "csv")
                    {
                        Error = "Unsupported file format, please ensure that the file is a Comma-Separated Values (CSV) file.";
                        return null;
                    }
                }
                else
                {
                    Error = "Unsupported file format, please ensure that the file is a Comma-Separated Values (CSV) file.";
                    return null;
                }
            }
            else
            {
                Error = "Unsupported file format, please ensure that the file is a Comma-Separated Values (CSV) file.";
                return null;
            }

            // The file text is stored in the context only after every check has passed.
            _context.FileData = data;

            return null;
        }
    }
}
