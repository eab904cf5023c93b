/*
 * Fetches the full project list from the read model and reports on it with messages: the started
 * message always goes out first, then either the succeeded message with the projects or the failed
 * message with the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.ClientResources;

namespace Mitatix.App.Common.Components.ProjectFinder
{
    public class LoadProjects : AsyncAction<AppState>
    {
        public new const string Type = "LoadProjects";
        private readonly IProjectReadModel _projectReadModel;

        public LoadProjects(IProjectReadModel projectReadModel) : base(Type)
        {
            _projectReadModel = projectReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new FetchProjectsStarted());

            try
            {
                var projects = await _projectReadModel.GetProjects();

                dispatch(new FetchProjectsSucceeded(projects));
            }
            catch (Exception ex)
            {
                // Dispatching the succeeded message is inside the try, so an exception thrown
                // while handling it is also reported here as a failure.
                dispatch(new FetchProjectsFailed(ex));
            }
        }
    }
}
