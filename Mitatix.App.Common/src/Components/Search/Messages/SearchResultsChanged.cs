/*
 * Carries a newly computed result list from the search middleware to the reducer. The reducer
 * copies it into a list, stamps ChangedDate and ends the typing wait.
 */
using System.Collections.Generic;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search.Messages
{
    public class SearchResultsChanged:Message
    {
        public const string Type = "SearchResultsChanged";

        public SearchResultsChanged(IEnumerable<SearchResultsViewModel.SearchResult> results) : base(Type)
        {
            Results = results;
        }

        public IEnumerable<SearchResultsViewModel.SearchResult> Results { get; }
    }
}
