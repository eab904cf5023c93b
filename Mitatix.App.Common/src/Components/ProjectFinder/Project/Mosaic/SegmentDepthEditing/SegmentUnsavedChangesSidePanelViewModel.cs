/*
 * Drives the "Edit" side panel for one borehole. It lists the boxes with unsaved segment changes
 * and shows whether the borehole's editing lock lets the current user save, complete or unlock.
 * The first Update captures the project and borehole ids from navigation state and requests the
 * lock. Later Updates rebuild UnsavedBoxes when the editable segments' timestamp changes, and
 * re-derive the lock flags when either timestamp changes. The four commands only dispatch actions
 * built by Messages.ActionCreator with the captured ids, and any results arrive through later
 * Updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentUnsavedChangesSidePanelViewModel : MvxComponent<AppState>
    {
        private readonly IStore<AppState> _store;

        private bool _canCompleteBorehole;
        private bool _canUnlockBorehole;
        private bool _haveLock;
        private bool _isBoreholeLocked;
        private bool _isOwnerOfUnlockedBorehole;
        private bool _hasLimitedEditingTime;

        private string _unlockTimeMessage;
        private string _lockedByUser;
        private string _unlockedByUser;
        private string _lockOwnedByOtherUserMessage;
        private string _limitedEditingTimeMessage;

        /// <summary>
        /// Set once by Initialize and passed to every dispatched action. They stay fixed even if
        /// navigation later points at another borehole.
        /// </summary>
        public string _boreholeId;
        public string _projectId;

        /// <summary>
        /// Lets Initialize run its body only on the first Update.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// ModifySegmentsViewModel uses this as the title of this panel's entry.
        /// </summary>
        public string Title => "Edit";

        public ObservableCollection<UnsavedBox> UnsavedBoxes { get; } = new ObservableCollection<UnsavedBox>();
        
        /// <summary>
        /// Starts empty so IsEnabledUnlockBorehole can read Length before any input.
        /// </summary>
        private string _reason = "";
        
        public SegmentUnsavedChangesSidePanelViewModel(IStore<AppState> store) : base(store)
        {
            _store = store;
        }

        public bool CanCompleteBorehole
        {
            get { return _canCompleteBorehole; }
            set
            {
                if (_canCompleteBorehole == value)
                    return;

                _canCompleteBorehole = value;
                RaisePropertyChanged(() => CanCompleteBorehole);
            }
        }

        public bool CanUnlockBorehole
        {
            get { return _canUnlockBorehole; }
            set
            {
                if (_canUnlockBorehole == value)
                    return;

                _canUnlockBorehole = value;
                RaisePropertyChanged(() => CanUnlockBorehole);
            }
        }

        /// <summary>
        /// Requires at least six characters: "stuck" (5) gives false, and "broken" (6) gives true.
        /// </summary>
        public bool IsEnabledUnlockBorehole => Reason.Length > 5;

        public bool HaveLock
        {
            get { return _haveLock; }
            set
            {
                if (_haveLock == value)
                    return;

                _haveLock = value;
                RaisePropertyChanged(() => HaveLock);
            }
        }

        public bool IsBoreholeLocked
        {
            get { return _isBoreholeLocked; }
            set
            {
                if (_isBoreholeLocked == value)
                    return;

                _isBoreholeLocked = value;
                RaisePropertyChanged(() => IsBoreholeLocked);
            }
        }

        public bool IsOwnerOfUnlockedBorehole
        {
            get { return _isOwnerOfUnlockedBorehole; }
            set
            {
                if (_isOwnerOfUnlockedBorehole == value)
                    return;

                _isOwnerOfUnlockedBorehole = value;
                RaisePropertyChanged(() => IsOwnerOfUnlockedBorehole);
            }
        }

        public bool HasLimitedEditingTime
        {
            get { return _hasLimitedEditingTime; }
            set
            {
                if (_hasLimitedEditingTime == value)
                    return;

                _hasLimitedEditingTime = value;
                RaisePropertyChanged(() => HasLimitedEditingTime);
            }
        }

        /// <summary>
        /// Each read creates a fresh command object bound to the private handler.
        /// </summary>
        public ICommand SaveCommand => new MvxCommand(SaveSegments);
        public ICommand CompleteBoreholeCommand => new MvxCommand(CompleteBorehole);

        public ICommand UnlockBoreholeCommand => new MvxCommand(UnlockBorehole);

        public ICommand RefreshBoreholeLockCommand => new MvxCommand(FetchBoreholeLock);

        private void SaveSegments()
        {
            // SaveSegments can yield several actions for the current UnsavedBoxes, and each is
            // dispatched in sequence order.
            foreach (var msg in Messages.ActionCreator.SaveSegments(_projectId, _boreholeId, UnsavedBoxes))
            {
                Dispatch(msg);
            }
        }

        private void CompleteBorehole()
        {
            Dispatch(Messages.ActionCreator.CompleteBorehole(_projectId, _boreholeId));
        }

        private void UnlockBorehole()
        {
            Dispatch(Messages.ActionCreator.UnlockBorehole(_projectId, _boreholeId, Reason));
        }

        private void FetchBoreholeLock()
        {
            // Called at initialization and by RefreshBoreholeLockCommand, which are its only
            // callers in this class.
            Dispatch(Messages.ActionCreator.FetchBoreholeLock(_projectId, _boreholeId, false));
        }

        public string UnlockTimeMessage
        {
            get { return _unlockTimeMessage; }
            set
            {
                if (string.Equals(_unlockTimeMessage, value))
                    return;

                _unlockTimeMessage = value;
                RaisePropertyChanged(() => UnlockTimeMessage);
            }
        }
        public string LockedByUser
        {
            get { return _lockedByUser; }
            set
            {
                if (string.Equals(_lockedByUser, value))
                    return;

                _lockedByUser = value;
                RaisePropertyChanged(() => LockedByUser);
            }
        }
        public string UnlockedByUser
        {
            get { return _unlockedByUser; }
            set
            {
                if (string.Equals(_unlockedByUser, value))
                    return;

                _unlockedByUser = value;
                RaisePropertyChanged(() => UnlockedByUser);
            }
        }
        public string LockOwnedByOtherUserMessage
        {
            get { return _lockOwnedByOtherUserMessage; }
            set
            {
                if (string.Equals(_lockOwnedByOtherUserMessage, value))
                    return;

                _lockOwnedByOtherUserMessage = value;
                RaisePropertyChanged(() => LockOwnedByOtherUserMessage);
            }
        }
        public string LimitedEditingTimeMessage
        {
            get { return _limitedEditingTimeMessage; }
            set
            {
                if (string.Equals(_limitedEditingTimeMessage, value))
                    return;

                _limitedEditingTimeMessage = value;
                RaisePropertyChanged(() => LimitedEditingTimeMessage);
            }
        }

        public string Reason
        {
            get { return _reason; }
            set
            {
                if (string.Equals(_reason, value))
                    return;
                _reason = value;
                // The enabled flag and the unlock command both depend on Reason, so their bindings
                // are refreshed along with Reason itself.
                RaisePropertyChanged(() => IsEnabledUnlockBorehole);
                RaisePropertyChanged(() => UnlockBoreholeCommand);
                RaisePropertyChanged(() => Reason);

                RaisePropertyChanged(() => IsEnabledUnlockBorehole);
            }
        }

        /// <summary>
        /// Public and idempotent: after the first call, further calls return at once, whatever
        /// state is passed.
        /// </summary>
        public void Initialize(AppState appState)
        {
            if (_initialized)
                return;

            _initialized = true;
            _boreholeId = appState.NavigationState.BoreholeId;
            _projectId = appState.NavigationState.ProjectId;

            FetchBoreholeLock();
        }

        protected override void Update(AppState appState)
        {
            Initialize(appState);

            BoreholeSegmentState boreholeState = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);

            // The lock flags are re-derived here too, because CanCompleteBorehole depends on
            // UnsavedBoxes.Count and on segment errors. Both of these change with the editable
            // segments.
            if (DidChange(boreholeState.EditableSegmentsLastUpdated, $"{nameof(SegmentUnsavedChangesSidePanelViewModel)}.{nameof(boreholeState.EditableSegmentsLastUpdated)}"))
            {
                //Get the unsaved updated boxes with their modified segments
                var newUnsavedBoxes = appState.GetUnsavedBoxes(_boreholeId);
                // Clearing and refilling keeps the getter-only collection instance that views are
                // bound to.
                UnsavedBoxes.Clear();
                foreach (var box in newUnsavedBoxes)
                    UnsavedBoxes.Add(box);
                RaisePropertyChanged(() => UnsavedBoxes);

                HandleLockUpdated(boreholeState);
            }

            if (DidChange(boreholeState.SegmentEditingLockLastUpdated, $"{nameof(SegmentUnsavedChangesSidePanelViewModel)}.{nameof(boreholeState.SegmentEditingLockLastUpdated)}"))
            {
                HandleLockUpdated(boreholeState);
            }
        }

        private void HandleLockUpdated(BoreholeSegmentState boreholeState)
        {
            // When there is no lock object, only HaveLock changes, and the other flags and
            // messages keep their last values.
            HaveLock = boreholeState.BoreholeLock != null;
            if (!HaveLock)
                return;

            // IsLocked is compared with true and with false separately, so a result that is
            // neither leaves all lock-derived fields untouched.
            if (boreholeState.BoreholeLock.IsLocked() == true)
            {
                IsBoreholeLocked = true;
                SetUnlockCondition(boreholeState);
            }
            else if (boreholeState.BoreholeLock.IsLocked() == false)
            {
                IsBoreholeLocked = false;
                SetCompleteCondition(boreholeState);
            }
        }

        private void SetCompleteCondition(BoreholeSegmentState borehole)
        {
            // A missing IsMine counts as not owned.
            IsOwnerOfUnlockedBorehole = ((IBoreholeUnlockedData)borehole.BoreholeLock).IsMine ?? false;
            UnlockedByUser = ((IBoreholeUnlockedData)borehole.BoreholeLock).UnlockedBy;
            // These are cleared on every pass, so an earlier expiry message does not survive after
            // AutoLockTime goes away or ownership moves.
            HasLimitedEditingTime = false;
            LimitedEditingTimeMessage = null;

            if (IsOwnerOfUnlockedBorehole)
            {
                // All three conditions must hold. An owner with two unsaved boxes, or with any
                // segment carrying an error, cannot complete.
                CanCompleteBorehole = UnsavedBoxes.Count == 0 && !DoesBoreholeHaveErrors(borehole) && borehole.BoreholeLock.IsUnlocked();
                if (((IBoreholeUnlockedData)borehole.BoreholeLock).AutoLockTime != null)
                {
                    HasLimitedEditingTime = true;
                    // Shown in local time as HH:mm; an auto-lock time of 09:30 local reads "Lock
                    // ownership expires at 09:30".
                    LimitedEditingTimeMessage = $"Lock ownership expires at " +
                                                $"{((IBoreholeUnlockedData)borehole.BoreholeLock).AutoLockTime.Value.ToLocalTime().ToString("HH:mm")}";
                }
            }
            else
            {
                // For a non-owner, CanCompleteBorehole keeps whatever value it last had.
                LockOwnedByOtherUserMessage = $"The lock is owned by {UnlockedByUser}";
            }
        }

        private void SetUnlockCondition(BoreholeSegmentState borehole)
        {
            // The cast below relies on the lock object being IBoreholeLockedData whenever IsLocked
            // returned true.
            CanUnlockBorehole = borehole.BoreholeLock.CanUnlockBorehole();
            LockedByUser = ((IBoreholeLockedData)borehole.BoreholeLock).LockedBy;

            if (!CanUnlockBorehole)
            {
                // One minute is added before formatting as HH:mm. An unlockable time of 10:29:30
                // local becomes 10:30:30 and shows as 10:30.
                UnlockTimeMessage = $"Borehole was locked by {LockedByUser} and is unavailable until " +
                                    $"{(((IBoreholeLockedData)borehole.BoreholeLock).UnlockableTime+TimeSpan.FromMinutes(1)).Value.ToLocalTime().ToString("HH:mm")}";
            }
        }

        /// <summary>
        /// Returns true as soon as any box has an editable segment with at least one error. If
        /// enumerating Boxes throws, the result is false, so completion is not held back by errors
        /// in that case.
        /// </summary>
        private static bool DoesBoreholeHaveErrors(BoreholeSegmentState boreholeState)
        {
            List<KeyValuePair<string, BoxSegmentState>> enumerated;
            try
            {
                // The snapshot is taken inside try so that only enumeration failures are caught;
                // the loop below is not guarded.
                enumerated = boreholeState.Boxes.ToList();
            }
            catch
            {
                return false;
            }

            foreach (var boxIdSegment in enumerated)
            {
                if (boxIdSegment.Value.EditableSegments.Object.FirstOrDefault(x => x.Errors.Count > 0) != null)
                    return true;
            }

            return false;
        }
    }

}
