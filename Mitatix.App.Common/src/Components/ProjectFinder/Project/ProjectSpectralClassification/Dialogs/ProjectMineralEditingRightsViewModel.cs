/*
 * Drives the dialog that shows who holds editing rights on a project's mineral classification, and
 * lets the user change them. Init stores the project id and starts Loader, which is built around
 * GetEditingRights, the method that dispatches a fetch of the lock. Update reads the project's
 * spectral classification state and mirrors busy and error status into Loader and Deleter. It also
 * copies the lock's fields into bindable properties whenever the lock's LastUpdated changes.
 * Commands only dispatch lock actions to the store, and every result comes back through Update.
 * The dialog closes itself once the store's dialog value is no longer ProjectLock.
 */
using System;
using System.Windows.Input;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    public class ProjectMineralEditingRightsViewModel : MvxComponent<AppState>
    {
        string _projectId;

        readonly IMvxViewModelLoader _viewModelLoader;
        
        /// <summary>
        /// Starts empty and has a public setter so a bound text field can fill it.
        /// CanObtainEditingRights reads its length.
        /// </summary>
        private string _unlockReason = "";
        /// <summary>
        /// The last lock object read from the store. It stays null until a fetched lock arrives,
        /// and while it is null HasDownloadedLock, HasEditingRights and CanObtainEditingRights are
        /// all false.
        /// </summary>
        private IProjectMineralLockData _mineralLock;

        private bool _canUnlock;
        private bool _isLocked;
        private string _unlockedBy;
        private string _lockedBy;
        private string _expireDate;
        private bool? _isMine;
        private DateTime? _unlockableTime;
        private DateTime? _autoLockTime;
        private DateTime? _lockLastEditDate;
        private bool _hasUnsavedEdits;

        /// <summary>
        /// Loader tracks the lock fetch and Deleter tracks deleting the edited data. Update copies
        /// busy and error status into both on every call.
        /// </summary>
        public LoaderViewModel Loader { get; }
        public LoaderViewModel Deleter { get; }

        /// <summary>
        /// Computed from both loaders, so Update raises it by hand on every call.
        /// </summary>
        public bool LoaderHasInfo => Loader?.HasInfo == true || Deleter?.HasInfo == true;

        public ICommand CloseCommand => new MvxCommand(CloseHandler);
        
        public ICommand ReleaseEditingRightsAndSaveCommand => new MvxCommand(ReleaseEditingRightsAndSaveHandler);

        public ICommand ReleaseEditingRightsAndDiscardCommand => new MvxCommand(ReleaseEditingRightsAndDiscardHandler);

        public ICommand ObtainEditingRightsCommand => new MvxCommand(ObtainEditingRightsHandler);

        public ICommand CompleteEditingCommand => new MvxCommand(CompleteEditingHandler);
        
        public ICommand ViewProductsCommand => new MvxCommand(ViewProductsHandler);

        public ICommand DeleteAllChangesCommand => new MvxCommand(DeleteEditedProjectMineralHandler);

        public string UnlockReason
        {
            get { return _unlockReason; }
            set
            {
                // CanObtainEditingRights depends on the reason's length when the lock is complete,
                // so every change to the reason re-raises it.
                if (string.Equals(_unlockReason, value)) return;
                _unlockReason = value;
                RaisePropertyChanged(() => CanObtainEditingRights);
                RaisePropertyChanged(() => UnlockReason);
                RaisePropertyChanged(() => CanObtainEditingRights);
            }
        }

        public bool CanUnlock
        {
            get { return _canUnlock; }
            private set
            {
                if (_canUnlock == value) return;
                _canUnlock = value;
                RaisePropertyChanged(() => CanUnlock);
            }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            private set
            {
                if (_isLocked == value) return;
                _isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        public string UnlockedBy
        {
            get { return _unlockedBy; }
            private set
            {
                if (string.Equals(_unlockedBy, value)) return;
                _unlockedBy = value;
                RaisePropertyChanged(() => UnlockedBy);
            }
        }

        public string LockedBy
        {
            get { return _lockedBy; }
            private set
            {
                if (string.Equals(_lockedBy, value)) return;
                _lockedBy = value;
                RaisePropertyChanged(() => LockedBy);
            }
        }

        public string ExpireDate
        {
            get { return _expireDate; }
            private set
            {
                if (string.Equals(_expireDate, value)) return;
                _expireDate = value;
                RaisePropertyChanged(() => ExpireDate);
            }
        }

        public bool? IsMine
        {
            get { return _isMine; }
            private set
            {
                if (Equals(_isMine, value)) return;
                _isMine = value;
                RaisePropertyChanged(() => IsMine);
            }
        }

        public DateTime? UnlockableTime
        {
            get { return _unlockableTime; }
            private set
            {
                if (Equals(_unlockableTime, value)) return;
                _unlockableTime = value;
                RaisePropertyChanged(() => UnlockableTime);
            }
        }

        public DateTime? AutoLockTime
        {
            get { return _autoLockTime; }
            private set
            {
                if (Equals(_autoLockTime, value)) return;
                _autoLockTime = value;
                RaisePropertyChanged(() => AutoLockTime);
            }
        }

        public DateTime? LockLastEditDate
        {
            get { return _lockLastEditDate; }
            private set
            {
                if (Equals(_lockLastEditDate, value)) return;
                _lockLastEditDate = value;
                RaisePropertyChanged(() => LockLastEditDate);
            }
        }

        public bool HasDownloadedLock => _mineralLock != null;

        public bool HasEditingRights => _mineralLock?.IsMine ?? false;

        /// <summary>
        /// A completed lock needs a reason before it can be unlocked, and CanObtainEditingRights
        /// applies that length rule.
        /// </summary>
        public bool RequiresUnlockReason => _mineralLock != null && _mineralLock.IsComplete;

        /// <summary>
        /// Needs a loaded lock that is either not complete, or complete with a reason longer than
        /// three characters. For example, "fix" (3) is refused and "fixes" (5) passes; a null
        /// reason makes the lifted comparison false.
        /// </summary>
        public bool CanObtainEditingRights => _mineralLock != null && 
                                              (!_mineralLock.IsComplete || (_mineralLock.IsComplete && UnlockReason?.Length > 3));

        public bool HasUnsavedEdits
        {
            get => _hasUnsavedEdits;
            private set
            {
                if (_hasUnsavedEdits == value) return;
                _hasUnsavedEdits = value;
                RaisePropertyChanged(() => HasUnsavedEdits);
            }
        }

        /// <summary>
        /// Each LoaderViewModel gets the callback it runs when started. Loader fetches the lock,
        /// and Deleter discards and deletes the edited classification data.
        /// </summary>
        public ProjectMineralEditingRightsViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store) : base(store)
        {
            _viewModelLoader = viewModelLoader;

            Loader = new LoaderViewModel(GetEditingRights);
            Deleter = new LoaderViewModel(DeleteEditedProjectMineralHandler);
            Deleter.LoadingMessage = "Deleting edited...";
        }

        public void Init(string projectId)
        {
            // Stored first because every action this view model dispatches, including the lock
            // fetch, carries the project id.
            _projectId = projectId;

            Loader.Start();
        }

        void CloseHandler()
        {
            // Dispatches a close instead of calling Close. The view model closes itself in
            // HandleDialogChanged when the store's dialog value leaves ProjectLock.
            Dispatch(new CloseProjectMineralDialog(_projectId));
        }

        void ReleaseEditingRightsAndSaveHandler()
        {
            Dispatch(ActionCreator.SaveAndLockProjectMineralLock(_projectId));
            // The popup is hidden as soon as the action is sent, without waiting for the save and
            // lock to finish.
            ShowSavePendingChangesPopup = false;
        }

        void ReleaseEditingRightsAndDiscardHandler()
        {
            Dispatch(ActionCreator.DiscardAndLockProjectMineralLock(_projectId));
            ShowSavePendingChangesPopup = false;
        }

        void ObtainEditingRightsHandler()
        {
            // Sends the current UnlockReason along with the unlock request.
            Dispatch(ActionCreator.UnlockProjectMineralLock(_projectId, UnlockReason));
        }

        void GetEditingRights()
        {
            Dispatch(ActionCreator.FetchProjectMineralLock(_projectId));
        }

        void CompleteEditingHandler()
        {
            Dispatch(ActionCreator.CompleteProjectMineralEditing(_projectId));
        }

        void ViewProductsHandler()
        {
            Dispatch(new ShowProjectMineralProductGenerationDialog(_projectId));
        }

        void DeleteEditedProjectMineralHandler()
        {
            // Used both by DeleteAllChangesCommand and as Deleter's start callback.
            Dispatch(ActionCreator.DiscardAndDeleteEditedProjectMineralSpectralClassification(_projectId));
        }

        public IMvxCommand CloseUnsavedChangesPopupCommand => new MvxCommand(CloseUnsavedChangesPopupHandler);

        void CloseUnsavedChangesPopupHandler() => ShowSavePendingChangesPopup = false;

        bool _showSavePendingChangesPopup;
        /// <summary>
        /// Set from outside. The save, discard and close-popup handlers all reset it to false.
        /// </summary>
        public bool ShowSavePendingChangesPopup
        {
            get { return _showSavePendingChangesPopup; }
            set
            {
                if (_showSavePendingChangesPopup == value)
                    return;
                _showSavePendingChangesPopup = value;
                RaisePropertyChanged(() => ShowSavePendingChangesPopup);
            }
        }

        protected override void Update(AppState appState)
        {
            var projectState = AppStateSelectors.GetProject(appState, _projectId);
            // While the project is absent from the store nothing is refreshed, not even the
            // loaders' busy and error state.
            if (projectState == null) return;

            var state = projectState.SpectralClassification;

            Loader.IsLoading = state.MineralLock.IsBusy;
            Loader.ErrorMessage = state.MineralLock.Exception?.Message;
            Deleter.IsLoading = state.ProjectMineralGroups.IsBusy;
            Deleter.ErrorMessage = state.ProjectMineralGroups.Exception?.Message;

            // Refreshed on every Update, not only when the lock changes.
            HasUnsavedEdits = state.PendingEdits.Object.HasPendingEdits;
            RaisePropertyChanged(() => LoaderHasInfo);

            // The lock's fields are recopied only when DidChange reports a new LastUpdated for the
            // lock.
            if (DidChange(state.MineralLock.LastUpdated, nameof(state.MineralLock)))
            {
                UpdateMineralLock(state);
            }

            if (DidChange(state.Dialog.LastUpdated))
            {
                HandleDialogChanged(state);
            }
        }

        void HandleDialogChanged(ProjectSpectralClassificationState state)
        {
            // Any dialog value other than ProjectLock means another dialog has taken over, so this
            // one closes.
            if (state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.ProjectLock)
            {
                Close(this);
            }
        }

        void UpdateMineralLock(ProjectSpectralClassificationState state)
        {
            // This may become null. The mirrored fields then keep their old values, but the
            // properties computed from _mineralLock turn false.
            _mineralLock = state.MineralLock.Object;

            if (_mineralLock != null)
            {
                IsMine = _mineralLock.IsMine;
                UnlockedBy = _mineralLock.UnlockedBy;
                LockedBy = _mineralLock.LockedBy;
                // Times are converted to local time so they compare directly with DateTime.Now
                // when CanUnlock is worked out.
                UnlockableTime = _mineralLock.UnlockableTime?.ToLocalTime();
                AutoLockTime = _mineralLock.AutoLockTime?.ToLocalTime();
                IsLocked = _mineralLock.IsProjectLocked;
                // Requires a locked project whose unlockable time has passed. For example, with
                // UnlockableTime at 10:00 and the clock at 10:05 this gives true; a null
                // UnlockableTime makes the comparison false.
                CanUnlock = IsLocked && UnlockableTime < DateTime.Now;
                LockLastEditDate = _mineralLock.LastModified?.ToLocalTime();
            }

            // Raises every property so the computed ones, such as HasEditingRights,
            // RequiresUnlockReason and CanObtainEditingRights, refresh along with the copied
            // fields.
            RaiseAllPropertiesChanged();
        }
    }
}
