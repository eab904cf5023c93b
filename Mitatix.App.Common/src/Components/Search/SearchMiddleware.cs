/*
 * Debounces typed search text and turns it into result lists. A SearchTextChanged cancels any
 * pending delay through the shared _tokenSource and schedules a Searching dispatch 400 ms later. A
 * Searching message filters the loaded boreholes of every project against the text and dispatches
 * SearchResultsChanged with the matches. When the last outstanding borehole fetch ends while text
 * is present, the search is dispatched again so newly loaded boreholes are included. The message
 * is passed to next at the end of Handle in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.Search.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search
{
    public class SearchMiddleware:IMiddleware<AppState>
    {
        /// <summary>
        /// Only the newest keystroke's source is kept, so only its delay can still dispatch
        /// Searching.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        public void Handle(IStore<AppState> store, System.Action<Message> next, Message message)
        {
            // Read before next is invoked, so this is the state as it was before the current
            // message is reduced.
            var state = store.State;
            switch (message.MessageType)
            {
                case SearchTextChanged.Type:
                {
                    // Cancels the previous keystroke's delay. For example, a key at 0 ms is
                    // dropped when another key arrives at 200 ms, and only the second one searches
                    // at 600 ms.
                    if (_tokenSource != null)
                    {
                        _tokenSource.Cancel();
                    }

                    _tokenSource = new CancellationTokenSource();
                    var token = _tokenSource.Token;
                    // Captured before the delay so the continuation searches this keystroke's
                    // text, not whatever the state holds later.
                    var searchParam = message.To<SearchTextChanged>().SearchFor;
                    Task.Delay(400)
                        .ContinueWith(t =>
                        {
                            // The continuation runs after the delay whether or not it was
                            // cancelled, so the token check is what discards stale text.
                            if (token.IsCancellationRequested)
                                return;
                            store.Dispatch(new Searching(searchParam));
                        });
                    break;
                }
                case Searching.Type:
                {
                    var searchFor = message.To<Searching>().SearchFor;
                    // Empty text yields an empty result list without scanning any projects.
                    if (string.IsNullOrEmpty(searchFor))
                    {
                        store.Dispatch(new SearchResultsChanged(Enumerable.Empty<SearchResultsViewModel.SearchResult>()));
                        break;
                    }
                    var results = FilterBoreholes(state, state.Projects.ProjectsById.Values, searchFor);
                    store.Dispatch(new SearchResultsChanged(results));
                    break;
                }
                default:
                    // The middleware sees state before the reducer decrements the counter, hence
                    // the "- 1": with one fetch outstanding, this success or failure is the last
                    // one. The search is dispatched rather than run here, so it filters the state
                    // after this fetch result has been reduced and lists its boreholes.
                    if ((message.MessageType == FetchBoreholesSuccess.Type || message.MessageType == FetchBoreholesFailed.Type) && state.SearchState.OutstandingBoreholeFetches - 1 <=0 && !string.IsNullOrEmpty(state.SearchState.SearchText))
                    {
                        store.Dispatch(new Searching(state.SearchState.SearchText));
                    }
                    break;
            }
            next.Invoke(message);
        }

        public void Initialize(IStore<AppState> store)
        {
        }

        /// <summary>
        /// Builds results in three tiers per project. If the project's continent, country, region
        /// or name matches, all of its boreholes are added, grouped under the project name, and the
        /// project is done. Otherwise boreholes of matching visible groups are added under the
        /// group title. Finally, boreholes whose own name matches are added, except those already
        /// added through a group. Example: for "north", group "North Field" with A and B, plus
        /// borehole "North-3", gives A and B under "North Field" and North-3 with its base
        /// grouping.
        /// </summary>
        private IEnumerable<SearchResultsViewModel.SearchResult> FilterBoreholes(AppState state, IEnumerable<ProjectState> values, string searchText)
        {
            var results = new List<SearchResultsViewModel.SearchResult>();
            foreach (var project in values)
            {
                // Projects still loading or with no borehole map are skipped entirely, so they
                // contribute nothing until their fetch completes.
                if (project.IsFetchingBoreholes || project.Boreholes == null)
                    continue;
                // With ?. a null name gives a null index, and null >= 0 is false, so a null field
                // never matches; matching is a case-insensitive substring test.
                if (project.ContinentName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    project.CountryName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    project.RegionName?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    project.Name?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    foreach (var bh in project.Boreholes.Values)
                    {
                        var result = new SearchResultsViewModel.SearchResult(state, project, bh);
                        results.Add(result.WithGrouping(project.Name));
                    }
                    continue;
                }
                // Only the final name loop consults this set; a borehole in two matching groups is
                // added once per group.
                var grouped = new HashSet<string>();
                foreach (var group in project.BoreholeGroups.VisibleGroups)
                {
                    if (group.Title?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        group.Description?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        group.Keywords?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        foreach (var bh in group.Boreholes.Select(x => x.boreholeId))
                        {
                            // Group members not present in the project's borehole map are ignored.
                            if (project.Boreholes.ContainsKey(bh))
                            {
                                var borehole = project.Boreholes[bh];
                                var result = new SearchResultsViewModel.SearchResult(state, project, borehole);
                                results.Add(result.WithGrouping(group.Title));
                                grouped.Add(bh);
                            }
                        }
                    }
                }
                foreach (var borehole in project.Boreholes.Values)
                {
                    if (borehole.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 &&
                        !grouped.Contains(borehole._id))
                    {
                        results.Add(new SearchResultsViewModel.SearchResult(state, project, borehole));
                    }
                }
            }
            return results;
        }
    }
}
