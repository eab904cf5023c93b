/*
 * Deletes one workspace through the write model and reports each step as a message. A started
 * message goes out before the call; after it comes either a success message with the project id,
 * the workspace id and the local time, or a failure message carrying the exception. The action is
 * built with the workspace it targets and does its work when Execute is called with the dispatch
 * function.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace;
using Mitatix.App.Common.Redux;
using DeleteWorkspaceFailed = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceFailed;
using DeleteWorkspaceStarted = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceStarted;
using DeleteWorkspaceSuccess = Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages.DeleteWorkspaceSuccess;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions
{
    public class DeleteWorkspace : AsyncAction<AppState>
    {
        public const string Type = "DeleteWorkspace";
        private readonly IWorkspaceWriteModel _writeModel;
        private readonly IXTADOR.Shared.Services.Workspace.DataTransferObjects.WorkspaceDTO _workspace;

        public DeleteWorkspace(IWorkspaceWriteModel writeModel, IXTADOR.Shared.Services.Workspace.DataTransferObjects.WorkspaceDTO workspace)
            : base(Type)
        {
            // A null workspace and a workspace without a project id are both rejected here, so
            // Execute can read ProjectId without checks; the workspace id itself is not checked.
            if (workspace?.ProjectId == null)
            {
                throw new ArgumentNullException("workspace.ProjectId");
            }

            _writeModel = writeModel;
            _workspace = workspace;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new DeleteWorkspaceStarted(_workspace.ProjectId));
                await _writeModel.DeleteWorkspace(_workspace.ProjectId, _workspace._id);
                dispatch(new DeleteWorkspaceSuccess(_workspace.ProjectId, _workspace._id, DateTime.Now));
            }
            catch (Exception exception)
            {
                // Any exception from the delete call, or from dispatching the started or success
                // message, ends up here, so Execute does not rethrow it.
                dispatch(new DeleteWorkspaceFailed(_workspace.ProjectId, exception));
            }
        }
    }
}
