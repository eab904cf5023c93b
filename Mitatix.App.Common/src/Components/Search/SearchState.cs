/*
 * Search slice of app state and its reducer. Reduce mutates and returns the same instance. It
 * counts outstanding borehole fetches along with progress totals, and stores each new result list
 * with a timestamp. Every message is then also run through the typing-wait and search-text helper
 * reducers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.Search.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search
{
    public class SearchState
    {
        public string SearchText { get; set; }
        /// <summary>
        /// True from a FetchBoreholesStarted until the matching success or failure; the middleware
        /// and results screen read it to decide on re-searching and wording.
        /// </summary>
        public bool IsFetching => OutstandingBoreholeFetches > 0;
        public bool IsFetchingAllBoreholes { get; set; }
        public int TotalFetches { get; set; }
        public int FetchesCompleted { get; set; }

        /// <summary>
        /// Math.Min clamps the progress, so 7 completed of 5 total reads "5/5".
        /// </summary>
        public string FetchingStates =>
            $"Retrieving boreholes for project: {Math.Min(FetchesCompleted, TotalFetches)}/{TotalFetches}";

        public bool IsWaitingForUserToStopTyping { get; set; }
        public DateTime ChangedDate { get; set; }
        public IReadOnlyCollection<SearchResultsViewModel.SearchResult> SearchResults { get; set; } =
            new List<SearchResultsViewModel.SearchResult>();

        public int OutstandingBoreholeFetches { get; set; }

        public static SearchState Reduce(SearchState state, Message message)
        {
            switch (message.MessageType)
            {
                case FetchAllBoreholesStarted.Type:
                {
                    var m = message.To<FetchAllBoreholesStarted>();
                    state.TotalFetches = m.NumberOfProjects;
                    state.IsFetchingAllBoreholes = true;
                }
                    break;
                case FetchAllBoreholesDone.Type:
                {
                    state.IsFetchingAllBoreholes = false;
                }
                    break;
                case FetchBoreholesStarted.Type:
                    state.OutstandingBoreholeFetches = state.OutstandingBoreholeFetches + 1;
                    break;
                case FetchBoreholesSuccess.Type:
                case FetchBoreholesFailed.Type:
                    state.OutstandingBoreholeFetches--;
                    state.FetchesCompleted = state.FetchesCompleted + 1;
                    // Progress resets only when nothing is outstanding and the bulk fetch has been
                    // marked done. For example, after FetchAllBoreholesDone, the third of three
                    // finishing fetches sets both counts back to 0.
                    if (state.OutstandingBoreholeFetches == 0 && state.IsFetchingAllBoreholes == false)
                    {
                        state.FetchesCompleted = 0;
                        state.TotalFetches = 0;
                    }
                    break;
                case SearchResultsChanged.Type:
                    // ToList materializes the incoming enumerable so later reads see a fixed
                    // collection.
                    state.SearchResults = message.To<SearchResultsChanged>().Results.ToList();
                    state.ChangedDate = DateTime.Now;
                    break;
            }
            // The typing wait runs from a keystroke until the next result list arrives; the
            // results screen shows "Searching..." during it.
            state.IsWaitingForUserToStopTyping = ReduceSearchDelay(state.IsWaitingForUserToStopTyping, message);
            state.SearchText = ReduceSearchText(state.SearchText, message);

            return state;
        }

        public static bool ReduceSearchDelay(bool state, Message message)
        {
            switch (message.MessageType)
            {
                case SearchTextChanged.Type:
                    return true;
                case SearchResultsChanged.Type:
                    return false;
                default:
                    return state;
            }
        }

        public static string ReduceSearchText(string inputState, Message message)
        {
            switch (message.MessageType)
            {
                case SearchTextChanged.Type:
                    return message.To<SearchTextChanged>().SearchFor;
                // A chosen result clears the text, which closes the results screen.
                case SearchCompleted.Type:
                    return "";
                default:
                    return inputState;
            }
        }
    }
}
