/*
 * Runs an export dialog that exports either one report or all of a project's reports. Setup
 * supplies the project id and up to three export callbacks, and AcceptCommand takes the single
 * path when ExportProject is false and the bulk path otherwise. The bulk path needs the project's
 * reports downloaded first. If they are not, it dispatches a load and sets a flag, and Update,
 * which receives each new AppState, either resumes the export or shows the status error.
 * IsProcessing stays true from the start of a bulk export until it fails or the dialog closes, and
 * Subject feeds all the title and description texts.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectReports;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Report;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportExportViewModel : MvxComponent<AppState>
    {
        private readonly IReportExporter _reportExporter;

        /// <summary>
        /// Set once in Setup; Update uses it to find the project, and ExportMultiple uses it to
        /// request a report load.
        /// </summary>
        private string _projectId;
        private string _subject;
        /// <summary>
        /// Any of these callbacks may be null. A null callback turns its path into an error
        /// message, and a null bulk or combine callback also makes CanExportProject or
        /// CanCombineReports false.
        /// </summary>
        private Action _singleExportAction;
        private Func<Task> _bulkExportAction;
        private Func<Task> _combineBulkExportAction;

        public string Subject
        {
            get { return _subject; }

            set
            {
                // The static string.Equals handles null on either side, and the early return skips
                // change notifications when the value is the same.
                if (string.Equals(_subject, value))
                {
                    return;
                }

                _subject = value;

                // The three texts below are rebuilt from Subject on every get, so they must be
                // re-raised here. For example, Subject "borehole" gives Title "Export borehole"
                // and "Export all borehole(s) in this project."
                RaisePropertyChanged(() => SingleExportDescription);
                RaisePropertyChanged(() => ProjectExportDescription);
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => Subject);
            }
        }

        public string SingleExportDescription => "Export this " + Subject + " only.";
        public string ProjectExportDescription => "Export all " + Subject + "(s) in this project.";

        public string Title => "Export " + Subject;

        private bool _isProcessing;

        public bool IsProcessing
        {
            get { return _isProcessing; }

            set
            {
                if (_isProcessing == value)
                {
                    return;
                }

                _isProcessing = value;

                // Each get of AcceptCommand builds a new MvxCommand, so raising it makes bound
                // controls fetch a fresh instance.
                RaisePropertyChanged(() => Busy);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged();
            }
        }

        public bool Busy => IsProcessing;

        public bool CanExportProject => _bulkExportAction != null;

        private bool _exportProject;

        public bool ExportProject
        {
            get
            {
                return _exportProject;
            }

            set
            {
                if (_exportProject == value)
                {
                    return;
                }

                _exportProject = value;

                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged();

            }
        }

        public bool CanCombineReports => _combineBulkExportAction != null;

        private bool _combineReports;

        public bool CombineReports
        {
            get
            {
                return _combineReports;
            }

            set
            {
                if (_combineReports == value)
                {
                    return;
                }

                _combineReports = value;

                RaisePropertyChanged();
            }
        }

        private string _error;

        public string Error
        {
            get { return _error; }

            set
            {
                if (string.Equals(_error, value))
                {
                    return;
                }

                _error = value;

                RaisePropertyChanged(() => Error);
            }
        }

        public ICommand CancelCommand => new MvxCommand(() => Close(this));
        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            // A bulk export that is running or waiting for downloads keeps IsProcessing true, so
            // repeated accepts are dropped here.
            if (IsProcessing)
            {
                return;
            }

            // Clearing the old message first means any error shown belongs to this attempt.
            Error = null;

            if (ExportProject)
            {
                ExportMultiple();
            }
            else
            {
                ExportSingle();
            }
        });

        public ReportExportViewModel(
            IStore<AppState> store,
            IReportExporter reportExporter) : base(store)
        {
            _reportExporter = reportExporter;
        }

        public void Setup(string projectId, Action exportAction, Func<Task> bulkExportAction, Func<Task> combineBulkExportAction)
        {
            _projectId = projectId;
            _singleExportAction = exportAction;
            _bulkExportAction = bulkExportAction;
            _combineBulkExportAction = combineBulkExportAction;
        }

        /// <summary>
        /// True only while a report load requested by ExportMultiple is pending. Update clears it
        /// on either outcome, so each request resumes the export at most once.
        /// </summary>
        private bool _exportOnSuccess;
        /// <summary>
        /// Null until Update first finds the project; ExportMultiple treats null as not downloaded.
        /// </summary>
        private ProjectReportStatus _projectReportStatus;

        protected override void Update(AppState state)
        {
            var project = AppStateSelectors.GetProject(state, _projectId);

            if (project == null)
            {
                // The previous status is left unchanged here, so a pending export keeps waiting.
                Error = "Project not found.";
                return;
            }

            _projectReportStatus = project.ProjectReportStatus;

            if (_exportOnSuccess)
            {
                // Trace: accept with reports not downloaded sets the flag and dispatches a load. A
                // later state reporting Downloaded clears the flag and calls ExportMultiple again,
                // which now passes the download check and starts the callback.
                if (_projectReportStatus.Downloaded())
                {
                    _exportOnSuccess = false;
                    ExportMultiple();
                }
                else if (!string.IsNullOrWhiteSpace(_projectReportStatus.ErrorMessage))
                {
                    // Resetting IsProcessing re-enables accept, so the user can retry after
                    // reading the error.
                    _exportOnSuccess = false;
                    Error = _projectReportStatus.ErrorMessage;
                    IsProcessing = false;
                }
            }
        }

        private void ExportSingle()
        {
            if (_singleExportAction == null)
            {
                Error = "Export action not defined.";
                return;
            }

            // The callback runs synchronously and the dialog closes right after. With no callback
            // the dialog stays open and shows the error.
            _singleExportAction();
            Close(this);
        }

        private void ExportMultiple()
        {
            if (_bulkExportAction == null)
            {
                // Returns before IsProcessing is set, so accept stays usable.
                Error = "Bulk export action not defined.";
                return;
            }

            IsProcessing = true;

            // Until the reports are downloaded they are loaded first, and Update resumes the
            // export when they arrive. IsProcessing stays true meanwhile, so accept is ignored.
            if (_projectReportStatus == null || !_projectReportStatus.Downloaded())
            {
                _exportOnSuccess = true;
                Dispatch(Components.ActionsCreator.LoadProjectReports(_projectId));
                return;
            }

            // The callback runs on the thread pool, and CombineReports is read when the task
            // starts. Success closes the dialog. An exception re-enables accept and shows its
            // message, so the dialog stays open for a retry.
            Task.Run(async () =>
            {
                try
                {
                    if (CombineReports)
                    {
                        await _combineBulkExportAction();
                    }
                    else
                    {
                        await _bulkExportAction();
                    }

                    Close(this);
                }
                catch (Exception ex)
                {
                    IsProcessing = false;
                    Error = ex.Message;
                }
            });
        }

    }
}
