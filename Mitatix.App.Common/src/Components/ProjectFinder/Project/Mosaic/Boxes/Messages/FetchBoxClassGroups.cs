/*
 * Fetches the class groups of one box as an asynchronous action and reports the outcome through
 * Started, Success and Failed messages. Execute reads the box from the current state and does
 * nothing when the box is absent, already fetching, or was refreshed within the last 30 minutes.
 * Otherwise it dispatches Started, awaits the retriever, and then dispatches either Success with
 * the result and the current local time, or Failed with the caught exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages
{
    public class FetchBoxClassGroups : AsyncAction<AppState>
    {
        public const string Type = "FetchBoxClassGroups";
        private readonly string _projectId;
        private readonly string _boreholeId;
        private readonly string _boxId;
        private readonly IMultiSomClassGroupRetriever _classGroupRetriever;

        public FetchBoxClassGroups(string projectId, string boreholeId, string boxId,
            IMultiSomClassGroupRetriever classGroupRetriever)
            : base(Type)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;
            _classGroupRetriever = classGroupRetriever;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var box = getState().GetBoxState(_boxId);
            if (box == null || box.IsFetching || IsFresh(box.LastUpdated))
            {
                return;
            }

            dispatch(new FetchBoxClassGroupsStarted(_projectId, _boreholeId, _boxId));

            try
            {
                var result = await _classGroupRetriever.ClassGroupsForBox(_boxId);

                // A cancelled fetch returns here without a Success or Failed message, so Started
                // is the only message dispatched for it.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                dispatch(new FetchBoxClassGroupsSuccess(_projectId, _boreholeId, _boxId, result, DateTime.Now));
            }
            catch (Exception e)
            {
                dispatch(new FetchBoxClassGroupsFailed(_projectId, _boreholeId, _boxId, e));
            }
        }

        /// <summary>
        /// A null time means the box was never fetched, so it is not fresh and a fetch goes ahead.
        /// Example: a last update at 10:00 counts as fresh until 10:30 local time, compared against
        /// DateTime.Now, the same clock used for the Success timestamp.
        /// </summary>
        private static bool IsFresh(DateTime? lastUpdate)
        {
            if (!lastUpdate.HasValue)
            {
                return false;
            }

            return lastUpdate.Value > DateTime.Now.AddMinutes(-30);
        }
    }
}
