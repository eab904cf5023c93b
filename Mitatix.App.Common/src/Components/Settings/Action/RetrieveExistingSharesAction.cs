/*
 * Loads the list of shared views and reports progress through three messages: started before the
 * request, succeeded with the returned views, or failed with the exception.
 * RetrieveExistingSharesAction drives these messages and skips the request when a load is already
 * running or a recent one is still fresh.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Settings.Action
{
    public class RetrieveSharesStarted : Message
    {
        public new const string Type = "RetrieveSharesStarted";

        public RetrieveSharesStarted() : base(Type)
        {
        }
    }

    public class RetrieveSharesFailed : Message
    {
        public new const string Type = "RetrieveSharesFailed";

        public RetrieveSharesFailed(Exception exception) : base(Type)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class RetrieveSharesSucceeded : Message
    {
        public new const string Type = "RetrieveSharesSucceeded";

        public RetrieveSharesSucceeded(IEnumerable<SharedViewDto> sharedViews) : base(Type)
        {
            SharedViews = sharedViews;
        }

        public IEnumerable<SharedViewDto> SharedViews { get; }
    }

    public class RetrieveExistingSharesAction : AsyncAction<AppState>
    {
        public new const string Type = "RetrieveExistingSharesAction";
        private IShareManager _shareManager;
        private bool _forceRefresh;

        /// <summary>
        /// The default forces a refresh, so the one-hour freshness check only applies when a caller
        /// passes false.
        /// </summary>
        public RetrieveExistingSharesAction(bool forceRefresh = true) : base(Type)
        {
            _shareManager = Mvx.Resolve<IShareManager>();
            _forceRefresh = forceRefresh;
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // if  we have loaded in the last hour, don't load again
                var manageSharesState = getState().ManageSharesState;

                // For example, with forceRefresh false and ChangedDate thirty minutes before the
                // current UTC time, the condition holds and nothing is dispatched. A load in
                // progress blocks even a forced refresh.
                if (manageSharesState.Loading ||
                    (!_forceRefresh && manageSharesState.ChangedDate > DateTime.UtcNow.AddHours(-1)))
                {
                    return;
                }

                dispatch(new RetrieveSharesStarted());
                var result = await _shareManager.GetShares();
                dispatch(new RetrieveSharesSucceeded(result));
            }
            catch(Exception e)
            {
                // Any exception in the try block, including one from reading the state, is
                // reported as a failed message rather than thrown.
                dispatch(new RetrieveSharesFailed(e));
            }
        }
    }
}
