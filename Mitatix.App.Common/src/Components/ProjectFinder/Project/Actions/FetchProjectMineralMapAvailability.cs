/*
 * Fetches a project's mineral map availability list through the image product section read model.
 * It follows the project's MineralMapState in app state. A busy state ends the action silently.
 * Fresh state without force dispatches only Completed. Otherwise the action dispatches Started,
 * then Success with the list or Failed with the exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Actions
{
    public class FetchProjectMineralMapAvailability : AsyncAction<AppState>
    {
        public const string Type = "FetchProjectMineralMapAvailability";
        private readonly string _projectId;
        private readonly IProjectImageProductSectionAvailabilityReadModel _availabilityReadModel;
        private readonly bool _force;

        public FetchProjectMineralMapAvailability(
            string projectId,
            IProjectImageProductSectionAvailabilityReadModel availabilityReadModel, bool force = false) : base(Type)
        {
            _projectId = projectId;
            _availabilityReadModel = availabilityReadModel;
            _force = force;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            UpdateObject<List<ProjectImageProductSectionAvailabilityDto>> mineralMapState;

            mineralMapState = AppStateSelectors.GetProject(getState(), _projectId).MineralMapState;

            // Skipping while busy avoids starting a second request for the same project. Force
            // does not override this.
            if (mineralMapState.IsBusy)
                return;

            // Force is tested first, so IsFresh is not evaluated at all when a refresh is forced.
            if (!_force && mineralMapState.IsFresh())
            {
                dispatch(new FetchProjectMineralMapAvailabilityCompleted(_projectId));
                return;
            }
            dispatch(new FetchProjectMineralMapAvailabilityStarted(_projectId));

            try
            {
                // The call takes only the project id, and the cancellation token is not handed on
                // to it.
                var availabilityData = await _availabilityReadModel.GetProjectMineralMapAvailability(_projectId);
                dispatch(new FetchProjectMineralMapAvailabilitySuccess(_projectId, availabilityData));
            }
            catch (Exception ex)
            {
                dispatch(new FetchProjectMineralMapAvailabilityFailed(_projectId, ex));
            }
        }
    }
}
