/*
 * Loads a project's capture details through the capture read model, guarded by the project's
 * CaptureState in app state. A busy state stops the action with no message. Fresh state without
 * force dispatches only Completed. Otherwise the action dispatches Started, then Success with the
 * response or Failed with the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    public class FetchProjectCaptureDetails : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectCaptureDetails";
        private readonly string _projectId;
        private readonly IProjectCaptureReadModel _captureStore;
        private readonly bool _force;

        public FetchProjectCaptureDetails(
            string projectId,
            IProjectCaptureReadModel captureStore,
            bool force) : base(Type)
        {
            _projectId = projectId;
            _captureStore = captureStore;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            Redux.UpdateObject<object> updatedObject;

            updatedObject = AppStateSelectors.GetProject(getState(), _projectId).CaptureState;

            // Returning here keeps a second request from overlapping the one already in flight. No
            // message is sent, so listeners see nothing from this call.
            if (updatedObject.IsBusy)
                return;

            // Force bypasses only the freshness check, never the busy check above.
            if (updatedObject.IsFresh() && !_force)
            {
                dispatch(new FetchProjectCaptureDetailsCompleted(_projectId));
                return;
            }
            dispatch(new FetchProjectCaptureDetailsStarted(_projectId));
            
            try
            {
                var captureResponse = await _captureStore.GetProjectCaptureDetails(_projectId, cancellationToken);
                dispatch(new FetchProjectCaptureDetailsSuccess(_projectId, captureResponse));
            }
            catch (Exception ex)
            {
                dispatch(new FetchProjectCaptureDetailsFailed(_projectId, ex));
            }   
        }
    }
}
