/*
 * Fetches a project's workspaces from the read model, rewrites their deprecated graph settings
 * through LoadWorkspacesBridge, and dispatches the list with the local time. A started message
 * goes out first. If any step throws, a failure message carrying the exception replaces the
 * success message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Workspace;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Actions
{
    public class LoadWorkspaces : AsyncAction<AppState>
    {
        public const string Type = "LoadWorkspaces";
        private readonly string _projectId;
        private readonly IWorkspaceReadModel _readModel;
        public LoadWorkspaces(string projectId, IWorkspaceReadModel projectReadModel) : base(Type)
        {
            _projectId = projectId;
            _readModel = projectReadModel;
        }
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                dispatch(new FetchWorkspacesStarted(_projectId));
                var workspaces = await _readModel.GetWorkspaces(_projectId);
                var bridge = new LoadWorkspacesBridge();
                // The bridge changes the workspace objects in place before any handler sees them.
                // A null result from the read model throws inside the bridge's loop and is
                // reported as FetchWorkspacesFailed.
                workspaces = bridge.HandleDeprecatedProperties(workspaces);
                dispatch(new FetchWorkspacesSuccess(_projectId, workspaces, DateTime.Now));
            }
            catch (Exception exception)
            {
                dispatch(new FetchWorkspacesFailed(_projectId, exception));
            }
        }
    }
}
