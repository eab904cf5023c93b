/*
 * Store middleware that drives update checks and applies. It watches passing messages, dispatches
 * a fetch or apply action when the current state allows, then forwards the original message to the
 * next stage. A timer started by Initialize requests a check 30 seconds in and every 360 minutes
 * after that. A check that reports an update leads to an automatic apply unless a future
 * NextUpdateTime pauses it, while a manual apply request ignores the pause. Each path also
 * requires this instance to hold the update lock.
 */
using System;
using System.Threading;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Components.Update.Actions;
using Mitatix.App.Common.Components.Update.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;
using Action = System.Action;
using Timer = System.Threading.Timer;

namespace Mitatix.App.Common.Components.Update
{
    public class UpdateMiddleware : IMiddleware<AppState>, IDisposable
    {
        private Timer _scheduledUpdateCheckTimer;
        private IUpdateService updateService;
        private IUpdateLock _proxyUpdateLock;

        public UpdateMiddleware(IUpdateService updateService)
        {
            this.updateService = updateService;
        }

        public void Dispose()
        {
            _scheduledUpdateCheckTimer?.Dispose();
            _scheduledUpdateCheckTimer = null;
        }

        /// <summary>
        /// Resolved from the Mvx container on first use rather than injected, then cached; if it is
        /// null, the guards treat the lock as not held.
        /// </summary>
        private IUpdateLock updateLock
        {
            get
            {
                if (_proxyUpdateLock == null)
                {
                    _proxyUpdateLock = Mvx.Resolve<IUpdateLock>();
                }
                return _proxyUpdateLock;
            }
        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            switch (message.MessageType)
            {
                case StartFetchAppUpdateStatusAction.Type:
                    var state = store.State.UpdateState;
                    if (!ShouldFetchAppUpdateStatus(store.State))
                    {
                        break;
                    }
                    // The fetch action is dispatched before the request itself is passed on to
                    // next.
                    store.Dispatch(new FetchAppUpdateStatusAction(updateService));
                    break;
                case FetchAppUpdateStatusSuccess.Type:
                    var success = message.To<FetchAppUpdateStatusSuccess>();
                    // Only a result reporting an available update leads to the automatic apply
                    // path; other results pass through unchanged.
                    if (!success.IsUpdateAvailable)
                    {
                        break;
                    }
                    store.Dispatch(new AutomaticallyApplyAppUpdateAction());
                    break;
                case AutomaticallyApplyAppUpdateAction.Type:
                    var updateState = store.State.UpdateState;
                    // Example: after pausing, NextUpdateTime is 14 days ahead, IsEarlierThan
                    // returns true, and the automatic apply is skipped; with null or a past time,
                    // it proceeds if ShouldApplyUpdate allows.
                    if (!ShouldApplyUpdate(store.State) || IsEarlierThan(updateState.NextUpdateTime))
                    {
                        break;
                    }
                    store.Dispatch(new ApplyAppUpdateAction(updateService));
                    break;
                case StartApplyAppUpdateAction.Type:
                    // Only apply the update if one is available and we are not busy.
                    if (ShouldApplyUpdate(store.State))
                    {
                        store.Dispatch(new ApplyAppUpdateAction(updateService));
                    }
                    break;
            }

            next.Invoke(message);
        }

        /// <summary>
        /// A check is skipped while one is running, while IsOld with five minutes says the last
        /// result is not old, once an update has been applied in this session, or when the lock is
        /// not held.
        /// </summary>
        private bool ShouldFetchAppUpdateStatus(AppState state)
        {
            var updateState = state.UpdateState;
            if (updateState.UpdateAvailable.IsBusy)
            {
                return false;
            }
            if (!updateState.UpdateAvailable.IsOld(TimeSpan.FromMinutes(5)))
            {
                return false;
            }
            if (updateState.ApplyUpdate.Object != null)
            {
                return false;
            }
            return updateLock?.IsLockAcquired ?? false;
        }

        /// <summary>
        /// Applying needs a stored result saying an update exists, no apply in progress, no applied
        /// result yet, and the held lock; a null check result counts as no update.
        /// </summary>
        private bool ShouldApplyUpdate(AppState state)
        {
            var updateState = state.UpdateState;
            if (!(updateState.UpdateAvailable.Object?.UpdateAvailable ?? false))
            {
                return false;
            }
            if (updateState.ApplyUpdate.IsBusy)
            {
                return false;
            }
            if (updateState.ApplyUpdate.Object != null)
            {
                return false;
            }
            return updateLock?.IsLockAcquired ?? false;
        }

        /// <summary>
        /// True when the given time is still ahead of the local clock; null gives false.
        /// </summary>
        private bool IsEarlierThan(DateTimeOffset? time)
        {
            return time.HasValue && time.Value > DateTime.Now;
        }

        public void Initialize(IStore<AppState> store)
        {
            // The store travels as the timer state; the callback runs on a thread-pool thread,
            // first after 30 seconds and then every 360 minutes (six hours).
            _scheduledUpdateCheckTimer = new Timer(ScheduledUpdateCheck, store, TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(360));
        }

        private void ScheduledUpdateCheck(object state)
        {
            ((IStore<AppState>)state).Dispatch(new StartFetchAppUpdateStatusAction());
        }
    }
}
