/*
 * Loads a project's permission set from the project read model as an asynchronous store action. It
 * skips projects that are missing from state or already fetching permissions. Otherwise it
 * dispatches Started, awaits GetPermissionSet, and then dispatches Success with the result and
 * local time, or Failed with the caught exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ClientResources;

namespace Mitatix.App.Common.Components.ProjectFinder.Project {
    public class LoadProjectPermissions : AsyncAction<AppState> {
        public const string Type = "LoadProjectPermissions";

        private readonly String _projectId;

        private readonly IProjectReadModel _projectReadModel;
        public LoadProjectPermissions(String projectId, IProjectReadModel projectReadModel) : base(Type)
        {
            _projectId = projectId;
            _projectReadModel = projectReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken) {

            var project = getState().Projects?.ProjectsById?[_projectId];
            // The IsFetchingPermissions check stops a second request for the same project while
            // that flag from an earlier request is still set in state.
            if (project == null ||
                project.IsFetchingPermissions) {
                return;
            }

            dispatch(new FetchProjectPermissionsStarted(_projectId));
            try {

                var responsePermissionsPermission = await _projectReadModel.GetPermissionSet(_projectId);
                dispatch(new FetchProjectPermissionsSuccess(_projectId, responsePermissionsPermission, DateTime.Now));

            } catch (Exception ex) {
                // Failures, including one thrown while dispatching Success, end as a Failed
                // message rather than propagating to the caller.
                dispatch(new FetchProjectPermissionsFailed(_projectId, ex));

            }
        }
    }
}
