/*
 * An asynchronous store action that loads one project's boreholes and reports its progress through
 * dispatched messages. It sends a started message, then either a success message carrying the
 * boreholes and a timestamp, or a failed message carrying the exception. Execute passes the
 * project id and read model captured by the constructor to the static Run, which can also be
 * called directly.
 */
using System;
using Mitatix.App.Common.Redux;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using System.Threading;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchBoreholes : AsyncAction<AppState>
    {
        public const string Type = "FetchBoreholes";

        private readonly string _projectId;
        private readonly IBoreholeReadModel _boreholeReadModel;

        public FetchBoreholes(
            string projectId,
            IBoreholeReadModel boreholeReadModel) : base(Type)
        {
            _projectId = projectId;
            _boreholeReadModel = boreholeReadModel;
        }

        /// <summary>
        /// Fetches the boreholes from the endpoint.
        /// </summary>
        public override Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            return Run(dispatch, getState, cancellationToken, _projectId, _boreholeReadModel);
        }

        /// <summary>
        /// Returns null when the project is not in state, and nothing is dispatched in that case.
        /// Returns true on success and false when the read model throws, so a caller can tell a
        /// skipped fetch from a failed one.
        /// </summary>
        public static async Task<bool?> Run(Action<Message> dispatch, Func<AppState> getState,  CancellationToken cancellationToken, string _projectId, IBoreholeReadModel _boreholeReadModel)
        {
            // The null-conditionals make a missing Projects or ProjectsById produce null, which
            // takes the early return below.
            var project = getState().Projects?.ProjectsById?[_projectId];

            // Project not available
            if (project == null) return null;

            // Notify start of loading
            dispatch(new FetchBoreholesStarted(_projectId));

            // Any exception from the read model is caught here and turned into a
            // FetchBoreholesFailed message, so the returned task completes normally with false
            // instead of faulting.
            try
            {
                var boreholes = await _boreholeReadModel.BoreholesForProject(_projectId);

                // Notify success and pass the boreholes
                dispatch(new FetchBoreholesSuccess(_projectId, boreholes, DateTime.Now));
                return true;
            }
            catch (Exception e)
            {
                // Notify failure
                dispatch(new FetchBoreholesFailed(_projectId, e));

                return false;
            }
        }
    }
}
