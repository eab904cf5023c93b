/*
 * Hosts the main dashboard: a store-bound view model that turns each new AppState into bindable
 * flags, titles and navigation, and reacts to messenger events for connectivity, transfer
 * progress, authentication and depth-point editing. It keeps one modal dialog slot,
 * DialogViewModel, which is filled by file drops, login or proxy prompts. FilesDropped sends
 * dropped files either to a photo upload wizard or to a report import wizard. It uses the project
 * and borehole ids that Update copies from navigation state. Start must run before the first
 * Update, because Update reads the reports view model that Start loads.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AutoMapper;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Events;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Components.Login.Messages;
using Mitatix.App.Common.Components.MyJobs;
using Mitatix.App.Common.Components.PhotoUploads;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.Reports;
using Mitatix.App.Common.Components.Search;
using Mitatix.App.Common.Components.Search.Messages;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Components.WebResources;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components
{
    public class MainDashboardViewModel 
        : MvxComponent<AppState>
    {
        /// <summary>
        /// Used only by SignOut, to end the authenticated session before the login screen is shown.
        /// </summary>
        private readonly IAuthenticationContext _authenticationContext;
        /// <summary>
        /// Builds dialog and helper view models directly instead of navigating to them: import
        /// wizards, login, proxy credentials, message dialogs and the reports view model.
        /// </summary>
        private readonly IMvxViewModelLoader _loader;
        private readonly IStore<AppState> _store;
        /// <summary>
        /// Every messenger subscription token is held in a field for the life of this view model.
        /// The MvvmCross messenger subscribes weakly by default, so a token nobody references can
        /// be collected, and its handler then stops being called.
        /// </summary>
        private readonly object _normalInternetSubscription;
        private readonly object _slowInternetSubscription;
        private readonly object _downloadProgressSubscription;
        private readonly object _uploadProgressSubscription;
        private readonly object _userDepthPointEditModeSubscription;
        private readonly MvxSubscriptionToken _authFailedubscription;
        private readonly MvxSubscriptionToken _proxyAuthRequiredSubscription;
        private readonly MvxSubscriptionToken _onlineSubscription;
        private readonly MvxSubscriptionToken _offlineSubscription;
        private string _warning;
        /// <summary>
        /// Backing flags for depth-point editing; the editing flag is reported as true only while
        /// the allowed flag is also true.
        /// </summary>
        private bool _canDepthPointEdit;
        private bool _currentlyEditingPointDepth;
        private string _searchText;
        private bool _showingSearch;
        private string _error;
        private string _mainTitle;
        /// <summary>
        /// Makes Update open the project finder on the first state it receives and never again.
        /// </summary>
        private bool _firstLoad = true;
        /// <summary>
        /// Copied from the navigation state on each Update, then read by FilesDropped to decide
        /// whether an import has a target project and borehole.
        /// </summary>
        private string _selectedBoreholeId;
        private string _selectedProjectId;
        /// <summary>
        /// The single modal dialog slot. A non-null value means a dialog is showing, and the auth
        /// handlers refuse to replace it.
        /// </summary>
        private object _dialogViewModel;
        /// <summary>
        /// Loaded once in Start; Update reads its HasReports to decide whether the reports entry is
        /// offered.
        /// </summary>
        private ReportsViewModel _reportsViewModel;

        /// <summary>
        /// Returns null when an import dialog was opened, otherwise a UIResultModel carrying the
        /// message to show. Checks run in order: a project must be selected, at least one file
        /// dropped, image and report files not mixed, then the per-kind rules below.
        /// </summary>
        public UIResultModel FilesDropped(string[] files)
        {
            if (string.IsNullOrEmpty(_selectedProjectId))
            {
                return new UIResultModel(
                    "Please navigate to a project before importing data for that project.");
            }

            if (files == null || files.Length == 0)
            { 
                return new UIResultModel(
                    "An error occurred while trying to import the file, please try again.");
            }

            IPausable dialog = null;

            string error = null;

            bool isImagesFiles = false;

            // With photo uploads disabled this loop is skipped, isImagesFiles stays false, and
            // every drop, images included, goes down the report import path.
            if (Store.State.SettingsState.PhotoUploadsEnabled)
            {
                bool foundReportFile = false;
                foreach (var file in files)
                {
                    // The extension test ignores case, so "PHOTO.JPG" counts as an image.
                    bool isImageFile =
                        file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
                        || file.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
                        || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase);

                    // Rejects a mix in either order. ["a.jpg","b.csv"]: a.jpg sets isImagesFiles,
                    // then b.csv fails the check below. ["b.csv","a.jpg"]: b.csv sets
                    // foundReportFile, then a.jpg fails this check.
                    if (foundReportFile && isImageFile)
                    {
                        return new UIResultModel($"{files[0]} is not a supported image format. Support image types are jpg, jpeg and png.");
                    }

                    if (isImagesFiles && !isImageFile)
                    {
                        return new UIResultModel($"{file} is not a supported image format. Support image types are jpg, jpeg and png.");
                    }

                    isImagesFiles |= isImageFile;
                    foundReportFile = foundReportFile || !isImageFile;
                }
            }

            if (isImagesFiles)
            {
                var project = AppStateSelectors.GetProject(Store.State, _selectedProjectId);
                // Uploading images is gated on the project's report sharing permission, not on a
                // separate photo permission.
                var canShareReports = project.PermissionSet.CanShareReports;

                if (!canShareReports)
                {
                    return new UIResultModel("You do not have permission to upload images.");
                }

                // The bundle holds only string values, so the file list is packed into one string
                // for the wizard to unpack.
                var filesString = PhotoUploadsWizardViewModel.ConvertToFilesString(files);
                // If the loaded view model is not a PhotoUploadsWizardViewModel, the "as" cast
                // gives null, and the null check further down reports that the import view could
                // not be created.
                dialog = _loader.LoadViewModel(new MvxViewModelRequest<PhotoUploadsWizardViewModel>(
                    new MvxBundle(
                        new Dictionary<string, string>
                        {
                            {"files", filesString}
                        })), null) as PhotoUploadsWizardViewModel;
            }
            else
            {
                // Reports are imported one file per drop; images may come several at once.
                if (files.Length > 1)
                {
                    return new UIResultModel("You can only import one report file at a time.");
                }

                var file = files[0];
                // The project check at the top is not enough for reports; the import also needs a
                // borehole, passed in the bundle and set again on the view model.
                if (BoreholeSelected == false)
                {
                    return new UIResultModel("Please navigate to a borehole before importing data for that borehole.");
                }

                var vm =
                    _loader.LoadViewModel(
                        new MvxViewModelRequest<ImportReportWizardViewModel>(
                            new MvxBundle(
                                new Dictionary<string, string>
                                {
                                    {"projectId", _selectedProjectId},
                                    {"boreholeId", _selectedBoreholeId},
                                })), null) as ImportReportWizardViewModel;

                if (vm != null)
                {
                    vm.BoreholeId = _selectedBoreholeId;

                    // ImportFile runs before the dialog is shown. A non-empty returned string
                    // aborts the drop, and that string becomes the result message.
                    error = vm.ImportFile(file);
                }

                dialog = vm;
            }

            if (dialog == null)
            {
                return new UIResultModel("Could not instantiate the import view for file.");
            }

            // On success the dialog is put into the slot first and then resumed. A null return
            // tells the caller nothing needs reporting.
            if (string.IsNullOrEmpty(error))
            {
                DialogViewModel = dialog;
                dialog.OnResume();
                return null;
            }

            return new UIResultModel(error);
        }

        public bool IsLoadingBoreholes { get; set; }

        public string LoadingBoreholesStatus { get; private set; }

        public string DownloadProgress { get; set; }
        public string UploadProgress { get; set; }
        public bool IsUploading { get; set; }

        /// <summary>
        /// Setting Error also raises HasError, so bindings on the null test refresh with the text.
        /// </summary>
        public string Error
        {
            get { return _error; }
            set
            {
                _error = value;
                this.RaisePropertyChanged(() => Error);
                this.RaisePropertyChanged(() => HasError);
            }
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand OpenUpdateAppStatusDialogCommand => new MvxCommand(() =>
        {
            var vm = (_loader.LoadViewModel(
                new MvxViewModelRequest<UpdateAppStatusDialogViewModel>(
                    new MvxBundle(new Dictionary<string, string>())), null) as UpdateAppStatusDialogViewModel);
                    ShowDialog(vm);
        });

        public bool HasError => Error != null;

        public bool HasWarning => Warning != null;
        public bool CanEditDepthPoint => UserAllowedToDepthEdit;

        /// <summary>
        /// Both flags are required, so an edit in progress is hidden as soon as editing permission
        /// is withdrawn.
        /// </summary>
        public bool CurrentlyEditingPointDepth =>
            UserCurrentlyDepthEditing && UserAllowedToDepthEdit;

        public bool IsDownloading { get; set; }

        public string Warning
        {
            get { return _warning; }
            set
            {
                _warning = value;
                this.RaisePropertyChanged(() => Warning);
                this.RaisePropertyChanged(() => HasWarning);
            }
        }

        public bool UserAllowedToDepthEdit
        {
            get { return _canDepthPointEdit; }
            set
            {
                _canDepthPointEdit = value;
                this.RaisePropertyChanged(() => UserAllowedToDepthEdit);
                this.RaisePropertyChanged(() => CanEditDepthPoint);
            }
        }

        public bool UserCurrentlyDepthEditing
        {
            // Example: an event with CanEdit false and CurrentlyEditing true stores true in the
            // editing field, yet this getter returns false.
            get { return _currentlyEditingPointDepth && _canDepthPointEdit; }
            set
            {
                _currentlyEditingPointDepth = value;
                this.RaisePropertyChanged(() => UserCurrentlyDepthEditing);
                this.RaisePropertyChanged(() => CurrentlyEditingPointDepth);
            }
        }

        public string MainTitle
        {
            get { return _mainTitle; }
            set
            {
                _mainTitle = value;
                this.RaisePropertyChanged(() => MainTitle);
            }
        }

        public bool ShowSettings { get; set; }
        public UpdateIndicatorControlProperties ApplicationUpdateStatus { get; } = new UpdateIndicatorControlProperties();

        public MainDashboardViewModel(
            IAuthenticationContext authenticationContext,
            IMvxMessenger messenger,
            IStore<AppState> store,
            IMvxViewModelLoader loader
        )
            : base(store)
        {
            _authenticationContext = authenticationContext;
            _loader = loader;
            _store = store;

            _authFailedubscription = messenger.Subscribe<MvxWrapperMessage<AuthenticationFailedEvent>>(
                HandleAuthenticationFailed);
            _proxyAuthRequiredSubscription = messenger.Subscribe<MvxWrapperMessage<ProxyRequiresAuthenticationEvent>>(
                HandleProxyAuthenticationRequired);

            _onlineSubscription = messenger.Subscribe<OnlineMessage>(HandleOnline);
            _offlineSubscription = messenger.Subscribe<OfflineMessage>(HandleOffline);

            _normalInternetSubscription = messenger.Subscribe<NormalDownloadMessage>(HandleNormalConnection);
            _slowInternetSubscription = messenger.Subscribe<SlowDownloadMessage>(HandleSlowConnection);
            _downloadProgressSubscription = messenger.Subscribe<DownloadProgress>(HandlesDownloadProgressChange);
            _uploadProgressSubscription = messenger.Subscribe<UploadProgress>(HandlesUploadProgressChange);
            _userDepthPointEditModeSubscription =
                messenger.Subscribe<UserDepthPointEditModeEvent>(HandlesUserDepthPointEditModeChange);

            // Sets the initial title; the setter raises the change notification.
            MainTitle = "MitaTix";
        }

        private void HandleOffline(OfflineMessage obj)
        {
            // Assume a connection issue happened since loss of connectivity
            // Not the best way to deal with this since if they truly are offline then they'll never see the yellow indicator instead
            Warning = null;
            Error = "OFFLINE";
        }

        /// <summary>
        /// Clears only the error; a slow-connection warning stays until a normal-connection message
        /// clears it.
        /// </summary>
        private void HandleOnline(OnlineMessage message)
        {
            Error = null;
        }

        private void HandleSlowConnection(SlowDownloadMessage obj)
        {
            // Clear any kind of other error. This is more important and we don't want any
            // events to conflict with the icon and possibly slow communication
            // between client and server by downloading too much data
            Error = null;
            Warning = "Slow Internet detected";
        }

        /// <summary>
        /// Turns a progress message into percent text and a downloading flag, raising change
        /// notifications only when the visible text changes or the transfer reaches 100.
        /// </summary>
        private void HandlesDownloadProgressChange(DownloadProgress obj)
        {
            // The "0%" format multiplies by 100 and appends a percent sign, so dividing first
            // keeps the text on the same scale as ProgressPercentage.
            var downloadProgress = (obj.ProgressPercentage / 100).ToString("0%");

            // A repeat of the same text is dropped unless the value is exactly 100. That lets the
            // final message through, so IsDownloading can turn false.
            if (downloadProgress == DownloadProgress && obj.ProgressPercentage != 100)
            {
                // don't flood pointless progress updates
                return;
            }

            DownloadProgress = downloadProgress;
            // The flag is false only at 100 or above; anything lower keeps the download indicator
            // on.
            IsDownloading = obj.ProgressPercentage < 100;

            this.RaisePropertyChanged(() => DownloadProgress);
            this.RaisePropertyChanged(() => IsDownloading);
        }

        private void HandlesUploadProgressChange(UploadProgress obj)
        {
            var uploadProgress = (obj.ProgressPercentage / 100).ToString("0%");

            if (uploadProgress == UploadProgress && obj.ProgressPercentage != 100)
            {
                // don't flood pointless progress updates
                return;
            }

            UploadProgress = uploadProgress;
            // Mirrors the download handler: the upload indicator turns off only once 100 is
            // reached.
            IsUploading = obj.ProgressPercentage < 100;

            this.RaisePropertyChanged(() => UploadProgress);
            this.RaisePropertyChanged(() => IsUploading);
        }

        /// <summary>
        /// The allowed flag is set first. The second setter then raises CurrentlyEditingPointDepth
        /// after both fields hold their new values, which the first setter does not raise.
        /// </summary>
        private void HandlesUserDepthPointEditModeChange(UserDepthPointEditModeEvent obj)
        {
            UserAllowedToDepthEdit = obj.CanEdit;
            UserCurrentlyDepthEditing = obj.CurrentlyEditing;
        }

        private void HandleNormalConnection(NormalDownloadMessage message)
        {
            // Removes the slow-connection warning that HandleSlowConnection set.
            Warning = null;
            this.RaisePropertyChanged(() => Warning);
            this.RaisePropertyChanged(() => HasWarning);
        }

        private bool BoreholeSelected => !string.IsNullOrEmpty(_selectedBoreholeId);

        /// <summary>
        /// Shows the corrupted-save dialog when the state holds a load exception from reading saved
        /// data.
        /// </summary>
        private void ShowDataError(AppState appState)
        {
            var exception = appState.LoadException;

            if (exception != null)
            {
                // The exception is cleared on the state before the dialog opens. Update calls this
                // on every state change, so without this the same dialog would open again each
                // time.
                appState.LoadException = null;

                var vm = _loader.LoadViewModel(
                    new MvxViewModelRequest<MessageDialogViewModel>(
                    new MvxBundle(new Dictionary<string, string>())), null) as MessageDialogViewModel;

                vm.Title = "Data Error";
                vm.Message =
                    "We encountered a critical error loading your application's saved data." + Environment.NewLine +
                    "It appears the application was closed unexpectedly while saving, resulting in a corrupted save file." + Environment.NewLine +
                    "To ensure stability, the application has been reset to its original state. Unfortunately, this means any unsaved progress has been lost." + Environment.NewLine + Environment.NewLine +

                    "What happens now:" + Environment.NewLine + 
                    " - All offline data will need to be re-imported." + Environment.NewLine + 
                    " - 'State' data (like project and borehole data) will need to be re-downloaded. This should not include images or other files, so it should be relatively quick." + Environment.NewLine + Environment.NewLine +
                    "We sincerely apologize for this disruption.";

                ShowDialog(vm);
            }
        }

        /// <summary>
        /// Called with each new store state. It copies navigation ids, refreshes the permission,
        /// search, reports, jobs, loading and update-status bindings, and triggers one-off actions
        /// such as the first project finder, sign-out and the data-error dialog.
        /// </summary>
        protected override void Update(AppState state)
        {
            _selectedProjectId = state.NavigationState.ProjectId;
            _selectedBoreholeId = state.NavigationState.BoreholeId;

            var hasGlobalManageSharesDeduced = state.FeaturePermissionSet.HasManageWebShareRole;

            // The permission notification is raised only when the value actually changes.
            if (HasGlobalManageShares != hasGlobalManageSharesDeduced)
            {
                HasGlobalManageShares = hasGlobalManageSharesDeduced;
                this.RaisePropertyChanged(() => HasGlobalManageShares);
            }

            if (_firstLoad == true)
            {
                _firstLoad = false;
                ShowViewModel<ProjectFinderViewModel>();
            }

            // RequestSignOut only dispatches an action; the sign-out itself starts here, once the
            // store reports the request.
            if (state.MainDashboardState.SignOutRequested)
            {
                SignOut();
            }

            // Non-empty search text opens the results view, and ShowSearch guards against opening
            // it twice. Empty text resets the guard and the local text, so the next search opens
            // the view again.
            if (!string.IsNullOrEmpty(state.SearchState.SearchText))
            {
                ShowSearch();
            }
            else
            {
                _showingSearch = false;
                _searchText = null;
            }

            // Raised on every update, so the search box follows the text reset above.
            this.RaisePropertyChanged(() => SearchString);

            // Depends on the reports view model loaded in Start; an Update before Start would read
            // it unset.
            UpdateCanShowReports(state);

            CanShowJobs = state.SettingsState.PhotoUploadsEnabled;
            this.RaisePropertyChanged(() => CanShowJobs);

            IsLoadingBoreholes = state.SearchState.IsFetching;
            // The status text is exposed only while a fetch is running and is null otherwise.
            LoadingBoreholesStatus = IsLoadingBoreholes ? state.SearchState.FetchingStates : null;
            this.RaisePropertyChanged(() => IsLoadingBoreholes);
            this.RaisePropertyChanged(() => LoadingBoreholesStatus);

            ApplicationUpdateStatus.Update(state);
            this.RaisePropertyChanged(() => ApplicationUpdateStatus);
            // Runs last, so every binding above is already refreshed before a data-error dialog
            // can be opened.
            ShowDataError(state);
        }

        /// <summary>
        /// Opens a login dialog only for a rejected credential and only when no other dialog is
        /// showing, so an open dialog is never replaced.
        /// </summary>
        private void HandleAuthenticationFailed(MvxWrapperMessage<AuthenticationFailedEvent> wrappedMessage)
        {
            if (wrappedMessage.Value.WasIncorrectCredential && !ShowDialog)
            {
                // Let's ask the user to log in, but don't let them close out of this

                var vm =
                    _loader.LoadViewModel(
                        new MvxViewModelRequest<LoginViewModel>(
                            new MvxBundle(
                                new Dictionary<string, string>())), null) as LoginViewModel;

                if (vm != null)
                {
                    vm.ShowPublicProjects = false;
                    // A successful login empties the dialog slot, which closes the login dialog
                    // and lets later auth failures prompt again.
                    vm.ChangeSuccessAction(() => { DialogViewModel = null; });
                    DialogViewModel = vm;
                }
            }
        }

        /// <summary>
        /// Shows the proxy credentials dialog unless another dialog already occupies the slot.
        /// </summary>
        private void HandleProxyAuthenticationRequired(MvxWrapperMessage<ProxyRequiresAuthenticationEvent> obj)
        {
            if (!ShowDialog)
            {
                var vm =
                    _loader.LoadViewModel(
                        new MvxViewModelRequest<ProxyCredentialsViewModel>(
                            new MvxBundle(
                                new Dictionary<string, string>())), null) as ProxyCredentialsViewModel;

                if (vm != null)
                {
                    DialogViewModel = vm;
                }
            }
        }

        /// <summary>
        /// Derived from the dialog slot; the DialogViewModel setter raises this notification too.
        /// </summary>
        public bool ShowDialog => DialogViewModel != null;

        public object DialogViewModel
        {
            get { return _dialogViewModel; }
            set
            {
                _dialogViewModel = value;
                this.RaisePropertyChanged(() => DialogViewModel);
                this.RaisePropertyChanged(() => ShowDialog);
            }
        }

        public ICommand ManageSharesCommand => new MvxCommand(
            () =>
            {
                ShowViewModel<Settings.ManageSharesViewModel>();
            });

        /// <summary>
        /// The command only dispatches a request; Update performs the sign-out when the state shows
        /// it.
        /// </summary>
        public ICommand SignOutCommand => new MvxCommand(RequestSignOut);

        private void RequestSignOut()
        {
            Dispatch(new RequestToSignOut());
        }

        /// <summary>
        /// Ends the session, records the sign-out in the store, closes the dashboard and shows the
        /// login screen, in that order. As an async void method, it does not let its callers wait
        /// for it to finish.
        /// </summary>
        private async void SignOut()
        {
            await _authenticationContext.SignOut();
            Dispatch(new UserSignedOut());
            Close(this);
            ShowViewModel<LoginViewModel>();
        }

        public ICommand ShowTutorialsCommand => new MvxCommand(
            () =>
            {
                ShowViewModel<TutorialViewModel>();
            });

        public ICommand ShowWebReportsCommand => new MvxCommand(
            () =>
            {
                ShowViewModel<WebReportsViewModel>();
            });

        public ICommand SetShowSettingsCommand => new MvxCommand(SetShowSettings);

        private void SetShowSettings()
        {
            ShowViewModel<SettingsViewModel>();
        }

        /// <summary>
        /// Set in Update from the photo uploads setting and checked again when the jobs command
        /// runs.
        /// </summary>
        public bool CanShowJobs { get; set; }

        public ICommand ShowMyJobsCommand => new MvxCommand(() =>
        {
            // The command does nothing while jobs are unavailable, even if a view still invokes
            // it.
            if (!CanShowJobs)
            {
                return;
            }

            ShowViewModel<MyJobsViewModel>();
        });

        private void UpdateCanShowReports(AppState appState)
        {
            CanShowReports = _reportsViewModel.HasReports;
            this.RaisePropertyChanged(() => CanShowReports);
        }

        /// <summary>
        /// Always false, so the developer entry is never offered through this flag.
        /// </summary>
        public bool CanShowDeveloper => false;

        public ICommand SetShowDeveloperCommand => new MvxCommand(SetShowDeveloperCommandHandler);

        private void SetShowDeveloperCommandHandler()
        {
            ShowViewModel<Developer.DeveloperViewModel>();
        }

        public bool CanShowReports { get; set; }

        public bool HasGlobalManageShares { get; set; }

        public ICommand SetShowReportsCommand => new MvxCommand(SetShowReports);

        private void SetShowReports()
        {
            ShowViewModel<ReportsViewModel>();
        }

        /// <summary>
        /// Setting the text dispatches it to the store. The resulting Update then opens the search
        /// results, or resets search state when the text is empty.
        /// </summary>
        public string SearchString
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                Dispatch(new SearchTextChanged(value));
            }
        }

        /// <summary>
        /// The _showingSearch guard keeps repeated state updates from stacking several results
        /// views.
        /// </summary>
        public void ShowSearch()
        {
            if (_showingSearch)
            {
                return;
            }

            _showingSearch = true;
            ShowViewModel<SearchResultsViewModel>();
        }

        /// <summary>
        /// Returns true when Escape was used to cancel a tray-boundary operation in progress.
        /// Otherwise it cancels any editable cross report and returns false.
        /// </summary>
        public bool Escaped()
        {
            if (TrayBoundarySharedState.HasStarted())
            {
                TrayBoundarySharedState.Cancel();
                return true;
            }

            CrossReportViewModel.EditableInstance?.Cancel();
            return false;
        }

        /// <summary>
        /// The tray-boundary operation stays paused while Space is held; SpaceUp resumes it.
        /// </summary>
        public void SpaceDown()
        {
            TrayBoundarySharedState.Paused = true;
        }

        public void SpaceUp()
        {
            TrayBoundarySharedState.Paused = false;
        }

        /// <summary>
        /// Loads the reports view model before dispatching the started message, so an Update caused
        /// by that message can already read it.
        /// </summary>
        public override void Start()
        {
            base.Start();
            _reportsViewModel = _loader.LoadViewModel(
                new MvxViewModelRequest<ReportsViewModel>(
                    new MvxBundle(new Dictionary<string, string>())), null) as ReportsViewModel;
            Dispatch(new MainDashboardStartedMessage());
        }
    }
}
