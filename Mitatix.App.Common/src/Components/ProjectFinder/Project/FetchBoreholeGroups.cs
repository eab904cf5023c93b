/*
 * Loads one project's borehole groups through a read model and reports each stage to the store as
 * a message: started, then success with the groups and a local timestamp, or failed with the
 * caught exception. Execute only passes its constructor arguments to the static Run, so the same
 * flow can also be started without building an action object.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchBoreholeGroups : AsyncAction<AppState>
    {
        public const string Type = "FetchBoreholeGroups";

        private readonly string _projectId;
        private readonly IBoreholeGroupReadModel _boreholeReadModel;

        public FetchBoreholeGroups(string projectId, IBoreholeGroupReadModel boreholeReadModel)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeReadModel = boreholeReadModel;
        }

        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, _projectId, _boreholeReadModel);
        }

        /// <summary>
        /// Returns null when the project is not in state, and then dispatches nothing at all;
        /// returns true after success and false after failure. A failure from the read model
        /// becomes a Failed message and is not rethrown.
        /// </summary>
        public static async Task<bool?> Run(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken, string _projectId, IBoreholeGroupReadModel _boreholeReadModel)
        {
            // If Projects or ProjectsById is null, this yields null and leads to the early return
            // below.
            var project = getState().Projects?.ProjectsById?[_projectId];

            if (project == null)
            {
                return null;
            }

            dispatch(new FetchBoreholeGroupsStarted(_projectId));

            try
            {
                var groups = await _boreholeReadModel.GetBoreholeGroups(_projectId);

                dispatch(new FetchBoreholeGroupsSuccess(_projectId, groups, DateTime.Now));
                return true;
            }
            catch (Exception ex)
            {
                dispatch(new FetchBoreholeGroupsFailed(_projectId, ex));
                return false;
            }
        }
    }
}
