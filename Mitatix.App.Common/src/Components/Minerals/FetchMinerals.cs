/*
 * Two asynchronous actions that load mineral groups and minerals from their read models and report
 * each step as a dispatched message. Each one dispatches a Started message first, then either a
 * Succeeded message with the loaded list or a Failed message with the caught exception.
 * MineralLookupState.Reduce turns these messages into state. Neither action reads state through
 * getState or checks the cancellation token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Components.Minerals.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals
{
    public class FetchMineralGroups : AsyncAction<AppState>
    {
        private readonly IMineralGroupLookupReadModel _mineralLookupReadModel;
        /// <summary>
        /// This value equals the name handed to the base constructor.
        /// </summary>
        public const string Type = "FetchMineralGroups";

        public FetchMineralGroups(IMineralGroupLookupReadModel mineralLookupReadModel) : base(nameof(FetchMineralGroups))
        {
            _mineralLookupReadModel = mineralLookupReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // Dispatched before the await, so the reducer sets IsFetching before the read model is
            // queried.
            dispatch(new FetchMineralGroupsStarted());
            try
            {
                var minerals = await _mineralLookupReadModel.GetMineralGroupList();
                // ToList copies the result inside the try, so an error raised while enumerating it
                // also ends in the Failed message.
                dispatch(new FetchMineralGroupsSucceeded(minerals.ToList()));
            }
            catch (Exception e)
            {
                dispatch(new FetchMineralGroupsFailed(e));
            }
        }
    }

    public class FetchMinerals : AsyncAction<AppState>
    {
        private readonly IMineralLookupReadModel _mineralLookupReadModel;
        public const string Type = "FetchMinerals";

        public FetchMinerals(IMineralLookupReadModel mineralLookupReadModel) : base(nameof(FetchMinerals))
        {
            _mineralLookupReadModel = mineralLookupReadModel;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // The same order as the group fetch: Started, then Succeeded or Failed.
            dispatch(new FetchMineralsStarted());
            try
            {
                var minerals = await _mineralLookupReadModel.GetMineralList();
                dispatch(new FetchMineralsSucceeded(minerals.ToList()));
            }
            catch (Exception e)
            {
                dispatch(new FetchMineralsFailed(e));
            }
        }
    }
}
