/*
 * Re-reads a project's mineral lock and reports it through messages. Execute dispatches Started
 * and fetches the lock for the stored project id. It reads that lock's data with GetLockData and
 * dispatches Success with it, or Failed with the exception if any step throws. Unlike the locking
 * action, it writes no lock data, and it has no static Run, so this flow runs only through an
 * action instance. Its messages derive from the same shared mineral-lock Started, Success and
 * Failed bases as the locking action's messages.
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
    public class RefreshProjectMineralLockInBackground : AsyncAction<AppState>
    {
        public const string Type = "RefreshProjectMineralLockInBackground";

        private readonly string _projectId;
        private readonly ILockRetriever _lockRetriever;

        /// <summary>
        /// The literal passed to base repeats the Type constant; keep the two equal.
        /// </summary>
        public RefreshProjectMineralLockInBackground(string projectId, ILockRetriever lockRetriever) : base(
            "RefreshProjectMineralLockInBackground")
        {
            _projectId = projectId;
            _lockRetriever = lockRetriever;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Errors from the lookup or the read, including cancellation, are turned into a Failed
            // message instead of propagating from Execute.
            try
            {
                dispatch(new RefreshProjectMineralLockInBackgroundStarted(_projectId));
                var lockResult = await _lockRetriever.GetProjectMineralLock(_projectId);
                // Only this call receives the cancellation token; the false argument is passed to
                // GetLockData as it stands.
                var lockData = await lockResult.GetLockData(false, cancellationToken);
                // Success carries whatever GetLockData returned, so a handler written for the
                // shared success base can update the stored lock from it.
                dispatch(new RefreshProjectMineralLockInBackgroundSuccess(_projectId, lockData));
            }
            catch (Exception ex)
            {
                dispatch(new RefreshProjectMineralLockInBackgroundFailed(_projectId, ex));
            }
        }
    }

    public class RefreshProjectMineralLockInBackgroundStarted : ProjectMineralLockStarted, IProjectSpecific
    {

        public const string Type = "RefreshProjectMineralLockInBackgroundStarted";

        public RefreshProjectMineralLockInBackgroundStarted(string projectId) : base(projectId,
            "RefreshProjectMineralLockInBackgroundStarted")
        {
        }
    }

    public class RefreshProjectMineralLockInBackgroundSuccess : ProjectMineralLockSuccess, IProjectSpecific
    {

        public const string Type = "RefreshProjectMineralLockInBackgroundSuccess";

        public RefreshProjectMineralLockInBackgroundSuccess (
            string projectId,
            IProjectMineralLockData projectLock
        ) : base(projectId, projectLock, "RefreshProjectMineralLockInBackgroundSuccess")
        { }
    }

    public class RefreshProjectMineralLockInBackgroundFailed : ProjectMineralLockFailed, IProjectSpecific
    {

        public const string Type = "RefreshProjectMineralLockInBackgroundFailed";

        public RefreshProjectMineralLockInBackgroundFailed(string projectId, Exception exception) : base(projectId,
            exception, "RefreshProjectMineralLockInBackgroundFailed")
        {
        }
    }
}
