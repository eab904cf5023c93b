/*
 * Async action that works out which box filters the current project's permissions and editing mode
 * allow, sorts them by ascending SelectionPriority and publishes the list. It then selects the
 * first one through ChangeSelectedFilterAction.
 */
using Mitatix.App.Common.Redux;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Messages;

namespace Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter.Actions
{
    public class LoadFiltersAction : AsyncAction<AppState>
    {
        public new const string Type = "LoadFiltersAction";

        public LoadFiltersAction() : base(Type)
        {
        }

        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            var appState = getState();
            var projectId = appState.NavigationState.ProjectId; 
            var projectState = AppStateSelectors.GetProject(appState, projectId);

            var filters =  BoxDisplayFilters
                .AvailableFilters(
                    appState.NavigationState.CurrentlyEditing,
                    projectState.PermissionSet)
                .OrderBy(x => x.SelectionPriority);

            dispatch(new FiltersChanged(filters));
            // When no filter is available, FirstOrDefault yields null, which
            // ChangeSelectedFilterAction accepts without initializing anything. OrderBy is stable,
            // so filters with equal priorities keep their list order.
            dispatch(new ChangeSelectedFilterAction(filters.FirstOrDefault()));
        }
    }
}
