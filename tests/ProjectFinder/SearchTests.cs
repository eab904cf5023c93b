using System;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.Search.Messages;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Searching the boreholes of every project (SearchMiddleware, SearchState).</summary>
    public class SearchTests
    {
        /// <summary>Alpha: DH-1, DH-22 (group "Deep DH" holds DH-22); Beta: RC-5.</summary>
        private static AppState TwoProjects()
        {
            var state = Data.State(
                (Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1"), Data.Borehole("B2", "P1", "DH-22") }),
                (Data.Project("P2", "Beta", country: "Chile"), new[] { Data.Borehole("B3", "P2", "RC-5") }));
            var deep = new BoreholeGroups { _id = "G1", Title = "Deep DH", Boreholes = { new BoreholeGroups.GroupBorehole { boreholeId = "B2" } } };
            return AppState.Reduce(state, new FetchBoreholeGroupsSuccess("P1", new[] { deep }, DateTime.Now));
        }

        private static string Listed(AppStore store) => string.Join(", ", store.State.SearchState.SearchResults.Select(r => r.Grouping + ":" + r.Name));

        [Fact]
        public void TypingSearchesOnceTheUserStopsTyping()
        {
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(TwoProjects());

            store.Dispatch(new SearchTextChanged("d"));
            store.Dispatch(new SearchTextChanged("dh-2"));

            store.WaitFor(s => s.SearchState.SearchResults.Any() && !s.SearchState.IsWaitingForUserToStopTyping, "results");
            Assert.Equal("dh-2", store.SeenOf<Searching>().Single().SearchFor);
            Assert.Equal("D:DH-22", Listed(store));
        }

        /// <summary>
        /// A project name or place lists all its boreholes under the project; a group lists its
        /// boreholes under the group, and those are not listed again by name.
        /// </summary>
        [Theory]
        [InlineData("chile", "Beta:RC-5")]
        [InlineData("ALPHA", "Alpha:DH-1, Alpha:DH-22")]
        [InlineData("dh", "Deep DH:DH-22, D:DH-1")]
        [InlineData("rc-", "R:RC-5")]
        [InlineData("", "")]
        public void MatchesAreListedUnderTheirProjectGroupOrInitial(string text, string expected)
        {
            new Loopback().Register().Dispose();
            var store = AppStore.Finder(TwoProjects());

            store.Dispatch(new Searching(text));

            store.WaitFor(s => store.SeenOf<SearchResultsChanged>().Any(), "results");
            Assert.Equal(expected, Listed(store));
        }

        /// <summary>
        /// A project still fetching its boreholes is left out; when its fetch, the last one
        /// outstanding, ends, the search runs again and lists its boreholes.
        /// </summary>
        [Fact]
        public void TheSearchRunsAgainWhenTheLastBoreholeFetchEnds()
        {
            new Loopback().Register().Dispose();
            var state = TwoProjects();
            state = AppState.Reduce(state, new FetchBoreholesStarted("P2"));
            state = AppState.Reduce(state, new SearchTextChanged("-"));
            var store = AppStore.Finder(state);
            store.Dispatch(new Searching("-"));
            store.WaitFor(s => store.SeenOf<SearchResultsChanged>().Any(), "first results");
            Assert.Equal("D:DH-1, D:DH-22", Listed(store));

            store.Dispatch(new FetchBoreholesSuccess("P2", new[] { Data.Borehole("B3", "P2", "RC-5"), Data.Borehole("B4", "P2", "RC-6") }, DateTime.Now));

            store.WaitFor(s => store.SeenOf<SearchResultsChanged>().Count() == 2, "results after the fetch");
            store.Settle();
            Assert.Equal("D:DH-1, D:DH-22, R:RC-5, R:RC-6", Listed(store));
        }
    }
}
