/*
 * Backs the settings screen. Store settings are copied into local fields, and each toggle setter
 * dispatches a message to the store only when its value actually changes. The copy happens only on
 * the first Update; after that the fields change only through the setters, while the preview-user
 * and URL-launch state are refreshed on every Update. The storage-path setter writes a file
 * migration into the environment, saves it and asks for a restart. That path is guarded by
 * NewStoragePathInvalid, which compares free space against the folder size that Start measures in
 * the background.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Components.AuditTrail.Actions;
using Mitatix.App.Common.Components.Settings.Action;
using Mitatix.App.Common.Components.Settings.Actions;
using Mitatix.App.Common.Components.Settings.Dialogs;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Settings
{
    public class SettingsViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Creates the view models for the cache, update-status and restart-confirmation dialogs.
        /// </summary>
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IEnvironment _environment;
        private readonly IUrlLaunchRegistrationService _urlLaunchService;
        /// <summary>
        /// Null until the constructor assigns it through the property; the setter treats null as
        /// "not yet initialised" and skips migration in that case.
        /// </summary>
        private string _offLineStorageRootPath;
        private string _exportLocation;
        private bool _isLoadingStarted;
        private bool _isLoadingFinished;
        private string _insufficientAvailableStorageSpaceMessage;
        /// <summary>
        /// Keeps the store values from being copied into the fields more than once.
        /// </summary>
        private bool _firstUpdate = true;
        /// <summary>
        /// Byte count filled in by Start from the environment; stays 0 if the scan fails or has not
        /// finished.
        /// </summary>
        private long _offLineStorageRootSizeOnDisk;
        /// <summary>
        /// Bytes free at the storage root; a value of 0 makes NewStoragePathInvalid report false.
        /// </summary>
        private long _offLineStorageRootPathAvailableFreeSpace;
        private string _confirmFoldersInfoMessage;
        private bool _projectStatisticsEnabled;
        private bool _telemetriesEnabled;
        private bool _clusteringEnabled;
        private bool _urlLaunchEnabled;
        private bool _heatmapAutoConfigurationEnabled;
        private bool _segmentReportEnabled;
        private bool _absoluteRangeEnabled;
        private bool _photoUploadsEnabled;
        private bool _defaultWorkspacesDisabled;
        private bool _acceleratedSpectralLoadingEnabled;
        private bool _productFinderDisabled;

        public SettingsViewModel(IEnvironment environment,
            IMvxViewModelLoader viewModelLoader,
            IStore<AppState> store, 
            IUrlLaunchRegistrationService urlLaunchService) : base(store)
        {
            _environment = environment;
            _viewModelLoader = viewModelLoader;
            _urlLaunchService = urlLaunchService;
            // Because the field is still null here, the setter skips the migration branch and just
            // stores the value. If locating the root failed, it stores the original path instead.
            OffLineStorageRootPath = _environment.OffLineStorageRootPath;
            // Goes through the ExportLocation setter, so the environment is saved once during
            // construction as well.
            ExportLocation = _environment.ExportLocation;
        }

        protected override void Update(AppState state)
        {
            // Read straight from the service on each update; no change notification is raised for
            // UrlLaunchEnabled here.
            _urlLaunchEnabled = _urlLaunchService.IsRegistered;
            // A null ShowPreviewOptions counts as not a preview user.
            IsPreviewUser = state.SettingsState.ShowPreviewOptions ?? false;
            RaisePropertyChanged(() => IsPreviewUser);

            // After the first call, later store changes to these settings no longer reach the
            // fields; the setters become their only source.
            if (_firstUpdate)
            {
                _firstUpdate = false;

                _photoUploadsEnabled = state.SettingsState.PhotoUploadsEnabled;
                _projectStatisticsEnabled = state.SettingsState.ProjectStatisticsEnabled;
                _telemetriesEnabled = state.SettingsState.TelemetriesEnabled;
                _clusteringEnabled = state.SettingsState.ClusteringEnabled;
                _heatmapAutoConfigurationEnabled = state.SettingsState.HeatmapAutoConfigurationEnabled;
                _absoluteRangeEnabled = state.SettingsState.AbsoluteRangeEnabled;
                _defaultWorkspacesDisabled = state.SettingsState.DefaultWorkspacesDisabled;
                _productFinderDisabled = state.SettingsState.ProductFinderDisabled;
                _segmentReportEnabled = state.SettingsState.SegmentReportEnabled;
                _acceleratedSpectralLoadingEnabled =
                    state.SettingsState.AcceleratedSpectralLoadingEnabled;

                RaisePropertyChanged(() => TelemetriesEnabled);
                RaisePropertyChanged(() => ProjectStatisticsEnabled);
            }
        }

        /// <summary>
        /// Gets Clear Cache command
        /// </summary>
        public ICommand ClearCacheCommand
        {
            // A new command is built on every read of the property.
            get { return new MvxCommand(ClearCacheCommandHandler); }
        }

        /// <summary>
        /// Handler for clear cache  command.
        /// Opens clear cache confirmation dialog
        /// </summary>
        private void ClearCacheCommandHandler()
        {
            // The null argument means no saved state is passed. The as cast yields null if the
            // loader returns another type, in which case nothing is shown.
            var viewModel = _viewModelLoader.LoadViewModel(
                new MvxViewModelRequest<ClearAppCacheDialogViewModel>(),
                null) as ClearAppCacheDialogViewModel;

            if (viewModel == null)
            {
                return;
            }

            ShowDialog(viewModel);
        }

        /// <summary>
        /// Gets Open update application status dialog command.
        /// </summary>
        public ICommand OpenUpdateAppStatusDialogCommand
        {
            get { return new MvxCommand(OpenUpdateAppStatusDialogCommandHandler); }
        }

        /// <summary>
        /// Handler for update application  command.
        /// Opens update application status dialog
        /// </summary>
        private void OpenUpdateAppStatusDialogCommandHandler()
        {
            // Same loading pattern as the cache dialog: a null result from the cast silently skips
            // the dialog.
            var viewModel = _viewModelLoader.LoadViewModel(
                new MvxViewModelRequest<UpdateAppStatusDialogViewModel>(),
                null) as UpdateAppStatusDialogViewModel;

            if (viewModel == null)
            {
                return;
            }

            ShowDialog(viewModel);
        }

        /// <summary>
        /// Every toggle below follows one pattern: an equal value returns early so no duplicate
        /// message reaches the store. This one and TelemetriesEnabled dispatch without raising a
        /// property change.
        /// </summary>
        public bool ProjectStatisticsEnabled
        {
            get { return _projectStatisticsEnabled; }
            set
            {
                if (_projectStatisticsEnabled == value)
                {
                    return;
                }

                _projectStatisticsEnabled = value;
                Dispatch(new ProjectStatisticsEnabledChangedMessage(value));
            }
        }

        public bool DefaultWorkspacesDisabled
        {
            get { return _defaultWorkspacesDisabled; }
            set
            {
                if (_defaultWorkspacesDisabled == value)
                {
                    return;
                }

                _defaultWorkspacesDisabled = value;
                Dispatch(new DefaultWorkspacesDisabledChangedMessage(_defaultWorkspacesDisabled));
                RaisePropertyChanged(() => DefaultWorkspacesDisabled);
            }
        }

        public bool AcceleratedSpectralLoadingEnabled
        {
            get { return _acceleratedSpectralLoadingEnabled; }
            set
            {
                if (_acceleratedSpectralLoadingEnabled == value)
                {
                    return;
                }

                _acceleratedSpectralLoadingEnabled = value;
                Dispatch(new AcceleratedSpectralLoadingEnabledChangedMessage(_acceleratedSpectralLoadingEnabled));
                RaisePropertyChanged(() => AcceleratedSpectralLoadingEnabled);
            }
        }

        public bool ProductFinderDisabled
        {
            get { return _productFinderDisabled; }
            set
            {
                if (_productFinderDisabled == value)
                {
                    return;
                }

                _productFinderDisabled = value;
                Dispatch(new ProductFinderDisabledChangedMessage(_productFinderDisabled));

                // Besides the setting message, the change is logged as an activity with a
                // "Disabled" entry and the local time.
                var activityLog = new Dictionary<string, object> { { "Disabled", _productFinderDisabled } };
                Dispatch(new LogActivityAction(new ActivityLog
                {
                    ActivityType = "Disable Product Finder",
                    ActivityData = activityLog,
                    Date = DateTime.Now
                }));

                RaisePropertyChanged(() => ProductFinderDisabled);
            }
        }

        public bool TelemetriesEnabled
        {
            get { return _telemetriesEnabled; }
            set
            {
                if (_telemetriesEnabled == value)
                {
                    return;
                }

                _telemetriesEnabled = value;
                Dispatch(new TelemetriesStatusChangeMessage(value));
            }
        }

        public bool ClusteringEnabled
        {
            get { return _clusteringEnabled; }
            set
            {
                if (_clusteringEnabled == value)
                {
                    return;
                }

                _clusteringEnabled = value;
                Dispatch(new ClusteringStatusChangeMessage(value));
                RaisePropertyChanged(() => ClusteringEnabled);
            }
        }

        public bool AbsoluteRangeEnabled
        {
            get { return _absoluteRangeEnabled; }
            set
            {
                if (_absoluteRangeEnabled == value)
                {
                    return;
                }

                _absoluteRangeEnabled = value;
                Dispatch(new AbsoluteRangeEnabledChangedMessage(_absoluteRangeEnabled));
                RaisePropertyChanged(() => AbsoluteRangeEnabled);
            }
        }

        public bool PhotoUploadsEnabled
        {
            get { return _photoUploadsEnabled; }
            set
            {
                if (_photoUploadsEnabled == value)
                {
                    return;
                }

                _photoUploadsEnabled = value;
                Dispatch(new PhotoUploadsEnabledChangedMessage(_photoUploadsEnabled));
                RaisePropertyChanged(() => PhotoUploadsEnabled);
            }
        }

        public bool UrlLaunchEnabled
        {
            get { return _urlLaunchEnabled; }
            set
            {
                // Compares against the service's live registration rather than the field, so a
                // value matching the current registration dispatches nothing.
                if (_urlLaunchService.IsRegistered == value)
                {
                    return;
                }

                _urlLaunchEnabled = value;
                // The action is handed the service itself together with the requested state.
                Dispatch(new UrlLaunchStatusChangeAction(_urlLaunchService, _urlLaunchEnabled));
            }
        }

        public long OffLineStorageRootPathAvailableFreeSpace
        {
            get { return _offLineStorageRootPathAvailableFreeSpace; }
            set
            {
                // NewStoragePathInvalid is re-raised because its result depends on this value.
                _offLineStorageRootPathAvailableFreeSpace = value;
                RaisePropertyChanged(() => OffLineStorageRootPathAvailableFreeSpace);
                RaisePropertyChanged(() => NewStoragePathInvalid);
            }
        }

        public string ConfirmFoldersInfoMessage
        {
            get { return _confirmFoldersInfoMessage; }
            set
            {
                _confirmFoldersInfoMessage = value;
                RaisePropertyChanged(() => ConfirmFoldersInfoMessage);
            }
        }

        public string InsufficientAvailableStorageSpaceMessage
        {
            get { return _insufficientAvailableStorageSpaceMessage; }
            set
            {
                _insufficientAvailableStorageSpaceMessage = value;
                RaisePropertyChanged(() => InsufficientAvailableStorageSpaceMessage);
            }
        }

        public string OffLineStorageRootPath
        {
            get { return _offLineStorageRootPath; }
            set
            {
                // Migrates only when the path really changes, a previous path exists, and space
                // suffices. Evaluating NewStoragePathInvalid here can also set
                // InsufficientAvailableStorageSpaceMessage. Example: from "D:\Data" to "E:\Store"
                // gives destination "E:\Store\Mitatix" and source "D:\Data\Mitatix".
                if (_offLineStorageRootPath != value && _offLineStorageRootPath != null &&
                    !NewStoragePathInvalid)
                {
                    // The "\Mitatix" subfolder is appended to both ends, so the folder the user
                    // picks is the parent of the data folder.
                    _environment.FileMigration = new FileMigrationInstruction
                    {
                        DestinationPath = value + "\\Mitatix",
                        FileAction = FileMigrationInstruction.FileActionEnum.CopyMoveIndividualFilesAndFolders,   
                    };

                    // While running from the interim path after a failed lookup, the files to move
                    // live under that interim root, not under the displayed original.
                    if (_environment.FailedToLocateOfflineStorageRootPath)
                    {
                        _environment.FileMigration.SourcePath = _environment.InterimOffLineStorageRootPath + "\\Mitatix";
                    }
                    else
                    {
                        _environment.FileMigration.SourcePath = _offLineStorageRootPath + "\\Mitatix";    
                    }

                    // The new root is stored and the failure flags are cleared before Save, so the
                    // saved environment holds the new root with no interim path. The restart
                    // prompt comes last.
                    _offLineStorageRootPath = value;
                    RaisePropertyChanged(() => OffLineStorageRootPath);
                    _environment.FailedToLocateOfflineStorageRootPath = false;
                    _environment.InterimOffLineStorageRootPath = null;
                    _environment.OffLineStorageRootPath = _offLineStorageRootPath;
                    _environment.Save();

                    ConfirmRestart();
                }

                // Also reached after the branch above. With a non-null field nothing more happens,
                // so a rejected or identical value leaves the old path in place.
                if (_offLineStorageRootPath == null)
                {
                    // If the root path cannot be located, the app falls back to a 
                    // temporary path instead of terminating, so the app can start and configure
                    // a new valid root for storage. The check ensures that the 
                    // original root is displayed and not the interim one.
                    if (_environment.FailedToLocateOfflineStorageRootPath)
                    {
                        _offLineStorageRootPath = _environment.OriginalStorageRootPath;
                        return;
                    }

                    _offLineStorageRootPath = value;
                }
            }
        }

        public bool IsPreviewUser { get; set; }

        public bool NewStoragePathInvalid
        {
            get
            {
                // Requires the folder size plus a 20% margin. Example: 1,000,000,000 bytes needs
                // 1,200,000,000, so 1,000,000,000 free is insufficient.
                var newDesktopStoragePathSizeOnDisk = OffLineStorageRootSizeOnDisk;
                var totalSizeWithMargin = newDesktopStoragePathSizeOnDisk * 1.2;
                var availableSpace = OffLineStorageRootPathAvailableFreeSpace;
                // Zero free space is treated as unknown, so it never counts as insufficient.
                var spaceInsufficient = availableSpace > 0 && availableSpace < totalSizeWithMargin;

                if (spaceInsufficient)
                {
                    // Continuing the example: 1,200,000,000 / 1024 / 1024 rounds to 1144.41 MB,
                    // then 1.12 GB, then 0 TB.
                    var megaBytesRequired = (double) totalSizeWithMargin / 1024 / 1024;
                    megaBytesRequired = Math.Round(megaBytesRequired, 2);
                    var gigaBytesRequired = Math.Round(megaBytesRequired / 1024, 2);
                    var terraBytesRequired = Math.Round(gigaBytesRequired / 1024, 2);
                    // The environment picks the unit from the megabyte figure. A symbol not listed
                    // in the switch leaves spaceRequired empty.
                    var dataSymbol = _environment.GetDataVolumeSymbol(megaBytesRequired);
                    string spaceRequired = "";
            
                    switch(dataSymbol)
                    {
                        case DataVolumeSymbolEnum.MB:
                            spaceRequired = string.Format("{0} MB", megaBytesRequired);
                            break;
                        case DataVolumeSymbolEnum.GB:
                            spaceRequired = string.Format("{0} GB", gigaBytesRequired);
                            break;
                        case DataVolumeSymbolEnum.TB:
                            spaceRequired = string.Format("{0} TB", terraBytesRequired);
                            break;
                    }

                    // The getter sets this message property, raising its notification, each time
                    // it finds space insufficient. It leaves the message as is when returning
                    // false.
                    InsufficientAvailableStorageSpaceMessage = "You require at least " + spaceRequired + 
                        " of free space to be able to perform this action.";

                    return true;
                }

                return false;
            }
        }

        public long OffLineStorageRootSizeOnDisk
        {
            get { return _offLineStorageRootSizeOnDisk; }

            set
            {
                _offLineStorageRootSizeOnDisk = value;
                // Size changes re-raise NewStoragePathInvalid, so the view re-checks space once
                // Start's scan completes.
                RaisePropertyChanged(() => OffLineStorageRootSizeOnDisk);
                RaisePropertyChanged(() => NewStoragePathInvalid);
            }
        }

        public string ExportLocation
        {
            get { return _exportLocation; }
            set
            {
                // No equality check: every assignment saves the environment, including the one
                // from the constructor.
                _exportLocation = value;
                RaisePropertyChanged(() => ExportLocation);
                _environment.ExportLocation = _exportLocation;
                _environment.Save();
            }
        }

        public void ConfirmRestart()
        {
            // Requested by Type rather than the generic request; the as cast again turns a wrong
            // type into a silent return.
            var viewModel = 
                _viewModelLoader.LoadViewModel(
                    new MvxViewModelRequest(typeof(ConfirmDialogViewModel)), null) as ConfirmDialogViewModel;

            if (viewModel == null)
            {
                return;
            }

            var message = "Updating the application's working directory " +
                "will only take effect after the application has been restarted." +
                "\n\nTransfering the files may take a while during which time" +
                " the application will be unavailable." +
                "\n\nAre you sure you would like to do that now?";

            var title = "Restart Required";

            // Enter and Escape are disabled so the choice needs an explicit click. Only accepting
            // restarts, and the migration was already saved before this dialog opens.
            viewModel.ConfigureAsMessageBox(title,
                message,
                new DialogConfiguration
                {
                    AcceptText = "RESART",
                    RejectText = "LATER",
                    EnterAccepts = false,
                    EscapeRejects = false,
                    OnAccepted = () =>
                    {
                        _environment.Restart();
                    }
                });

            // Shown through a presentation hint, unlike the other dialogs here, which use
            // ShowDialog.
            var hint = new MvxDialogHint(viewModel);
            ChangePresentation(hint);
        }

        /// <summary>
        /// Gets Home command
        /// </summary>
        public ICommand HomeCommand
        {
            get { return new MvxCommand(Home); }
        }

        /// <summary>
        /// Handles Home commands.
        /// Closes the settings screen
        /// </summary>
        private void Home()
        {
            Close(this);
        }

        public bool LoadingStarted
        {
            get { return _isLoadingStarted; }
            set
            {
                _isLoadingStarted = value;
                RaisePropertyChanged(() => LoadingStarted);
            }
        }

        public bool LoadingFinished
        {
            get { return _isLoadingFinished; }
            set
            {
                _isLoadingFinished = value;
                RaisePropertyChanged(() => LoadingFinished);
            }
        }

        public bool HeatmapAutoConfigurationEnabled
        {
            get { return _heatmapAutoConfigurationEnabled; }
            set
            {
                if (_heatmapAutoConfigurationEnabled == value)
                {
                    return;
                }

                _heatmapAutoConfigurationEnabled = value;
                Dispatch(new HeatmapAutoConfigurationEnabledChangedMessage(_heatmapAutoConfigurationEnabled));
            }
        }

        public bool SegmentReportEnabled
        {
            get { return _segmentReportEnabled; }
            set
            {
                if (_segmentReportEnabled == value)
                {
                    return;
                }

                _segmentReportEnabled = value;
                Dispatch(new SegmentReportEnabledChangedMessage(_segmentReportEnabled));
            }
        }

        /// <summary>
        /// async void: a failing size scan is caught here, as no caller observes it. The spinner
        /// stays on for at least 1000 ms, even when the scan finishes sooner.
        /// </summary>
        public override async void Start()
        {
            // The loading flags and "Confirming" text are set before base.Start and before any
            // awaiting, so the view shows the busy state at once.
            ConfirmFoldersInfoMessage = "Confirming";
            RaisePropertyChanged(() => NewStoragePathInvalid);
            LoadingFinished = false;
            LoadingStarted = true;
            base.Start();

            // The delay is started before the scan so both run concurrently; WhenAll then finishes
            // with the slower of the two.
            var total = Task.Delay(1000);

            var task = Task.Run(() =>
            {
                // Runs on a thread-pool thread, so the setter's property-change notifications,
                // including NewStoragePathInvalid, are raised from there.
                OffLineStorageRootSizeOnDisk = _environment.GetTotalFileSizeOnDisk();
            });

            try
            {
                await Task.WhenAll(total, task);
            }
            catch (Exception)
            {
                // The size stays unknown, so the free space check does not block the move.
            }

            // Reached whether the scan succeeded or threw, so the busy state is always cleared.
            LoadingStarted = false;
            LoadingFinished = true;
            ConfirmFoldersInfoMessage = null;
        }
    }
}
