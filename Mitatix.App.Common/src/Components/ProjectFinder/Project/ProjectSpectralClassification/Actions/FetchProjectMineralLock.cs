/*
 * Loads a project's mineral lock and reports the outcome as messages. Execute dispatches Started,
 * asks the lock retriever for the project's lock object, and reads its data. It then dispatches
 * Success with that data, or Failed with the caught exception. Each message carries the project id
 * and passes its own Type string to a shared mineral-lock message base.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions
{
    public class FetchProjectMineralLock : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectMineralLock";

        private readonly string _projectId;

        private readonly ILockRetriever _lockRetriever;

        public FetchProjectMineralLock(string projectId, ILockRetriever lockRetriever) : base(Type)
        {
            _projectId = projectId;

            _lockRetriever = lockRetriever;
        }

        /// <summary>
        /// Both awaits sit in one try, so a failure in the retriever or in GetLockData becomes a
        /// Failed message rather than escaping Execute. The cancellation token reaches only
        /// GetLockData, and any OperationCanceledException it throws is reported as Failed.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new FetchProjectMineralLockStarted(_projectId));

                var projectMineralLock = await _lockRetriever.GetProjectMineralLock(_projectId);
                var lockData = await projectMineralLock.GetLockData(false, cancellationToken);
    
                // This dispatch is also inside the try, so an exception raised while Success is
                // handled is followed by a Failed message for the same project.
                dispatch(new FetchProjectMineralLockSuccess(_projectId, lockData));
                
            }
            catch (Exception exception)
            {
                dispatch(new FetchProjectMineralLockFailed(_projectId, exception));
            }
        }
    }

    public class FetchProjectMineralLockStarted : ProjectMineralLockStarted
    {
        public const string Type = "FetchProjectMineralLockStarted";

        public FetchProjectMineralLockStarted(string projectId) : base(projectId, Type)
        {
        }
    }

    public class FetchProjectMineralLockSuccess : ProjectMineralLockSuccess
    {
        public const string Type = "FetchProjectMineralLockSuccess";
        
        public FetchProjectMineralLockSuccess(string projectId, IProjectMineralLockData projectLock) : base(projectId, projectLock , Type)
        {
        }
    }

    public class FetchProjectMineralLockFailed : ProjectMineralLockFailed
    {
        public const string Type = "FetchProjectMineralLockFailed";

        public FetchProjectMineralLockFailed(string projectId, Exception exception) : base(projectId, exception, Type)
        {
        }
    }
}
