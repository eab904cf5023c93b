/*
 * Tests the annotation middlewares against a MosaicStore, reading both the resulting state and the
 * messages recorded by store.Dispatched. Annotatable builds a project with two boreholes, an empty
 * workspace and an empty annotation state for ProjectAnnotationMiddleware. The tests start
 * annotating with group g1 and check the messages that show it. They then check that annotating
 * stops when another borehole is selected or when both views of the group are removed. Another
 * test sends a definitions fetch through AsyncMiddleware to a Loopback service and checks the
 * failure state.
 */
using System.Linq;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class ProjectAnnotationTests
    {
        /// <summary>
        /// The single group every test uses. Assertions compare ids against "g1" and check by
        /// reference that this very instance is the one being annotated.
        /// </summary>
        private static readonly AnnotationGroupDefinition Group = new AnnotationGroupDefinition { _id = "g1", ProjectId = ProjectId, Name = "Lithology" };

        private static MosaicStore Annotatable()
        {
            // A second borehole, "b2", gives the test somewhere else to select, so it can leave
            // BoreholeId.
            var state = With(Borehole(), Borehole("b2")).Navigated();
            state.Projects.ProjectsById[ProjectId].SelectedWorkspace = WorkspaceDTO.EmptyWorkspace;
            state.AnnotationState.ProjectAnnotationStates[ProjectId] = new ProjectAnnotationState();
            return new MosaicStore(state, new ProjectAnnotationMiddleware());
        }

        /// <summary>
        /// Annotating with a group shows it as cross report and as boundary layer; selecting
        /// another borehole stops annotating on the one left and unlocks the group there.
        /// </summary>
        [Fact]
        public void AnnotatingShowsTheGroupAndStopsOnAnotherBorehole()
        {
            var store = Annotatable();

            // This one dispatch yields both a cross-report message and a boundary-layer message
            // for g1.
            store.Dispatch(new StartAnnotatingWithGroupMessage(Group, BoreholeId));

            Assert.Equal("g1", Assert.Single(store.Dispatched<ShowCrossReportMessage>()).Config.ProviderId);
            var layer = Assert.Single(store.Dispatched<ShowBoundaryLayerMessage>()).Config;
            Assert.Equal("g1", layer.ProviderId);
            // The opacity is compared to three decimal places.
            Assert.Equal(0.5, layer.Opacity, 3);
            Assert.Same(Group, store.State.AnnotationState.CurrentlyAnnotating);

            // Moving to b2 produces one stop for (BoreholeId, "g1") and one unlock, and clears
            // CurrentlyAnnotating.
            store.Dispatch(new SelectBoreholeMessage(ProjectId, "b2"));

            var stop = Assert.Single(store.Dispatched<StopAnnotatingMessage>());
            Assert.Equal(new[] { BoreholeId, "g1" }, new[] { stop.BoreholeId, stop.GroupId });
            Assert.Single(store.Dispatched<UnlockAnnotationGroupInstanceAction>());
            Assert.Null(store.State.AnnotationState.CurrentlyAnnotating);
        }

        /// <summary>A failed fetch of the project's annotation definitions shows its error and no longer loads.</summary>
        [Fact]
        public void AFailedFetchOfTheDefinitionsStopsLoading()
        {
            // No route is set on the service, and the test waits for the failure message to be
            // dispatched.
            using (var service = new Loopback())
            {
                Mvx.LazyConstructAndRegisterSingleton<IBoreholeMetadataService>(() => new Service(service.Client()));
                // AsyncMiddleware runs the fetch off the dispatch, so the test pumps until
                // FetchProjectAnnotationDefinitionsFailed is dispatched.
                var store = new MosaicStore(With(Borehole()).Navigated(), new AsyncMiddleware<AppState>());

                store.Dispatch(new FetchProjectAnnotationDefinitionsAction(ProjectId));
                store.PumpUntil(() => store.Dispatched<FetchProjectAnnotationDefinitionsFailed>().Any());

                var definitions = store.State.AnnotationState.ProjectAnnotationStates[ProjectId];
                // The failure leaves an error message on the project's annotation state and clears
                // IsFetching.
                Assert.NotNull(definitions.ErrorMessage);
                Assert.False(definitions.IsFetching);
            }
        }

        /// <summary>Only a newly created group starts annotating at once.</summary>
        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void ANewGroupStartsAnnotating(bool created, int expected)
        {
            var store = Annotatable();

            // The flag picks the case: created is true for 1 StartAnnotatingWithGroupMessage,
            // false for 0.
            store.Dispatch(new SaveAnnotationGroupDefinitionSucceeded(Group, created));

            Assert.Equal(expected, store.Dispatched<StartAnnotatingWithGroupMessage>().Count);
        }

        /// <summary>
        /// Annotating goes on while the boundary layer or the cross report still shows the group,
        /// and stops once the last of the two is removed.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RemovingBothViewsOfTheAnnotatedGroupStopsAnnotating(bool crossReportFirst)
        {
            var store = Annotatable();
            // Marks the project selected before annotating starts.
            store.State.Projects.ProjectsById[ProjectId].Selected = true;
            store.Dispatch(new StartAnnotatingWithGroupMessage(Group, BoreholeId));
            // Typed as Message so that the conditional expressions below have a common type for
            // both branches. The layer is removed by project id and the cross report by borehole
            // id.
            Message removeLayer = new RemoveBoundaryLayerMessage("g1", ProjectId);
            Message removeCrossReport = new RemoveCrossReportMessage("g1", BoreholeId);

            // After the first removal one view of g1 remains, so no stop is dispatched and the
            // group stays current.
            store.Dispatch(crossReportFirst ? removeCrossReport : removeLayer);

            Assert.Empty(store.Dispatched<StopAnnotatingMessage>());
            Assert.Same(Group, store.State.AnnotationState.CurrentlyAnnotating);

            // Removing the second view yields exactly one StopAnnotatingMessage and clears
            // CurrentlyAnnotating.
            store.Dispatch(crossReportFirst ? removeLayer : removeCrossReport);

            Assert.Single(store.Dispatched<StopAnnotatingMessage>());
            Assert.Null(store.State.AnnotationState.CurrentlyAnnotating);
        }
    }
}
