/*
 * Mirrors a borehole's classification lock and its unsaved mineral-class mappings from the app
 * store into bindable properties, and turns panel commands into dispatched actions. Update takes
 * the current app state: Initialize picks up the project and borehole ids from navigation, then
 * the lock and unsaved-mapping sections are reprocessed only when their LastUpdated stamps
 * register as changed. Each lock path, with or without completion, product generation or
 * navigation, first checks for unsaved mappings. If any exist, it opens a save-or-discard dialog
 * whose callbacks save or discard and then lock. Every path sets IsComplete before dispatching,
 * because LockClassification is built from the _isComplete field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Dialogs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Classification;
using static Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages.ActionCreator;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationQaqcSidePanelViewModel : MvxComponent<AppState>
    {
        private string _boreholeId;
        private string _projectId;
        private ProjectState _projectState;
        private readonly ILockRetriever _lockRetriever;
        private readonly IClassificationProductModel _classificationProductModel;
        private readonly IStore<AppState> _store;

        /// <summary>
        /// Keyed by classification filter; the whole dictionary is replaced, not edited in place,
        /// by UpdateUnsavedMineralClassMappings. The lock paths treat any key as unsaved work, even
        /// one whose collection is empty, and they treat null the same way.
        /// </summary>
        public Dictionary<SpectralClassificationFilter, MvxObservableCollection<UnsavedMineralClassMapping>> UnsavedMineralClassMappings { get; private set; } = new Dictionary<SpectralClassificationFilter, MvxObservableCollection<UnsavedMineralClassMapping>>();

        public ClassificationQaqcSidePanelViewModel(IStore<AppState> store, ILockRetriever lockRetriever, IClassificationProductModel classificationProductModel) : base(store)
        {
            _store = store;
            _lockRetriever = lockRetriever;
            _classificationProductModel = classificationProductModel;
        }

        public bool HaveLock { get; private set; }
        public bool IsBoreholeLocked { get; private set; }
        public bool CanUnlockBorehole { get; private set; }

        public bool IsEnabledUnlockBorehole
        {
            // The unlock button stays enabled while the borehole is not complete. Once it is
            // complete, the reason must be longer than five characters: "fixed" (5) keeps the
            // button disabled, and "fixing" (6) enables it.
            get { return !IsComplete || UnlockReason.Length > 5; }
        }

        public string UnlockTimeMessage { get; private set; }
        public bool IsOwnerOfUnlockedBorehole { get; private set; }

        public string LockOwnedByOtherUserMessage { get; private set; }
        public bool HasLimitedEditingTime { get; private set; }
        public string LimitedEditingTimeMessage { get; private set; }
        public string UnlockedByUser { get; private set; }
        public string LockedByUser { get; private set; }

        public bool CanProjectMineralEdit { get; private set; }

        private string _unlockReason = "";
        public string UnlockReason
        {
            get { return _unlockReason; }
            // Only IsEnabledUnlockBorehole is raised here, because the button state is derived
            // from the reason length.
            set
            {
                _unlockReason = value;
                RaisePropertyChanged(() => IsEnabledUnlockBorehole);
            }
        }

        /// <summary>
        /// Each getter returns a new MvxCommand wrapping one of the private handlers below.
        /// </summary>
        public ICommand RefreshBoreholeLockCommand => new MvxCommand(RefreshBoreholeLock);
        public ICommand UnlockBoreholeCommand => new MvxCommand(UnlockBoreholeLock);
        public ICommand SaveChangesCommand => new MvxCommand(SaveChanges);
        public ICommand DiscardChangesCommand => new MvxCommand(DiscardChanges);
        public ICommand LockBoreholeCommand => new MvxCommand(LockBorehole);
        public ICommand CompleteAndLockBoreholeCommand => new MvxCommand(CompleteAndLockBorehole);
        public ICommand CompleteAndLockBoreholeWithProductGenerationCommand => new MvxCommand(CompleteAndLockBoreholeWithProductGeneration);
        public ICommand OpenLockAndCompletePopupCommand => new MvxCommand(OpenLockAndCompletePopup);
        public ICommand CompleteAndLockBoreholeNavigateToProjectMineralCommand => new MvxCommand(CompleteAndLockBoreholeNavigateToProjectMineralHandler);
        /// <summary>
        /// Kept after creation so Update can keep forwarding app state to the dialog while it is
        /// open or reopened.
        /// </summary>
        private ClassificationProductGenerationDialogViewModel _productGenerationDialogViewModel;

        private void RefreshBoreholeLock()
        {
            // The result is not read here; the panel reacts in Update when the lock's LastUpdated
            // stamp registers as changed.
            Dispatch(FetchClassificationLock(_projectId, _boreholeId));
        }

        private void UnlockBoreholeLock()
        {
            // Sends the reason exactly as typed; the only gate on it is IsEnabledUnlockBorehole on
            // the button.
            Dispatch(UnlockBoreholeForClassificationEditing(_projectId, _boreholeId, UnlockReason));
        }

        private void SaveChanges()
        {
            Dispatch(SaveClassificationMappingChanges(_projectId, _boreholeId));
        }

        private void DiscardChanges()
        {
            Dispatch(DiscardClassificationMappingChanges(_projectId, _boreholeId));
        }

        private void LockBorehole()
        {
            // The popup is closed before the unsaved check, so it is already gone when the
            // save-or-discard dialog appears.
            IsLockAndCompletePopupOpen = false;
            if (UnsavedMineralClassMappings == null || UnsavedMineralClassMappings.Any())
            {
                //There are unsaved changes, show save / discard dialog
                ShowDialog(new ClassificationSaveOrDiscardDialogViewModel(_projectId, SaveThenLockBoreholeHandler, DiscardThenLockBoreholeHandler, _store));
                return;
            }
            // IsComplete must be set before building the action, because LockClassification reads
            // _isComplete; setting it afterwards would send the previous value.
            IsComplete = false;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void SaveThenLockBoreholeHandler()
        {
            // The save action is dispatched before the lock action, so the store receives them in
            // that order.
            SaveChanges();
            IsComplete = false;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void DiscardThenLockBoreholeHandler()
        {
            // Same sequence as the save variant, but the unsaved mappings are discarded before the
            // lock is requested.
            DiscardChanges();
            IsComplete = false;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void CompleteAndLockBorehole()
        {
            IsLockAndCompletePopupOpen = false;
            if (UnsavedMineralClassMappings == null || UnsavedMineralClassMappings.Any())
            {
                //There are unsaved changes, show save / discard dialog
                ShowDialog(new ClassificationSaveOrDiscardDialogViewModel(_projectId, SaveThenCompleteAndLockBorehole, DiscardThenCompleteAndLockBorehole, _store));
                return;
            }
            // Marks the borehole complete; the lock action carries true through _isComplete.
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void SaveThenCompleteAndLockBorehole()
        {
            SaveChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void DiscardThenCompleteAndLockBorehole()
        {
            DiscardChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
        }

        private void CompleteAndLockBoreholeWithProductGeneration()
        {
            // Like the other complete-and-lock paths, unsaved mappings are saved or discarded
            // before locking.
            if (UnsavedMineralClassMappings == null || UnsavedMineralClassMappings.Any())
            {
                //There are unsaved changes, show save / discard dialog
                IsLockAndCompletePopupOpen = false;
                ShowDialog(new ClassificationSaveOrDiscardDialogViewModel(_projectId, SaveThenCompleteAndLockBoreholeWithProductGeneration,
                    DiscardThenCompleteAndLockBoreholeWithProductGeneration, _store));
                return;
            }
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            // A new dialog is built on every run from the cached _projectState and the lock and
            // product services; Start is called before the dialog is shown.
            _productGenerationDialogViewModel = new ClassificationProductGenerationDialogViewModel(Dispatch, _projectState, _boreholeId, _lockRetriever, _classificationProductModel);
            _productGenerationDialogViewModel.Start();
            ShowDialog(_productGenerationDialogViewModel);
            // On this path the popup is closed only after the product dialog is shown; in the
            // unsaved branch it is closed before the save-or-discard dialog.
            IsLockAndCompletePopupOpen = false;

        }

        private void SaveThenCompleteAndLockBoreholeWithProductGeneration()
        {
            SaveChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            // Mirrors the direct path after saving; the lock action is dispatched before the
            // product dialog starts.
            _productGenerationDialogViewModel = new ClassificationProductGenerationDialogViewModel(Dispatch, _projectState, _boreholeId, _lockRetriever, _classificationProductModel);
            _productGenerationDialogViewModel.Start();
            ShowDialog(_productGenerationDialogViewModel);
        }

        private void DiscardThenCompleteAndLockBoreholeWithProductGeneration()
        {
            DiscardChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            _productGenerationDialogViewModel = new ClassificationProductGenerationDialogViewModel(Dispatch, _projectState, _boreholeId, _lockRetriever, _classificationProductModel);
            _productGenerationDialogViewModel.Start();
            ShowDialog(_productGenerationDialogViewModel);
        }

        /// <summary>
        /// Same flow as CompleteAndLockBorehole, with a navigation message after the lock.
        /// </summary>
        private void CompleteAndLockBoreholeNavigateToProjectMineralHandler()
        {
            IsLockAndCompletePopupOpen = false;
            if (UnsavedMineralClassMappings == null || UnsavedMineralClassMappings.Any())
            {
                //There are unsaved changes, show save / discard dialog
                ShowDialog(new ClassificationSaveOrDiscardDialogViewModel(_projectId, SaveThenCompleteAndLockBoreholeNavigateToProjectMineralHandler,
                    DiscardThenCompleteAndLockBoreholeNavigateToProjectMineralHandler, _store));
                return;
            }
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            // Dispatched after the lock action, so the lock request is queued before navigating to
            // the project-level classification view.
            Dispatch(new NavigateToProjectSpectralClassificationMessage(_projectId));
        }

        private void SaveThenCompleteAndLockBoreholeNavigateToProjectMineralHandler()
        {
            SaveChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            Dispatch(new NavigateToProjectSpectralClassificationMessage(_projectId));
        }

        private void DiscardThenCompleteAndLockBoreholeNavigateToProjectMineralHandler()
        {
            DiscardChanges();
            IsComplete = true;
            Dispatch(LockClassification(_projectId, _boreholeId, _isComplete));
            Dispatch(new NavigateToProjectSpectralClassificationMessage(_projectId));
        }

        private void OpenLockAndCompletePopup()
        {
            IsLockAndCompletePopupOpen = true;
        }

        private bool _isLockAndCompletePopupOpen;
        public bool IsLockAndCompletePopupOpen
        {
            get { return _isLockAndCompletePopupOpen; }
            set
            {
                _isLockAndCompletePopupOpen = value;
                RaisePropertyChanged(() => IsLockAndCompletePopupOpen);
            }
        }

        /// <summary>
        /// Reloads the ids and project state only when navigation points to a different project or
        /// borehole. If either new id is null, the previous ids are kept and nothing else changes.
        /// For example, moving from borehole A to borehole B in the same project sets
        /// boreholeIdHasChanged and reloads _projectState.
        /// </summary>
        private void Initialize(AppState state)
        {
            var newProjectId = state.NavigationState.ProjectId;
            var newBoreholeId = state.NavigationState.BoreholeId;

            var projectIdHasChanged = _projectId != newProjectId;
            var boreholeIdHasChanged = _boreholeId != newBoreholeId;

            if (!projectIdHasChanged && !boreholeIdHasChanged)
            {
                return;
            }

            if (newProjectId == null || newBoreholeId == null)
            {
                return;
            }

            _boreholeId = newBoreholeId;
            _projectId = newProjectId;

            if (_projectId != null)
            {
                // The permission is re-read whenever the project or borehole changes, so switching
                // projects updates CanProjectMineralEdit.
                _projectState = AppStateSelectors.GetProject(state, _projectId);
                // GetProject may return null before the project is loaded; Update sets the
                // permission once it is available.
                CanProjectMineralEdit = _projectState?.PermissionSet.CanEditProjectMinerals == true;
            }
        }

        protected override void Update(AppState appState)
        {
            // Initialize runs first so the lookups below use the ids of the current navigation
            // target.
            Initialize(appState);
            var projectState = AppStateSelectors.GetProject(appState, _projectId);
            var borehole = AppStateSelectors.GetBoreholeState(appState, _projectId, _boreholeId);

            // Until both the project and the borehole are present in the state, nothing below
            // runs, including the product dialog update.
            if (borehole == null || projectState == null)
            {
                return;
            }

            // Covers the case where Initialize ran before the project was loaded; the permission
            // is filled in here instead.
            if (_projectState == null)
            {
                _projectState = projectState;
                CanProjectMineralEdit = projectState.PermissionSet.CanEditProjectMinerals;
            }

            var classificationState = borehole.SpectralClassification;

            //Always update the product generation state so that it doesn't have to initalize everytime it is opened.
            _productGenerationDialogViewModel?.Update(appState);

            // Each section has its own DidChange key, so a change to the mappings does not
            // reprocess the lock, and the reverse holds too.
            if (DidChange(classificationState.BoreholeLock.LastUpdated, "BoreholeLockLastUpdated"))
            {
                HandleLockUpdated(classificationState);
            }

            if (DidChange(classificationState.UnsavedMineralClassMappings.LastUpdated, "UnsavedMineralClassMappingsLastUpdated"))
            {
                UpdateUnsavedMineralClassMappings(classificationState);
            }
        }

        private bool _isComplete;
        public bool IsComplete
        {
            get { return _isComplete; }
            // IsEnabledUnlockBorehole depends on this flag, so both notifications are raised.
            set
            {
                _isComplete = value;
                RaisePropertyChanged(() => IsComplete);
                RaisePropertyChanged(() => IsEnabledUnlockBorehole);
            }
        }

        private void UpdateUnsavedMineralClassMappings(SpectralClassificationState state)
        {
            // Builds a fresh dictionary and copies each filter's mappings into a new observable
            // collection, so the bound collections are separate objects from the store's lists.
            var unsavedMineralClassMappings = new Dictionary<SpectralClassificationFilter, MvxObservableCollection<UnsavedMineralClassMapping>>();

            state.UnsavedMineralClassMappings.Object.ForEach(x => { unsavedMineralClassMappings.Add(x.Key, new MvxObservableCollection<UnsavedMineralClassMapping>(x.Value)); });

            UnsavedMineralClassMappings = unsavedMineralClassMappings;
            RaisePropertyChanged(() => UnsavedMineralClassMappings);
            // Lock-related properties are re-raised here as well, so views bound to them refresh
            // after a mapping update.
            RaiseLockUpdated();
        }

        private void HandleLockUpdated(SpectralClassificationState state)
        {
            // With no lock object, only HaveLock changes; the other lock fields keep their earlier
            // values and are re-raised as they are.
            HaveLock = state.BoreholeLock.Object != null;

            if (HaveLock)
            {
                var isLocked = state.BoreholeLock.Object.IsLocked();

                // Comparing with true and false separately means that, if IsLocked() returns null,
                // both branches are skipped and IsBoreholeLocked keeps its previous value.
                if (isLocked == true)
                {
                    IsBoreholeLocked = true;
                    SetUnlockCondition(state);
                }
                else if (isLocked == false)
                {
                    IsBoreholeLocked = false;
                    SetCompleteCondition(state);
                }

                // IsComplete is always copied from the lock so it follows the current borehole's
                // completion status.
                IsComplete = state.BoreholeLock.Object.IsComplete;
            }
            RaiseLockUpdated();
        }

        /// <summary>
        /// The plain auto-properties do not notify on their own, so every lock-derived property is
        /// announced here in one batch.
        /// </summary>
        private void RaiseLockUpdated()
        {
            RaisePropertyChanged(() => HaveLock);
            RaisePropertyChanged(() => IsBoreholeLocked);
            RaisePropertyChanged(() => IsOwnerOfUnlockedBorehole);
            RaisePropertyChanged(() => UnlockedByUser);
            RaisePropertyChanged(() => HasLimitedEditingTime);
            RaisePropertyChanged(() => LimitedEditingTimeMessage);
            RaisePropertyChanged(() => LockOwnedByOtherUserMessage);
            RaisePropertyChanged(() => CanUnlockBorehole);
            RaisePropertyChanged(() => LockedByUser);
            RaisePropertyChanged(() => UnlockTimeMessage);
        }

        private void SetCompleteCondition(SpectralClassificationState state)
        {
            // The unlocked branch casts the lock object to IBoreholeUnlockedData, so an object
            // that does not implement it throws here.
            IsOwnerOfUnlockedBorehole = ((IBoreholeUnlockedData)state.BoreholeLock.Object).IsMine == true;
            UnlockedByUser = ((IBoreholeUnlockedData)state.BoreholeLock.Object).UnlockedBy;

            // The limited-time fields are reset on every call, so a previous owner's expiry
            // message does not carry over.
            HasLimitedEditingTime = false;
            LimitedEditingTimeMessage = null;
            if (IsOwnerOfUnlockedBorehole)
            {
                if (((IBoreholeUnlockedData)state.BoreholeLock.Object).AutoLockTime.HasValue)
                {
                    HasLimitedEditingTime = true;
                    // Shows the auto-lock time converted to local time as hours and minutes, for
                    // example 14:05.
                    LimitedEditingTimeMessage = $"Your editing rights expire at {((IBoreholeUnlockedData)state.BoreholeLock.Object).AutoLockTime.Value.ToLocalTime():HH:mm}";
                }
            }
            else
            {
                // Set only when another user holds the unlock.
                LockOwnedByOtherUserMessage = $"{UnlockedByUser} has the right to edit";
            }
        }

        private void SetUnlockCondition(SpectralClassificationState borehole)
        {
            // When the borehole can be unlocked, UnlockTimeMessage is left unchanged.
            CanUnlockBorehole = borehole.BoreholeLock.Object.CanUnlockBorehole();
            LockedByUser = ((IBoreholeLockedData)borehole.BoreholeLock.Object).LockedBy;
            if (!CanUnlockBorehole)
            {
                // UnlockableTime must have a value here, because .Value throws otherwise. One
                // minute is added before display: an UnlockableTime of 13:59 local is shown as
                // 14:00.
                UnlockTimeMessage =
                 $"{LockedByUser} requested product generation and will complete at {(((IBoreholeLockedData)borehole.BoreholeLock.Object).UnlockableTime.Value + TimeSpan.FromMinutes(1)).ToLocalTime():HH:mm}";
            }
        }
    }
}
