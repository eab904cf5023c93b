/*
 * Checks which requests follow a project selection or a borehole result, by dispatching messages
 * to a store seeded through Data.State and reading the request lines the Loopback service records.
 * Selecting P1 must load permissions, pixel size, workspaces, reports, file type aliases and
 * external reports into the project. It must also request statistics, annotation groups and
 * mineral groups. Permissions decide whether annotation values are requested, and an ended
 * borehole fetch requests image products only for the project on screen.
 */
using System;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>What selecting a project, and its borehole results, load (ProjectDataFetchingMiddleware).</summary>
    public class ProjectDataFetchingTests
    {
        /// <summary>
        /// Builds P1's permission set JSON, varying only whether data may be exported.
        /// </summary>
        private static string Permissions(bool canExportData) =>
            $"{{\"projectId\":\"P1\",\"canExportData\":{(canExportData ? "true" : "false")},\"canEditWorkspaces\":true}}";

        [Fact]
        public void SelectingAProjectSelectsItAndLoadsItsData()
        {
            using (var service = new Loopback().Register())
            {
                // Each routed answer carries one recognisable value, so the wait below can tell
                // when every load has landed.
                service.Route("GET /clientresources/v1/project/P1/permissionset", Permissions(true))
                    .Route("GET /boreholemetadata/v1/boreholepixelsize/project/P1", "{\"pixelSize\":2.5}")
                    .Route("GET /clientresources/v1/project/P1/workspace/", "[{\"_id\":\"W1\",\"projectId\":\"P1\",\"title\":\"Logging\",\"layers\":[],\"graphs\":[]}]")
                    .Route("GET /boreholemetadata/v1/project/P1/reports", "{\"17\":{\"name\":\"Density\"}}")
                    .Route("GET /filemanagement/v1/filetypealias/projectId/P1", "[{\"projectId\":\"P1\",\"fileTypeID\":17,\"aliasDisplayName\":\"Dens\"}]")
                    .Route("GET /boreholemetadata/v1/project/P1/externalReportCollection", "[{\"_id\":\"E1\",\"projectId\":\"P1\",\"displayName\":\"Assays\"}]");
                var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") })));

                store.Dispatch(new SelectProject("P1", "C1"));

                store.WaitFor(s =>
                {
                    var p = s.GetProject("P1");
                    return p.PermissionSet != null && p.PixelSize == 2.5 && p.Workspaces.Any() && p.ProjectReportStatus.ProductDictionary != null
                        && p.FileTypeAliases.Any() && p.ExternalReportCollections.Any();
                }, "the project's data");
                store.Settle();
                var project = store.State.GetProject("P1");
                Assert.Equal(("C1", "P1"), (store.State.NavigationState.ClientId, store.State.NavigationState.ProjectId));
                Assert.True(project.Selected);
                Assert.NotNull(project.SelectedWorkspace);
                Assert.Equal("Logging", project.Workspaces.Single().Title);
                Assert.Equal("Density", project.ProjectReportStatus.ProductDictionary["17"].Name);
                // These three requests have no route here, so they are checked only as recorded
                // request lines.
                Assert.Contains("GET /filemanagement/v1/project/P1/stats", service.Paths);
                Assert.Contains("GET /boreholemetadata/v1/annotation/project/P1/annotationGroups", service.Paths);
                Assert.Contains("GET /minerallookup/v1/projectmineralgroup/P1", service.Paths);
            }
        }

        /// <summary>Annotation values are loaded only for users who may export data; mineral groups for all.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PermissionsDecideWhetherAnnotationValuesAreLoaded(bool canExportData)
        {
            using (var service = new Loopback().Register())
            {
                var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") })));

                // Dispatching the permission success directly starts from the permissions step
                // without selecting the project.
                store.Dispatch(new FetchProjectPermissionsSuccess("P1", Data.Parse<IXTADOR.Shared.Services.ClientResources.DataTransferObjects.ProjectPermissionSet>(Permissions(canExportData)), DateTime.Now));
                const string annotationValues = "GET /boreholemetadata/v1/annotation/project/P1/annotationGroupInstances";
                // The mineral group request is expected in both cases, so it is always awaited.
                // The annotation values request is awaited only when expected; otherwise its
                // absence is checked after settling.
                store.WaitFor(_ => service.Paths.Contains("GET /minerallookup/v1/projectmineralgroup/P1"), "the mineral groups' request");
                if (canExportData) store.WaitFor(_ => service.Paths.Contains(annotationValues), "the annotation values' request");
                store.Settle();

                Assert.Equal(canExportData, service.Paths.Contains(annotationValues));
            }
        }

        /// <summary>
        /// A borehole fetch that ends, well or not, for the project on screen loads its image
        /// products; one for another project does not.
        /// </summary>
        [Theory]
        [InlineData("P1", true, true)]
        [InlineData("P1", false, true)]
        [InlineData("P2", true, false)]
        public void AnEndedBoreholeFetchOfTheProjectOnScreenLoadsItsImageProducts(string fetchedProject, bool succeeded, bool loaded)
        {
            using (var service = new Loopback().Register())
            {
                var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }),
                    (Data.Project("P2", "Beta"), new[] { Data.Borehole("B2", "P2", "DH-2") }));
                state.NavigationState = new NavigationState("C1", "P1");
                var store = AppStore.Finder(state);

                // The cast gives both branches of the conditional one type, Message. A success for
                // P1 carries B1, and a success for P2 carries B2.
                store.Dispatch(succeeded
                    ? (Mitatix.App.Common.Redux.Message)new FetchBoreholesSuccess(fetchedProject, new[] { Data.Borehole(fetchedProject == "P1" ? "B1" : "B2", fetchedProject, "DH") }, DateTime.Now)
                    : new FetchBoreholesFailed(fetchedProject, new Exception("offline")));
                // A success and a failure for P1 both expect the request, because P1 is on screen;
                // a success for P2 expects none.
                if (loaded) store.WaitFor(_ => service.Paths.Any(p => p.Contains("imageproduct")), "the image products' request");
                store.Settle();

                // Expects exactly one image product request, a POST for P1, or none at all.
                Assert.Equal(loaded ? new[] { "POST /filemanagement/v1/imageproduct/project/P1" } : new string[0],
                    service.Paths.Where(p => p.Contains("imageproduct")).ToArray());
            }
        }
    }
}
