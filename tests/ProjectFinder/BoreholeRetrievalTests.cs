using System;
using System.Linq;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>Loading the project list, and the boreholes of every project after it (BoreholeRetrievingMiddleware).</summary>
    public class BoreholeRetrievalTests
    {
        [Fact]
        public void LoadingTheProjectsLoadsTheBoreholesAndGroupsOfEachProject()
        {
            using (var service = new Loopback().Register())
            {
                // In P1, B1 has an alias, which becomes its name. B2's depth of 123.4567 is cut to
                // 123.45, not rounded to 123.46. Group G2 lists only X, which is no borehole of
                // P1, and it ends up hidden.
                service.Route("GET /clientresources/v1/project", Data.Array(Data.ProjectJson("P1", "Alpha"), Data.ProjectJson("P2", "Beta")))
                    .Route("GET /clientresources/v1/project/P1/borehole", Data.Array(
                        Data.BoreholeJson("B1", "P1", "DH-1", alias: "Hole one"),
                        Data.BoreholeJson("B2", "P1", "DH-2", depth: 123.4567)))
                    .Route("GET /clientresources/v1/project/P2/borehole", Data.Array(Data.BoreholeJson("B3", "P2", "DH-3")))
                    .Route("GET /clientresources/v1/project/P1/grouping",
                        "[{\"_id\":\"G1\",\"title\":\"North\",\"boreholes\":[{\"boreholeId\":\"B2\"}]},{\"_id\":\"G2\",\"title\":\"Elsewhere\",\"boreholes\":[{\"boreholeId\":\"X\"}]}]")
                    .Route("GET /clientresources/v1/project/P2/grouping", "[]");
                var store = AppStore.Finder();

                store.Dispatch(Mitatix.App.Common.Components.ProjectFinder.ActionsCreator.LoadProjects());

                // Waits until both projects have boreholes, fetching has stopped and P1's groups
                // are sorted.
                store.WaitFor(s => s.Projects.ProjectsById.Count == 2 && s.Projects.ProjectsById.Values.All(p => p.Boreholes.Count > 0)
                    && s.SearchState.IsFetchingAllBoreholes == false && s.GetProject("P1").BoreholeGroups.VisibleGroups.Any(), "boreholes of both projects");
                var p1 = store.State.GetProject("P1");
                Assert.Equal(new[] { "DH-2", "Hole one" }, p1.Boreholes.Values.Select(b => b.Name).OrderBy(n => n));
                Assert.Equal(123.45, p1.Boreholes["B2"].OverallDepth);
                Assert.Equal(new[] { "North" }, p1.BoreholeGroups.VisibleGroups.Select(g => g.Title));
                Assert.Equal(new[] { "Elsewhere" }, p1.BoreholeGroups.HiddenGroups.Select(g => g.Title));
                Assert.Equal("DH-3", store.State.GetProject("P2").Boreholes["B3"].Name);
                // Every started fetch has been counted off.
                Assert.Equal(0, store.State.SearchState.OutstandingBoreholeFetches);
            }
        }

        /// <summary>Boreholes all fetched within seven days are not fetched again; older ones are.</summary>
        [Theory]
        [InlineData(0, false)]
        [InlineData(8, true)]
        public void OnlyProjectsWithStaleBoreholesAreFetchedAgain(int daysSinceFetch, bool fetched)
        {
            using (var service = new Loopback().Register())
            {
                service.Route("GET /clientresources/v1/project/P1/borehole", Data.Array(Data.BoreholeJson("B1", "P1", "DH-1")))
                    .Route("GET /clientresources/v1/project/P1/grouping", "[]");
                // A state whose P1 boreholes were fetched daysSinceFetch days ago: 0 is inside the
                // seven days, and 8 is past them.
                var state = Data.State((Data.Project("P1", "Alpha"), new Borehole[0]));
                state = AppState.Reduce(state, new FetchBoreholesStarted("P1"));
                state = AppState.Reduce(state, new FetchBoreholesSuccess("P1", new[] { Data.Borehole("B1", "P1", "DH-1") }, DateTime.Now.AddDays(-daysSinceFetch)));
                var store = AppStore.Finder(state);

                store.Dispatch(new FetchProjectsSucceeded(new[] { Data.Project("P1", "Alpha") }));
                // An expected request is waited for. Otherwise Settle lets the store finish, so
                // any request would still show.
                if (fetched) store.WaitFor(_ => service.Paths.Contains("GET /clientresources/v1/project/P1/borehole"), "the boreholes' request");
                store.Settle();

                Assert.Equal(fetched, service.Paths.Contains("GET /clientresources/v1/project/P1/borehole"));
                Assert.Equal(fetched, store.SeenOf<FetchAllBoreholesStarted>().Any());
            }
        }

        [Fact]
        public void AFailingBoreholeFetchIsTriedFourTimesAndThenGivenUp()
        {
            using (var service = new Loopback().Register())
            {
                // There is no borehole route, so every borehole request fails, while the grouping
                // answers.
                service.Route("GET /clientresources/v1/project/P1/grouping", "[]");
                var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new Borehole[0])));

                store.Dispatch(new FetchProjectsSucceeded(new[] { Data.Project("P1", "Alpha") }));
                store.WaitFor(s => !s.SearchState.IsFetchingAllBoreholes && store.SeenOf<FetchAllBoreholesDone>().Any(), "the fetch to end");

                // Four borehole requests in all before giving up, and the grouping is not asked
                // for again.
                Assert.Equal(4, service.Paths.Count(p => p == "GET /clientresources/v1/project/P1/borehole"));
                Assert.Equal(1, service.Paths.Count(p => p == "GET /clientresources/v1/project/P1/grouping"));
                Assert.Equal("P1", store.SeenOf<FetchBoreholesMaxRetriesReached>().Single().ProjectId);
                var project = store.State.GetProject("P1");
                Assert.False(project.IsFetchingBoreholes);
                Assert.NotNull(project.ErrorMessage);
                Assert.Equal(0, store.State.SearchState.OutstandingBoreholeFetches);
            }
        }

        [Fact]
        public void ARefetchKeepsEachBoreholesStateAndDropsBoreholesNoLongerListed()
        {
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1"), Data.Borehole("B2", "P1", "DH-2") }));
            var kept = state.GetProject("P1").Boreholes["B1"];

            // The refetch lists only B1, with a new alias. B1 keeps its object and takes the new
            // name, and B2 is dropped.
            state = AppState.Reduce(state, new FetchBoreholesSuccess("P1", new[] { Data.Borehole("B1", "P1", "DH-1", alias: "Renamed") }, DateTime.Now));

            var boreholes = state.GetProject("P1").Boreholes;
            Assert.Same(kept, Assert.Single(boreholes.Values));
            Assert.Equal("Renamed", kept.Name);
        }

        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        public void EitherFeetFlagMarksTheBoreholeInFeet(bool inFeet, bool infeet, bool expected)
        {
            // inFeet and infeet are two separate flags, and either one set marks the borehole in
            // feet.
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1", inFeet: inFeet, infeet: infeet) }));

            Assert.Equal(expected, state.GetProject("P1").Boreholes["B1"].IsInFeet);
        }

        [Fact]
        public void ARefetchedProjectListKeepsEachProjectsStateAndDropsProjectsNoLongerListed()
        {
            var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }),
                (Data.Project("P2", "Beta"), new[] { Data.Borehole("B2", "P2", "DH-2") }));
            var kept = state.GetProject("P1");

            // P2 is no longer listed. P1 keeps its object and boreholes and takes the new name.
            state = AppState.Reduce(state, new FetchProjectsSucceeded(new[] { Data.Project("P1", "Alpha renamed") }));

            Assert.Same(kept, Assert.Single(state.Projects.ProjectsById.Values));
            Assert.Equal("Alpha renamed", kept.Name);
            Assert.Equal("DH-1", kept.Boreholes["B1"].Name);
        }
    }
}
