/*
 * Checks pixel sizes in two places. A borehole's details fetch, built on read models that share
 * one Loopback client, must store the pixel size the metadata service returns. The Edit project
 * dialog must save a changed project pixel size and then close. Both tests seed the store with
 * project P1 and borehole DH-1 through Data.State, then wait on the store until the result shows.
 */
using System;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.ViewModels;
using Xunit;

namespace Mitatix.Tests.ProjectFinder
{
    /// <summary>The pixel sizes of a project and its boreholes: loaded with the borehole, saved from Edit project.</summary>
    public class PixelSizeTests
    {
        [Fact]
        public void ABoreholesDetailsCarryItsPixelSize()
        {
            using (var service = new Loopback().Register())
            {
                // Every request the details fetch makes gets an answer. Only the pixel size route
                // carries a value the test checks; the rest answer with empty content.
                service.Route("GET /boreholemetadata/v1/boreholepixelsize/project/P1/borehole/B1", "{\"pixelSize\":0.125}")
                    .Route("GET /clientresources/v1/borehole/B1/box", "[]")
                    .Route("GET /filemanagement/v1/imageproduct/borehole/B1/mosaic", "{\"sensors\":[]}")
                    .Route("GET /boreholemetadata/v1/boreholereport/B1", "{\"reportCategories\":[]}")
                    .Route("GET /boreholemetadata/v1/annotation/project/P1/borehole/B1/annotationgroups", "[]")
                    .Route("GET /minerallookup/v1/minerallegend", "[]")
                    .Route("GET /boreholemetadata/v1/colourrange/B1", "[]");
                var store = AppStore.Finder(Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") })));
                IMicroServiceRequestInterface client = service.Client();
                var images = new MicroserviceImageProductHierarchyReadModel(client, null);

                store.Dispatch(new FetchBoreholeDetails("P1", "B1", new MicroserviceBoxReadModel(client),
                    new IXTADOR.Shared.Services.Files.MicroserviceBoreholeReadModel(client), images, new MicroServiceMineralLegendReadModel(client),
                    new MicroservicesColourRangeReadModel(client, images), new MicroServiceSegmentReadModel(client),
                    new MicroServiceBoxMetaDataReadModel(client), new Service(client), null));

                // Once HasData is set, the pixel size must read 0.125, the value routed above.
                store.WaitFor(s => s.GetProject("P1").Boreholes["B1"].HasData, "the borehole's details");
                Assert.Equal(0.125, store.State.GetProject("P1").Boreholes["B1"].PixelSize);
            }
        }

        /// <summary>Edit project closes once its save has ended, even within one of the store's publishes.</summary>
        [Fact]
        public void EditProjectClosesOnceItsSaveHasEnded()
        {
            using (var service = new Loopback().Register())
            {
                service.Route("PUT /boreholemetadata/v1/boreholepixelsize/project/P1", "{}");
                var navigation = Navigation.Register();
                var state = Data.State((Data.Project("P1", "Alpha"), new[] { Data.Borehole("B1", "P1", "DH-1") }));
                // Puts P1 on screen. The dialog then shows P1's pixel size of 1.6, which comes
                // from its project JSON.
                state.NavigationState = new NavigationState("C1", "P1");
                var store = AppStore.Finder(state);
                var dialog = new EditProjectViewModel(store.Store);
                dialog.OnResume();
                store.WaitFor(s => dialog.PixelSize == 1.6, "the project's pixel size");

                dialog.PixelSize = 2;
                dialog.AcceptCommand.Execute(null);

                // The close is recorded by the Navigation registered above, and the state must
                // then hold the saved value 2.
                store.WaitFor(s => navigation.Closed.Contains(dialog), "the dialog to close");
                Assert.Equal(2, store.State.GetProject("P1").PixelSize);
            }
        }
    }
}
