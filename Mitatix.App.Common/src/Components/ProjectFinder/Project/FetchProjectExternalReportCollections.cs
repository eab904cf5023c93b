/*
 * Async store action that loads one project's external report types from the borehole metadata
 * service and reports the outcome as messages. Execute does nothing when Projects, ProjectsById or
 * the entry for this id is null. Otherwise it dispatches Started and awaits the service. It then
 * dispatches Success with the list and a local timestamp, or Failed with the caught exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    public class FetchProjectExternalReportCollections : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectExternalReportCollections";
        readonly string _projectId;
        readonly IBoreholeMetadataService _boreholeMetadataService;

        public FetchProjectExternalReportCollections(string projectId, IBoreholeMetadataService boreholeMetadataService) : base(Type)
        {
            _projectId = projectId;
            _boreholeMetadataService = boreholeMetadataService;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            if (getState().Projects?.ProjectsById?[_projectId] == null)
                return;

            dispatch(new FetchProjectExternalReportCollectionsStarted(_projectId));
            try
            {
                var response = await _boreholeMetadataService.GetExternalReportTypes(_projectId);

                // ToList runs inside the try, so an error while the response is enumerated also
                // ends in the Failed message, and the message holds a list that is already built.
                dispatch(
                    new FetchProjectExternalReportCollectionsSuccess(
                        _projectId, 
                        response.ToList(),
                        DateTime.Now));
            }
            catch (Exception exception)
            {
                dispatch(new FetchProjectExternalReportCollectionsFailed(_projectId, exception));
            }
        }
    }
}
