/*
 * Unlocks a project's mineral lock. Execute dispatches Started, fetches the lock through the
 * retriever and reads its current data. It then requires the project to be locked, and a completed
 * lock to come with an unlock reason. Finally it saves data marking the lock unlocked and not
 * complete, and dispatches Success with the saved result. Both checks throw, so a rejected request
 * ends, like any other error, in a Failed message.
 */
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class UnlockProjectMineralLock : AsyncAction<AppState>
    {
        public new const string Type = nameof(UnlockProjectMineralLock);

        private readonly string _projectId;
        private readonly ILockRetriever _lockRetriever;
        private readonly string _unlockReason;

        public UnlockProjectMineralLock(
            string projectId,
            ILockRetriever lockRetriever,
            string unlockReason) : base(Type)
        {
            this._projectId = projectId;
            this._lockRetriever = lockRetriever;
            this._unlockReason = unlockReason;
        }

        public override async Task Execute(
            Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new UnlockProjectMineralLockStarted(this._projectId));

                var @lock = await this._lockRetriever.GetProjectMineralLock(this._projectId);

                var lockData = await @lock.GetLockData(false, cancellationToken);

                // A project that is not currently locked is rejected here.
                if (!((IProjectLockData) lockData).IsProjectLocked)
                {
                    throw new ArgumentException("Cannot unlock a locked project");
                }

                // A null or empty reason is refused only when the lock is complete. For example,
                // IsComplete true with reason "" throws, while IsComplete false with no reason
                // proceeds.
                if (lockData.IsComplete && string.IsNullOrEmpty(this._unlockReason))
                {
                    throw new ArgumentException("Need to give a reason to unlock a completed borehole");                        
                }

                // isComplete is reset to false, so unlocking clears the completed state; the
                // reason is stored as given, and may be null.
                var updatedLockData = new ProjectMineralLockDataSaveFormat
                {
                    isProjectLocked = false,
                    unlockReason = this._unlockReason,
                    isComplete = false
                };

                var lockResult = await @lock.SetLockData(updatedLockData, cancellationToken);

                dispatch(new UnlockProjectMineralLockSuccess(this._projectId, lockResult));
            }
            catch (Exception exception)
            {
                dispatch(new UnlockProjectMineralLockFailed(this._projectId, exception));
            }
        }
    }
}
