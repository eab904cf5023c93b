/*
 * Discards the project's locally held spectral classification and then takes the mineral lock for
 * the project. It does this by awaiting DiscardLocalProjectSpectralClassification.Run and then
 * LockProjectMineralLock.Run, passing both the same dispatch, state accessor, cancellation token
 * and project id.
 */
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class DiscardAndLockProjectMineralLock : AsyncAction<AppState>
    {
        public const string Type =
            "SaveAndLockProjectMineralLock";

        readonly string projectId;
        readonly ILockRetriever lockRetriever;
        readonly bool isComplete;

        public DiscardAndLockProjectMineralLock(string projectId, bool isComplete, ILockRetriever lockRetriever)
            : base(Type)
        {
            this.projectId = projectId;
            this.lockRetriever = lockRetriever;
            this.isComplete = isComplete;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            await
                DiscardLocalProjectSpectralClassification.Run(dispatch, getState, cancellationToken, projectId);

            // The lock step starts only after the discard task completes, and it is skipped if
            // that task throws, because the exception leaves Execute at the first await.
            await
                LockProjectMineralLock.Run(dispatch, getState, cancellationToken, projectId, isComplete, lockRetriever);
        }
    }

}
