/*
 * Locks a project's mineral lock and reports the outcome as messages. Execute passes the stored
 * project id, completion flag and lock retriever to the static Run. Run dispatches a Started
 * message, fetches the lock for the project and writes a locked record carrying the flag. It then
 * dispatches Success with the lock data that came back, or Failed with the caught exception. The
 * three message types derive from shared mineral-lock Started, Success and Failed bases, so code
 * written against those bases also receives these.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class LockProjectMineralLock : AsyncAction<AppState>
    {
        public const string Type = "LockProjectMineralLock";
        readonly string projectId;
        readonly ILockRetriever lockRetriever;
        readonly bool isComplete;

        /// <summary>
        /// The literal passed to base repeats the Type constant, so renaming one without the other
        /// leaves them out of step.
        /// </summary>
        public LockProjectMineralLock(string projectId, bool isComplete, ILockRetriever lockRetriever) : base("LockProjectMineralLock")
        {
            this.projectId = projectId;
            this.lockRetriever = lockRetriever;
            this.isComplete = isComplete;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Execute only forwards its fields, which lets callers run the same logic through Run
            // with explicit arguments and no action instance.
            return Run(dispatch, getState, cancellationToken, projectId, isComplete, lockRetriever);
        }

        public static async Task Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string projectId, bool isComplete, ILockRetriever lockRetriever)
        {
            // Any exception from the lookup or the save is caught below and dispatched as a Failed
            // message, so callers learn of failure through the message and not the task. This
            // includes a cancellation raised through the token given to SetLockData.
            try
            {
                dispatch(new LockProjectMineralLockStarted(projectId));
                var state = getState();
                // The saved record always marks the project locked and clears the unlock reason;
                // only isComplete depends on the caller.
                var mineralLockDataSaveFormat = new ProjectMineralLockDataSaveFormat
                {
                    isProjectLocked = true,
                    unlockReason = null,
                    isComplete = isComplete
                };
                var lockResult = await lockRetriever.GetProjectMineralLock(projectId);
                var lockData = await lockResult.SetLockData(mineralLockDataSaveFormat, cancellationToken);
                // Success is dispatched only after SetLockData returns, and it carries the data
                // SetLockData returned rather than the record built above.
                dispatch(new LockProjectMineralLockSuccess(projectId, lockData));
            }
            catch (Exception ex)
            {
                dispatch(new LockProjectMineralLockFailed(projectId, ex));
            }
        }

    }

    public class LockProjectMineralLockStarted : ProjectMineralLockStarted, IProjectSpecific
    {
        public const string Type = "LockProjectMineralLockStarted";

        public LockProjectMineralLockStarted(string projectId) : base(
            projectId, "LockProjectMineralLockStarted")
        {
        }
    }

    public class LockProjectMineralLockSuccess : ProjectMineralLockSuccess, IProjectSpecific
    {
        public const string Type = "LockProjectMineralLockSuccess";

        public LockProjectMineralLockSuccess(
            string projectId,
            IProjectMineralLockData projectLock
        ) : base(projectId, projectLock, "LockProjectMineralLockSuccess")
        { }
    }

    public class LockProjectMineralLockFailed : ProjectMineralLockFailed, IProjectSpecific
    {
        public const string Type = "LockProjectMineralLockFailed";

        public LockProjectMineralLockFailed(string projectId, Exception exception) : base(
            projectId, exception, "LockProjectMineralLockFailed")
        {
        }
    }

}
