/*
 * Edits one report collection in a project. Initialize loads the collection's name, description
 * and sharing state, plus a dictionary of locally stored report files. AcceptCommand turns the
 * edits into share, unshare or rename actions dispatched to the store, and closes the view when
 * the chosen action reports success. Local files can be uploaded into the collection one at a time
 * or all together, and each successful upload dispatches a delete of the local copy. Update runs
 * with new app state and refills the project's collection list, the per-borehole processing rows
 * and the set of local versions still present. Initialize has to run before Update finds a project
 * or any command runs, because both read the collection and dictionary it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ReportManagement.Actions;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.General.Extensions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class EditImportedReportViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Reads local report files for upload and is passed into each DeleteImportedReport action.
        /// </summary>
        private readonly IMvxFileStore _fileStore;
        /// <summary>
        /// Supplied by Initialize, and keyed by borehole name when rebuilt from state. The key
        /// prefixes each row's display name. This class replaces the dictionary on delete, upload
        /// and state change rather than editing it in place.
        /// </summary>
        private Dictionary<string, ImportedReport> _localReports;

        private bool _busy;
        public bool Busy
        {
            get { return _busy; }
            set
            {
                if (_busy == value)
                {
                    return;
                }
                _busy = value;
                // Each command getter builds a new MvxCommand, so raising the command names lets a
                // binding re-read them and receive a fresh instance.
                RaisePropertyChanged(() => UploadAllCommand);
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Busy);
            }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            set
            {
                // string.Equals(string, string) is ordinal and treats two nulls as equal, so only
                // a real change raises Error.
                if (string.Equals(_error, value))
                {
                    return;
                }
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        private string _reportName;
        /// <summary>
        /// Edited by the view. NameExists and SaveReport compare it with the collection's
        /// DisplayName to decide whether a rename is needed.
        /// </summary>
        public string ReportName
        {
            get { return _reportName; }
            set
            {
                if (string.Equals(_reportName, value))
                {
                    return;
                }
                _reportName = value;
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ReportName);
            }
        }

        private string _reportDescription;
        public string ReportDescription
        {
            get { return _reportDescription; }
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

        private bool _shared;
        /// <summary>
        /// Starts as the inverse of IsPrivate. SaveReport compares the two: ticked on a private
        /// collection means share, and unticked on a shared one means unshare.
        /// ShowShareProcessingWarning is derived from it, so it is raised too.
        /// </summary>
        public bool Shared
        {
            get { return _shared; }
            set
            {
                if (_shared == value)
                {
                    return;
                }
                _shared = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ShowShareProcessingWarning);
                RaisePropertyChanged(() => Shared);
                RaisePropertyChanged(() => Shared);
                RaisePropertyChanged(() => ShowShareProcessingWarning);
            }
        }

        private bool _isProcessing;
        /// <summary>
        /// Set by UpdateProcessingStatus. While it is true, SaveReport skips the share and unshare
        /// paths and only checks for a rename.
        /// </summary>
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
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => IsProcessing);
            }
        }

        private bool _canShare;
        /// <summary>
        /// Set only by Initialize. CanUploadAll, each row's CanUpload, and SaveReport's share,
        /// unshare and rename paths all depend on it.
        /// </summary>
        public bool CanShare
        {
            get { return _canShare; }
            private set
            {
                if (_canShare == value)
                {
                    return;
                }
                _canShare = value;
                RaisePropertyChanged(() => CanUploadAll);
                RaisePropertyChanged(() => UploadAllCommand);
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => CanShare);
            }
        }

        private bool _hasLocalVersions;
        /// <summary>
        /// Set from the row count at the end of UpdateLocalVersionsList.
        /// </summary>
        public bool HasLocalVersions
        {
            get { return _hasLocalVersions; }
            private set
            {
                if (_hasLocalVersions == value)
                {
                    return;
                }
                _hasLocalVersions = value;
                RaisePropertyChanged(() => ShowLocalVersions);
                RaisePropertyChanged(() => CanUploadAll);
                RaisePropertyChanged(() => HasLocalVersions);
            }
        }

        private bool _isUploadingAll;
        /// <summary>
        /// True from the start of an Upload All until its callback runs or it stops early. A second
        /// Upload All while it is true returns without acting.
        /// </summary>
        public bool IsUploadingAll
        {
            get { return _isUploadingAll; }
            set
            {
                if (_isUploadingAll == value)
                {
                    return;
                }
                _isUploadingAll = value;
                RaisePropertyChanged(() => UploadAllCommand);
                RaisePropertyChanged(() => IsUploadingAll);
            }
        }

        private ObservableCollection<LocalReportInfo> _localVersions = new ObservableCollection<LocalReportInfo>();
        public ObservableCollection<LocalReportInfo> LocalVersions
        {
            get { return _localVersions; }
            set
            {
                if (Equals(_localVersions, value))
                {
                    return;
                }
                _localVersions = value;
                RaisePropertyChanged(() => UploadAllCommand);
                RaisePropertyChanged(() => LocalVersions);
            }
        }

        /// <summary>
        /// Both read IsPrivate from the collection object stored by Initialize, so local uploads
        /// stay hidden and disabled while that object is private.
        /// </summary>
        public bool ShowLocalVersions => HasLocalVersions && !_externalReportCollection.IsPrivate;

        public bool CanUploadAll => HasLocalVersions && CanShare && !_externalReportCollection.IsPrivate;

        private ObservableCollection<ExternalReportCollection> _externalReportCollections = new ObservableCollection<ExternalReportCollection>();
        public ObservableCollection<ExternalReportCollection> ExternalReportCollections
        {
            get { return _externalReportCollections; }
            set
            {
                if (Equals(_externalReportCollections, value))
                {
                    return;
                }
                _externalReportCollections = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => ExternalReportCollections);
            }
        }

        /// <summary>
        /// Keeping the collection's current name is not a clash. Any other name is checked against
        /// every listed collection, ignoring case: typing "Alpha" when a collection is named
        /// "ALPHA" returns true.
        /// </summary>
        private bool NameExists()
        {
            if (ReportName == _externalReportCollection.DisplayName)
            {
                return false;
            }
            // The list is refilled by Update, so this check is only as current as the last state
            // update.
            return ExternalReportCollections.Any(x => x.DisplayName.Equals(ReportName, StringComparison.OrdinalIgnoreCase));
        }

        private ObservableCollection<BoreholeReportStatus> _boreholeReports = new ObservableCollection<BoreholeReportStatus>();

        /// <summary>
        /// The collection being edited. SaveReport may write DisplayName on this object directly
        /// before sharing, and _importedReports is passed on with it to the share action.
        /// </summary>
        private ExternalReportCollection _externalReportCollection;
        private string _clientId;
        private IEnumerable<ImportedReport> _importedReports;


        /// <summary>
        /// Taken from the collection in Initialize; Update uses it to find the project in state.
        /// </summary>
        private string _projectId;

        public EditImportedReportViewModel(IStore<AppState> store, IMvxFileStore fileStore) : base(store)
        {
            _fileStore = fileStore;
        }

        public void Initialize(string clientId, ExternalReportCollection externalReportCollection,
            IEnumerable<ImportedReport> importedReports, bool canShare, Dictionary<string, ImportedReport> localReports)
        {
            _externalReportCollection = externalReportCollection;
            _clientId = clientId;
            _importedReports = importedReports;
            _localReports = localReports;
            _projectId = externalReportCollection.ProjectId;
            // Set before UpdateLocalVersionsList runs, because each row copies CanShare into its
            // CanUpload flag.
            CanShare = canShare;
            Shared = !_externalReportCollection.IsPrivate;
            // ReportName starts equal to DisplayName, so NameExists returns false and SaveReport
            // sends no rename until the user edits the name.
            ReportName = _externalReportCollection.DisplayName;
            ReportDescription = _externalReportCollection.Description;

            UpdateLocalVersionsList();
        }

        /// <summary>
        /// Rebuilds every row from _localReports instead of patching the list. Each row's delete
        /// and upload commands capture that row's report. CanUpload is a snapshot of CanShare and
        /// privacy taken at rebuild time.
        /// </summary>
        private void UpdateLocalVersionsList()
        {
            LocalVersions.Clear();
            foreach (var localReport in _localReports)
            {
                var info = new LocalReportInfo
                {
                    BoreholeId = localReport.Value.BoreholeId,
                    Name = localReport.Key + " - " + localReport.Value.Name,
                    LocalPath = localReport.Value.Path,
                    DeleteCommand = new MvxCommand(() => DeleteLocalVersion(localReport.Value)),
                    UploadCommand = new MvxCommand(() => UploadLocalVersion(localReport.Value)),
                    CanUpload = CanShare && !_externalReportCollection.IsPrivate,
                    IsUploading = false
                };
                LocalVersions.Add(info);
            }
            HasLocalVersions = LocalVersions.Any();

            // These raises cover cases where a setter skips notification because its value is
            // unchanged. For example, deleting one row of three leaves HasLocalVersions true.
            RaisePropertyChanged(() => LocalVersions);
            RaisePropertyChanged(() => HasLocalVersions);
            RaisePropertyChanged(() => ShowLocalVersions);
            RaisePropertyChanged(() => CanUploadAll);
        }

        /// <summary>
        /// Dispatches the delete to the store, drops the report from _localReports by Id, and
        /// rebuilds the rows. Busy is set and cleared within this one call. The single-upload
        /// callback also calls this after a successful upload.
        /// </summary>
        private void DeleteLocalVersion(ImportedReport localReport)
        {
            if (Busy) return;

            Busy = true;

            Dispatch(new DeleteImportedReport(localReport, _fileStore));

            // Update the local reports dictionary
            _localReports = _localReports
                .Where(r => r.Value.Id != localReport.Id)
                .ToDictionary(r => r.Key, r => r.Value);

            UpdateLocalVersionsList();

            Busy = false;
        }

        /// <summary>
        /// Uploads one local file into the collection under its BoreholeId. The matching row is
        /// found by LocalPath so progress can be shown; if no row matches, only the progress flag
        /// is skipped. A read failure sets Error and stops without dispatching.
        /// </summary>
        private void UploadLocalVersion(ImportedReport localReport)
        {
            if (Busy) return;

            if (!CanShare || _externalReportCollection.IsPrivate)
            {
                Error = "You don't have permission to upload this report or the collection must be shared first.";
                return;
            }

            var localReportInfo = LocalVersions.FirstOrDefault(lr => lr.LocalPath == localReport.Path);
            if (localReportInfo != null)
            {
                localReportInfo.IsUploading = true;
            }

            string fileContent;
            if (!_fileStore.TryReadTextFile(localReport.Path, out fileContent))
            {
                Error = "Failed to read local report file.";
                if (localReportInfo != null)
                {
                    localReportInfo.IsUploading = false;
                }
                return;
            }

            var boreholeContents = new Dictionary<string, string>
            {
                {localReport.BoreholeId, fileContent}
            };

            // On success the local copy is removed through DeleteLocalVersion and Error is
            // cleared. On failure the file stays, and the row is left ready for another try.
            Dispatch(new UploadAdditionalReportsToCollection(_clientId, _externalReportCollection, boreholeContents, exception =>
            {
                if (localReportInfo != null)
                {
                    localReportInfo.IsUploading = false;
                }

                if (exception != null)
                {
                    Error = "Failed to upload report: " + exception.NiceMessage();
                }
                else
                {
                    DeleteLocalVersion(localReport);
                    Error = null;
                }
            }));
        }

        /// <summary>
        /// Gathers every readable local file into one upload. Unreadable files are reported in
        /// Error, with the last failing path winning, but they do not stop the others. Example:
        /// with three local reports and one unreadable, two are sent, and Error names the third
        /// until the callback clears it.
        /// </summary>
        public ICommand UploadAllCommand => new MvxCommand(() =>
        {
            if (Busy || IsUploadingAll) return;

            if (!CanShare || _externalReportCollection.IsPrivate)
            {
                Error = "You don't have permission to upload reports or the collection must be shared first.";
                return;
            }

            if (!LocalVersions.Any())
            {
                Error = "No local reports to upload.";
                return;
            }

            IsUploadingAll = true;
            Error = null;

            var boreholeContents = new Dictionary<string, string>();
            var reportsToDelete = new List<ImportedReport>();

            foreach (var localReport in _localReports.Values)
            {
                string fileContent;
                if (_fileStore.TryReadTextFile(localReport.Path, out fileContent))
                {
                    // Dictionary.Add throws on a duplicate key, so two local reports sharing a
                    // BoreholeId stop the command here.
                    boreholeContents.Add(localReport.BoreholeId, fileContent);
                    reportsToDelete.Add(localReport);
                }
                else
                {
                    Error = $"Failed to read file: {localReport.Path}";
                }
            }

            // Stops only when not a single file could be read.
            if (!boreholeContents.Any())
            {
                Error = "Failed to read any local report files.";
                IsUploadingAll = false;
                return;
            }

            Dispatch(new UploadAdditionalReportsToCollection(_clientId, _externalReportCollection, boreholeContents, exception =>
            {
                IsUploadingAll = false;

                if (exception != null)
                {
                    Error = "Failed to upload reports: " + exception.NiceMessage();
                }
                else
                {
                    // Deletes are dispatched only for the reports that were read and uploaded. The
                    // dictionary is then emptied and the rows rebuilt.
                    foreach (var report in reportsToDelete)
                    {
                        Dispatch(new DeleteImportedReport(report, _fileStore));
                    }

                    _localReports = new Dictionary<string, ImportedReport>();
                    UpdateLocalVersionsList();
                    Error = null;
                }
            }));
        });

        /// <summary>
        /// Passed to borehole rows as DeleteViaParent. On success the view closes and Busy stays
        /// true. On failure Busy is cleared so the user can try again.
        /// </summary>
        public void DeleteSingle(string boreholeId)
        {
            if (Busy) return;
            Busy = true;
            Dispatch(new DeleteSingleExternalReportAction(_externalReportCollection, boreholeId, exception =>
            {
                if (exception != null)
                {
                    Error = exception.NiceMessage();
                    Busy = false;
                }
                else
                {
                    Close(this);
                }
            }));
        }

        public ICommand CancelCommand => new MvxCommand(() =>
        {
            if (Busy) return;
            // Cancel drops the edited name and leaves the caller's collection object untouched.
            ReportName = _externalReportCollection.DisplayName;
            Close(this);
        });

        public ICommand AcceptCommand => new MvxCommand(() =>
        {
            if (Busy)
            {
                return;
            }

            // The name check runs before Busy is set, so a clash leaves the form editable with the
            // message shown.
            if (NameExists())
            {
                Error = $"A report named '{ReportName}' already exists.";
                return;
            }

            Busy = true;
            Error = null;

            // Busy is cleared only on failure; on success the view closes.
            SaveReport(failure =>
            {
                if (failure != null)
                {
                    Busy = false;
                    Error = failure.NiceMessage();
                }
                else
                {
                    Close(this);
                }
            });
        });

        /// <summary>
        /// True when Shared is ticked on a collection that is still private, meaning the save will
        /// start a share.
        /// </summary>
        public bool ShowShareProcessingWarning => Shared && _externalReportCollection.IsPrivate;

        /// <summary>
        /// Dispatches at most one action whose callback reports completion. Sharing returns early
        /// with the new name set locally, so no separate rename is sent. A rename after an unshare
        /// is sent only once the unshare succeeds, so doneCallback runs once. If nothing is dispatched,
        /// the callback gets null straight away.
        /// </summary>
        private void SaveReport(Action<Exception> doneCallback)
        {
            // renameFlag stays true only when no action has taken the callback, and then the
            // callback is invoked at the end. With a private collection, Shared ticked, CanShare
            // true and nothing processing, a share is dispatched with the new name written onto
            // the collection. With a shared collection and Shared unticked, an unshare is
            // dispatched and a rename follows in its callback if the name differs. While
            // IsProcessing is true, only the rename check runs. Without CanShare nothing is
            // dispatched and the callback gets null, so Accept closes the view.
            bool renameFlag = true;
            if (!IsProcessing && CanShare)
            {
                if (Shared && _externalReportCollection.IsPrivate)
                {
                    _externalReportCollection.DisplayName = ReportName;
                    Dispatch(new ShareExternalReportCollection(_clientId, _externalReportCollection, _importedReports, doneCallback));
                    return;
                }
                if (!_externalReportCollection.IsPrivate && !Shared)
                {
                    Dispatch(new UnshareExternalReportCollection(_externalReportCollection, exception =>
                    {
                        if (exception == null && _externalReportCollection.DisplayName != ReportName)
                        {
                            Dispatch(new RenameExternalReportCollection(_externalReportCollection, ReportName, doneCallback));
                            return;
                        }
                        doneCallback?.Invoke(exception);
                    }));
                    renameFlag = false;
                    return;
                }
            }

            if (_externalReportCollection.DisplayName != ReportName && CanShare)
            {
                Dispatch(new RenameExternalReportCollection(_externalReportCollection, ReportName, doneCallback));
                renameFlag = false;
            }

            if (renameFlag && doneCallback != null)
            {
                doneCallback?.Invoke(null);
            }
        }

        protected override void Update(AppState state)
        {
            // Uses the project id stored by Initialize when it is set; otherwise it uses the
            // navigation state's project.
            var project = AppStateSelectors.GetProject(state, _projectId ?? state.NavigationState.ProjectId);

            if (project == null)
            {
                return;
            }

            // Refilled from the project on every update, so NameExists sees collections that were
            // added or renamed elsewhere.
            ExternalReportCollections.Clear();
            foreach (var externalReportCollection in project.ExternalReportCollections)
            {
                ExternalReportCollections.Add(externalReportCollection);
            }

            UpdateProcessingStatus(project);
            UpdateLocalVersionsFromState(project);
        }

        /// <summary>
        /// Keeps only the local reports whose Id still appears among some borehole's imported
        /// reports in state, rekeyed by borehole name. The rows are rebuilt only when the count
        /// changes. For example, three tracked reports with two still in state give a two-entry
        /// dictionary and rebuilt rows.
        /// </summary>
        private void UpdateLocalVersionsFromState(ProjectState project)
        {
            var localReportIds = new HashSet<string>(_localReports.Values.Select(r => r.Id));
            var updatedLocalReports = new Dictionary<string, ImportedReport>();

            foreach (var borehole in project.Boreholes.Values)
            {
                if (borehole.Reports?.ImportedReports != null)
                {
                    foreach (var report in borehole.Reports.ImportedReports)
                    {
                        if (localReportIds.Contains(report.Id))
                        {
                            // Dictionary.Add throws if two matching reports fall under the same
                            // borehole name.
                            updatedLocalReports.Add(borehole.Name, report);
                        }
                    }
                }
            }

            if (updatedLocalReports.Count != _localReports.Count())
            {
                _localReports = updatedLocalReports;
                UpdateLocalVersionsList();
            }
        }

        private void UpdateProcessingStatus(ProjectState project)
        {
            // Prefers the collection's latest copy from state, matched by _id, and falls back to
            // the object from Initialize.
            var collection = project.ExternalReportCollections.FirstOrDefault(x => x._id == _externalReportCollection._id) ??
                             _externalReportCollection;

            // The rows and IsProcessing are recomputed only when DidChange returns true for the
            // collection's DateModified.
            if (!DidChange(collection.DateModified, nameof(collection.DateModified)))
            {
                return;
            }

            BoreholeReports.Clear();

            // One borehole with the status "Processing" is enough to mark the whole collection as
            // processing.
            IsProcessing = collection.BoreholeStatus.Any(x => x.Value == "Processing");

            // Single deletes are offered only when nothing is processing and more than one
            // borehole is listed, so the last report cannot be removed this way. Example: statuses
            // {A: "Done", B: "Done"} give both rows DeleteSingle, while {A: "Done"} gives null and
            // CanDelete is false.
            Action<string> deleteAction = IsProcessing || collection.BoreholeStatus.Count <= 1 ? null : (Action<string>)DeleteSingle;

            foreach (var entry in collection.BoreholeStatus)
            {
                var boreholeStatus = new BoreholeReportStatus
                {
                    BoreholeId = entry.Key,
                    DeleteViaParent = deleteAction
                };

                // Boreholes is looked up by the status key. An id missing from the project still
                // gets a row, with a not-found message.
                if (project.Boreholes.ContainsKey(entry.Key))
                {
                    var borehole = project.Boreholes[entry.Key];
                    boreholeStatus.Message = $"{borehole.Name} - {entry.Value}";
                }
                else
                {
                    boreholeStatus.Message = $"A borehole with ID {entry.Key} was not found in the project";
                }

                BoreholeReports.Add(boreholeStatus);
            }
        }

        public ObservableCollection<BoreholeReportStatus> BoreholeReports
        {
            get { return _boreholeReports; }
            set
            {
                if (Equals(_boreholeReports, value))
                {
                    return;
                }
                _boreholeReports = value;
                RaisePropertyChanged(() => BoreholeReports);
            }
        }
    }

    /// <summary>
    /// One row per borehole in the collection. CanDelete and DeleteCommand both depend on whether
    /// the parent supplied a delete delegate.
    /// </summary>
    public class BoreholeReportStatus
    {
        public string BoreholeId { get; set; }
        public string Message { get; set; }

        public bool CanDelete => DeleteViaParent != null;

        public Action<string> DeleteViaParent { get; set; }

        /// <summary>
        /// A new command is built on each read, and it does nothing when no delegate is set.
        /// </summary>
        public ICommand DeleteCommand => new MvxCommand(() =>
        {
            if (DeleteViaParent == null) return;
            DeleteViaParent(BoreholeId);
        });
    }

    /// <summary>
    /// Bindable row for one local report file, built by UpdateLocalVersionsList. Single uploads
    /// toggle IsUploading on it to show progress.
    /// </summary>
    public class LocalReportInfo : MvxViewModel
    {
        private string _boreholeId;
        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _localPath;
        public string LocalPath
        {
            get { return _localPath; }
            set
            {
                if (string.Equals(_localPath, value))
                {
                    return;
                }
                _localPath = value;
                RaisePropertyChanged(() => LocalPath);
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get { return _deleteCommand; }
            set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }
                _deleteCommand = value;
                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        private ICommand _uploadCommand;
        public ICommand UploadCommand
        {
            get { return _uploadCommand; }
            set
            {
                if (Equals(_uploadCommand, value))
                {
                    return;
                }
                _uploadCommand = value;
                RaisePropertyChanged(() => UploadCommand);
            }
        }

        private bool _canUpload;
        public bool CanUpload
        {
            get { return _canUpload; }
            set
            {
                if (_canUpload == value)
                {
                    return;
                }
                _canUpload = value;
                RaisePropertyChanged(() => CanUpload);
            }
        }

        private bool _isUploading;
        public bool IsUploading
        {
            get { return _isUploading; }
            set
            {
                if (_isUploading == value)
                {
                    return;
                }
                _isUploading = value;
                RaisePropertyChanged(() => IsUploading);
                RaisePropertyChanged(() => IsUploading);
            }
        }
    }
}
