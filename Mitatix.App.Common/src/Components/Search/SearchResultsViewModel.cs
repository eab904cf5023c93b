/*
 * Presents the search results screen from store state. Update closes the view when the search text
 * becomes empty, mirrors fetch activity into Loader, and shows "Searching..." while typing is
 * still pending. Results are rebuilt only when the reducer's ChangedDate moves. Selecting a result
 * dispatches SearchCompleted and then the project and borehole selections. The nested SearchResult
 * wraps a borehole display model with project area text and a grouping label.
 */
using System;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.Search.Messages;
using Mitatix.App.Common.Components.Website.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;

namespace Mitatix.App.Common.Components.Search
{
    public class SearchResultsViewModel:MvxComponent<AppState>
    {
        private const string NoResultsSearching = "Searching...";
        private const string NoResultsDone = "No search results.";
        /// <summary>
        /// Starts in the searching wording so an empty list shown before any results does not read
        /// as a failed search.
        /// </summary>
        private string _noResultsMessage = NoResultsSearching;
        public string NoResultsMessage
        {
            get { return _noResultsMessage; }
            private set
            {
                _noResultsMessage = value;
                RaisePropertyChanged(()=>NoResultsMessage);

            }
        }
        public LoaderViewModel Loader { get; } = new LoaderViewModel()
        {
            CanRetry = false
        };
        public SearchResultsViewModel(IStore<AppState> store) :base(store)
        {
            // Null message so the loader shows no text of its own next to NoResultsMessage.
            Loader.LoadingMessage = null;
        }

        protected override void Update(AppState state)
        {
            if (string.IsNullOrEmpty(state.SearchState.SearchText))
            {
                // After a result is chosen, SearchCompleted clears the text, and this branch
                // closes the screen on the following update.
                Close(this);
                return;
            }
            Loader.IsLoading = state.SearchState.IsFetching;
            if (state.SearchState.IsWaitingForUserToStopTyping)
            {
                NoResultsMessage = NoResultsSearching;
                return;
            }

            // Gated on ChangedDate, which the reducer stamps on every SearchResultsChanged, so the
            // collection is not rebuilt on unrelated state changes.
            if (DidChange(state.SearchState.ChangedDate))
            {
                Results = new ObservableCollection<SearchResult>(state.SearchState.SearchResults);
                // A non-empty list clears the message. An empty list reads "Searching..." while
                // fetches are outstanding, because more boreholes may still match, and "No search
                // results." otherwise.
                NoResultsMessage = Results.Count > 0 ? "" : Loader.IsLoading ? NoResultsSearching : NoResultsDone;
            }
        }

        private ObservableCollection<SearchResult> _results;
        public ObservableCollection<SearchResult> Results
        {
            get { return _results; }
            private set
            {
                _results = value;
                RaisePropertyChanged(()=>Results);
            }
        }

        private SearchResult _selectedItem;
        public SearchResult SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // Any non-null assignment navigates, including re-selecting the same item.
                _selectedItem = value;
                if (value != null)
                    Navigate();
            }
        }

        private void Navigate()
        {
            // SearchCompleted goes first so the text is cleared and this screen closes; the
            // project is then selected before the borehole that belongs to it.
            Dispatch(new SearchCompleted());
            Dispatch(ActionsCreator.SelectProject(_selectedItem.Project._id, _selectedItem.Project.ClientId));
            Dispatch(ActionsCreator.SelectBorehole(_selectedItem.Project._id, _selectedItem.Borehole._id));
        }

        public class SearchResult:BoreholeDisplayModel
        {
            /// <summary>
            /// For example "Europe - Norway West"; null parts concatenate as empty text.
            /// </summary>
            public string AreaDescription => Project.ContinentName + " - " + Project.CountryName + " " + Project.RegionName;

            private string _grouping;
            public string Grouping
            {
                get { return _grouping; }
                private set
                {
                    if (String.Equals(_grouping, value, StringComparison.Ordinal))
                        return;
                    _grouping = value;
                    RaisePropertyChanged(()=>Grouping);
                }
            }
            public AppState State { get; }
            public ProjectState Project { get; }

            public string ProjectName => Project.Name;

            public SearchResult(AppState state, ProjectState project, BoreholeState borehole) : base(state, project, borehole)
            {
                State = state;
                Project = project;
                // Starts with the base model's grouping; WithGrouping replaces it.
                Grouping = base.Grouping;
            }

            /// <summary>
            /// Returns a new result for the same state, project and borehole with only Grouping
            /// changed, leaving this instance as it was.
            /// </summary>
            public SearchResult WithGrouping(string grouping)
            {
                return new SearchResult(State, Project, Borehole)
                {
                    Grouping = grouping
                };
            }
        }
    }
}
