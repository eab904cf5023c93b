/*
 * Runs an asynchronous fetch of one project's borehole information and reports it as messages. It
 * dispatches Started first, then Success with the returned information or Failed with the
 * exception. Each instance is bound at construction to one project id and one read model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Messages
{
    public class FetchProjectInformation : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectInformation";

        private readonly string _projectId;
        private readonly IProjectReadModel _projectReadModel;

        public FetchProjectInformation(string projectId,
            IProjectReadModel projectReadModel)
            : base(Type)
        {
            _projectId = projectId;
            _projectReadModel = projectReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            dispatch(new FetchProjectInformationStarted(_projectId));

            // An exception thrown by the read model becomes a Failed message instead of escaping
            // Execute. Started is therefore always followed by exactly one outcome message.
            try
            {
                var projectInformation =
                    await _projectReadModel.GetProjectInformation(_projectId);

                dispatch(new FetchProjectInformationSuccess(_projectId, projectInformation));
            }
            catch (Exception exception)
            {
                dispatch(new FetchProjectInformationFailed(_projectId, exception));
            }
        }
    }
}
