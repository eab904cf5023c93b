/*
 * Async action that switches the selected box filter. It dispatches a started message and
 * initializes the filter for the navigated borehole. It then dispatches either the changed message
 * or a failed message carrying the exception.
 */
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Filters;
using Mitatix.App.Common.Redux;
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Actions
{
    public class ChangeSelectedFilterAction : AsyncAction<AppState>
    {
        public new const string Type = "ChangeSelectedFilterAction";

        public ChangeSelectedFilterAction(BoxDisplayFilter selectedFilter) : base(Type)
        {
            SelectedFilter = selectedFilter;
        }

        public BoxDisplayFilter SelectedFilter { get; }


        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            var appState = getState();
            // The borehole id comes from the state read once at the start, so navigation that
            // happens during the await does not change what the filter is initialized with.
            var boreholeId = appState.NavigationState.BoreholeId;

            dispatch(new ChangeSelectedFilterStartedMessage());
            try
            {
                // A null filter skips initialization and is still dispatched as the new selection.
                if (SelectedFilter != null)
                {
                    await SelectedFilter.Init(appState, boreholeId, cancellationToken);
                }

                dispatch(new ChangedSelectedFilterMessage(SelectedFilter));
            }
            catch (Exception e)
            {
                dispatch(new ChangeSelectedFilterFailedMessage(exception: e));
            }
        }
    }
}
