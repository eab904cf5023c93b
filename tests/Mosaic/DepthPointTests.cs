/*
 * Tests depth-point editing in the mosaic. Each test builds a store on a navigated borehole with a
 * DepthPointMiddleware, enters depth-point editing, then dispatches add, complete and unselect
 * messages. It checks the editing state and counts the pending point, which carries the id
 * "ADDING", on each box.
 */
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class DepthPointTests
    {
        /// <summary>
        /// Gives boxes x1 and x2 empty depth-point lists, so any "ADDING" point counted later comes
        /// from the dispatched messages. It then enters depth-point editing for the borehole named
        /// "Hole 1".
        /// </summary>
        private static MosaicStore Editing()
        {
            var borehole = Borehole().WithBoxes("x1", "x2");
            foreach (var box in borehole.Boxes.Values)
                box.DepthPoints = new BoxState.DepthPointsState { Points = Enumerable.Empty<BoxState.DepthPointState>() };
            var store = new MosaicStore(With(borehole).Navigated(), new DepthPointMiddleware());
            store.Dispatch(new SelectPointDepthEditing(ProjectId, BoreholeId, "Hole 1"));
            return store;
        }

        /// <summary>
        /// Counts the points with the placeholder id "ADDING" on one box. The dictionary lookups
        /// throw if the project, borehole or box is not in the state.
        /// </summary>
        private static int Adding(MosaicStore store, string boxId) =>
            store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].Boxes[boxId].DepthPoints.Points.Count(x => x.DepthPointId == "ADDING");

        /// <summary>
        /// A new point cancels the one still being specified and stays the one being specified;
        /// the first message after leaving depth-point editing cancels the last.
        /// </summary>
        [Fact]
        public void ANewPointReplacesThePendingOneAndLeavingEditingCancelsIt()
        {
            var store = Editing();

            store.Dispatch(new AddDepthPointMessage(ProjectId, BoreholeId, "x1", 0.1, 0.2));
            store.Dispatch(new AddDepthPointMessage(ProjectId, BoreholeId, "x2", 0.3, 0.4));

            Assert.Equal("x2", store.State.DepthEditingState.BoxId);
            Assert.Equal(0.3, store.State.DepthEditingState.BoxX);
            // After two adds only x2 holds a pending point, so the point added on x1 was cancelled
            // when x2's point was added.
            Assert.Equal(new[] { 0, 1 }, new[] { Adding(store, "x1"), Adding(store, "x2") });

            // Completing leaves editing. The unselect that follows is the first message after
            // that, and it is expected to remove x2's pending point.
            store.Dispatch(new CompleteDepthEditing());
            store.Dispatch(new UnselectBoxMessage());

            Assert.Equal(0, Adding(store, "x2"));
            Assert.Null(store.State.DepthEditingState.BoxId);
        }

        /// <summary>A point can be added on a box whose depth points are not fetched yet.</summary>
        [Fact]
        public void APointIsAddedOnABoxWhosePointsAreNotFetchedYet()
        {
            // Unlike Editing(), this never sets DepthPoints on the box, so the box starts with no
            // fetched points. The add must still leave exactly one pending point.
            var store = new MosaicStore(With(Borehole().WithBoxes("x1")).Navigated(), new DepthPointMiddleware());
            store.Dispatch(new SelectPointDepthEditing(ProjectId, BoreholeId, "Hole 1"));

            store.Dispatch(new AddDepthPointMessage(ProjectId, BoreholeId, "x1", 0.1, 0.2));

            Assert.Equal(1, Adding(store, "x1"));
        }
    }
}
