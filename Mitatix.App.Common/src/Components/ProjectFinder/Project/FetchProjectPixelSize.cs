/*
 * Fetches a project's pixel size from the borehole metadata service as an asynchronous store
 * action. It checks the current state for the project, dispatches a Started message, awaits the
 * service, and then dispatches Success with the size and local time or Failed with the caught
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project {
    public class FetchProjectPixelSize : AsyncAction<AppState> {
        public const string Type = "FetchProjectPixelSize";

        private readonly String _projectId;
        private readonly IBoreholeMetadataService _boreholeMetadataService;
        public FetchProjectPixelSize(String projectId, IBoreholeMetadataService boreholeMetadataService) : base(Type)
        {
            _projectId = projectId;
            _boreholeMetadataService = boreholeMetadataService;
        }

        public override async Task Execute(Action<Message> dispatch, System.Func<AppState> getState, CancellationToken cancellationToken)
        {
            
            // If Projects or ProjectsById is null the lookup yields null, so the action ends
            // without dispatching anything.
            var project = getState().Projects?.ProjectsById?[_projectId];
            if (project == null) {
                return;
            }

            dispatch(new FetchProjectPixelSizeStarted(_projectId));
            // Any exception from the service call, or one thrown while dispatching Success,
            // becomes a Failed message instead of escaping Execute.
            try {
                var size = await _boreholeMetadataService.GetProjectPixelSize(_projectId);
                dispatch(new FetchProjectPixelSizeSuccess(_projectId, size, DateTime.Now));

            }
            catch (Exception ex) {
                dispatch(new FetchProjectPixelSizeFailed(_projectId, ex));

            }
        }
    }
}
