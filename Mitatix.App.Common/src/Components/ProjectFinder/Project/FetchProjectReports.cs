/*
 * Async store action that loads a project's report products from the borehole product read model.
 * It dispatches Started, then Succeeded with the results and local time, or Failed with the
 * exception. Unlike the external report fetch, it also returns early while the project's
 * ProjectReportStatus.IsFetching is true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectReports : AsyncAction<AppState>
    {
        public const string Type = nameof(FetchProjectReports);
        readonly string _projectId;
        readonly IBoreholeProductReadModel _boreholeReadModel;


        public FetchProjectReports(string projectId, IBoreholeProductReadModel boreholeReadModel) : base(Type)
        {
            _projectId = projectId;
            _boreholeReadModel = boreholeReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The pattern match does two jobs: it rejects a missing project (a null state branch
            // or a null entry), and it binds project for the IsFetching check.
            if (!(getState().Projects?.ProjectsById?[_projectId] is ProjectState project) || project.ProjectReportStatus.IsFetching)
                return;

            dispatch(new FetchProjectReportsStarted(_projectId));

            try
            {
                var projectFiles = await _boreholeReadModel.GetReportsForProject(_projectId);
                dispatch(new FetchProjectReportsSucceeded(_projectId, projectFiles, DateTime.Now));
            }
            catch (Exception exception)
            {
                dispatch(new FetchProjectReportsFailed(_projectId, exception));
            }
        }
    }
}
