/*
 * Saves a workspace by creating or updating it through the write model, wrapped in started,
 * success and failed messages. It can then reload all of the project's workspaces by running
 * LoadWorkspaces. The workspace can be given up front or left null, in which case it is taken from
 * state when the action runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using DeleteWorkspaceFailed = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceFailed;
using DeleteWorkspaceStarted = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceStarted;
using DeleteWorkspaceSuccess = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceSuccess;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions
{
    public class SaveWorkspace : AsyncAction<AppState>
    {
        public const string Type = "SaveWorkspace";
        private readonly IWorkspaceWriteModel _writeModel;
        private readonly IWorkspaceReadModel _readModel;
        /// <summary>
        /// Not readonly because Execute fills it from state when the constructor got null; the
        /// workspace found there is then used for the rest of the run.
        /// </summary>
        private WorkspaceDTO _workspace;
        private readonly bool _refresh;

        public SaveWorkspace(IWorkspaceWriteModel writeModel, IWorkspaceReadModel readModel, WorkspaceDTO workspace, bool refresh) : base(Type)
        {
            // Both models are required at construction, while a null workspace is allowed and
            // resolved in Execute.
            _writeModel = writeModel ?? throw new ArgumentNullException(nameof(writeModel));
            _workspace = workspace;
            _readModel = readModel ?? throw new ArgumentNullException(nameof(readModel));
            _refresh = refresh;
        }

        /// <summary>
        /// Without a workspace, the selected workspace of the project on screen is saved with its
        /// edits. A workspace without an id is created, any other is updated. With refresh, the
        /// project's workspaces are loaded again after the save, since it may change the others.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            if (_workspace == null)
            {
                var state = getState();
                _workspace = state.GetProject(state.NavigationState.ProjectId)?.SelectedWorkspace;
                // If no project is on screen or it has no selected workspace, the action ends
                // quietly with no message dispatched.
                if (_workspace == null)
                {
                    return;
                }
            }

            // Kept outside the try so the catch can put the project id on the failure message.
            var projectId = _workspace.ProjectId;
            try
            {
                dispatch(new SaveWorkspaceStarted(projectId));
                var isNew = _workspace._id == null;
                var saved = isNew
                    ? await _writeModel.CreateWorkspace(projectId, _workspace)
                    : await _writeModel.UpdateWorkspace(projectId, _workspace._id, _workspace);
                // The workspace returned by the write model, not the local one, goes on the
                // success message, together with whether it was created or updated.
                dispatch(new SaveWorkspaceSuccess(saved, DateTime.Now, isNew));

                if (_refresh)
                {
                    // LoadWorkspaces catches its own errors and dispatches FetchWorkspacesFailed,
                    // so a failed refresh does not become SaveWorkspaceFailed after a save that
                    // succeeded.
                    await new LoadWorkspaces(projectId, _readModel).Execute(dispatch, getState, cancellationToken);
                }
            }
            catch (Exception exception)
            {
                dispatch(new SaveWorkspaceFailed(projectId, exception));
            }
        }
    }
}
