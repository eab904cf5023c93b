/*
 * Tests how the mosaic picks and orders its overlay layers and downloads their images. Each test
 * builds a MosaicStore with LayerConfigurationMiddleware, MaskingLayerConfigurationMiddleware or
 * the async and download middleware, and dispatches selection, details, show, hide, reorder or
 * retry messages. It then reads OverlayState.VisibleLayers, the messages the store dispatched or
 * saw, or the paths a MemoryImageDownloader was asked for. Boreholes are built with the
 * MosaicState helpers, so product ids such as "1" or "9" stand for subsections within one RGB
 * sensor.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.Masking.MaskingLayers.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services.Image;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    public class LayerTests
    {
        /// <summary>
        /// Builds a borehole whose RGB sensor has a "Core" section flagged true, holding products
        /// "2" and "1" in that order with display orders 2 and 1. It also has a "Min" section
        /// flagged false holding any extra products. The tests use these extras as overlays that
        /// only some boreholes have.
        /// </summary>
        private static BoreholeState Cored(string id, params ImageProductSubSection[] extra) =>
            Borehole(id, Sensor("RGB",
                Section("Core", true, Product("2", displayOrder: 2), Product("1", displayOrder: 1)),
                Section("Min", false, extra)));

        [Fact]
        public void SelectingABoreholeShowsItsFirstBackgroundProduct()
        {
            var store = new MosaicStore(With(Cored(BoreholeId)), new LayerConfigurationMiddleware());

            store.Dispatch(new SelectBoreholeMessage(ProjectId, BoreholeId));

            var configured = Assert.Single(store.Dispatched<LayersConfiguredMessage>());
            // Only "1" is configured even though "2" is listed first in the section, so the choice
            // follows the lowest display order, not list order.
            Assert.Equal(new[] { "1" }, configured.Configuration.Select(x => x.Product.ProductId));
            Assert.True(store.State.OverlayState.IsAvailable);
            Assert.Equal("1", Assert.Single(store.State.OverlayState.VisibleLayers).Product.ProductId);
        }

        /// <summary>
        /// Layers above the background follow the user from borehole to borehole; one the next
        /// borehole lacks is held back and comes back on a borehole that has it.
        /// </summary>
        [Fact]
        public void OverlaysCarryOverAndAMissingOneReturnsLater()
        {
            // b2 has overlay "9" only, while b3 has both "9" and "8". Starting with 1, 9 and 8
            // visible, moving to b2 then b3 shows which overlays carry over and which come back.
            var state = With(Cored("b2", Product("9", sectionName: "Min")),
                Cored("b3", Product("9", sectionName: "Min"), Product("8", sectionName: "Min")));
            state.OverlayState.VisibleLayers = new List<ConfiguredLayer>
            {
                new ConfiguredLayer(Product("1"), 1, 0),
                new ConfiguredLayer(Product("9", sectionName: "Min"), 0.5, 1),
                new ConfiguredLayer(Product("8", sectionName: "Min"), 0.5, 2),
            };
            var store = new MosaicStore(state, new LayerConfigurationMiddleware());

            store.Dispatch(new SelectBoreholeMessage(ProjectId, "b2"));
            // "8" is dropped because b2 lacks it, and "1" and "9" keep their order.
            Assert.Equal(new[] { "1", "9" }, store.State.OverlayState.VisibleLayers.Select(x => x.Product.ProductId));
            // Assert.Same checks that the kept overlay points at b2's own subsection instance
            // (Sections[1] is "Min", SubSections[0] is "9"), not at the product object from the
            // earlier layer list.
            Assert.Same(state.Projects.ProjectsById[ProjectId].Boreholes["b2"].ImageProducts.Sensors[0].Sections[1].SubSections[0],
                store.State.OverlayState.VisibleLayers.Last().Product);

            store.Dispatch(new SelectBoreholeMessage(ProjectId, "b3"));
            // b3 has "8", so the held-back layer returns after "9".
            Assert.Equal(new[] { "1", "9", "8" }, store.State.OverlayState.VisibleLayers.Select(x => x.Product.ProductId));
        }

        /// <summary>
        /// A layer hidden because the borehole lacks it when its details arrive also comes back on
        /// a borehole that has it.
        /// </summary>
        [Fact]
        public void AnOverlayMissingWhenDetailsArriveReturnsLater()
        {
            // Navigated("b2") makes b2 the selected borehole before any details arrive, so the
            // details success below is for the current borehole.
            var state = With(Cored("b2", Product("9", sectionName: "Min")),
                Cored("b3", Product("9", sectionName: "Min"), Product("8", sectionName: "Min"))).Navigated("b2");
            state.OverlayState.VisibleLayers = new List<ConfiguredLayer>
            {
                new ConfiguredLayer(Product("1"), 1, 0),
                new ConfiguredLayer(Product("9", sectionName: "Min"), 0.5, 1),
                new ConfiguredLayer(Product("8", sectionName: "Min"), 0.5, 2),
            };
            var store = new MosaicStore(state, new LayerConfigurationMiddleware());

            store.Dispatch(new FetchBoreholeDetailsSuccess(ProjectId, "b2", null, System.DateTime.Now));
            // Details for b2 hide "8" just as selecting b2 did, yet "8" comes back on b3.
            Assert.Equal(new[] { "1", "9" }, store.State.OverlayState.VisibleLayers.Select(x => x.Product.ProductId));

            store.Dispatch(new SelectBoreholeMessage(ProjectId, "b3"));
            Assert.Equal(new[] { "1", "9", "8" }, store.State.OverlayState.VisibleLayers.Select(x => x.Product.ProductId));
        }

        [Fact]
        public void ABoreholeWithoutBackgroundHasNoLayers()
        {
            // The only section is "Min", flagged false, so the borehole has no background product
            // to configure.
            var store = new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Min", false, Product("9"))))),
                new LayerConfigurationMiddleware());

            store.Dispatch(new SelectBoreholeMessage(ProjectId, BoreholeId));

            // The middleware reports LayersNotAvailableMessage instead of a configuration, and
            // OverlayState is marked unavailable.
            Assert.Single(store.Dispatched<LayersNotAvailableMessage>());
            Assert.Empty(store.Dispatched<LayersConfiguredMessage>());
            Assert.False(store.State.OverlayState.IsAvailable);
        }

        /// <summary>Details that arrive for a borehole no longer selected configure nothing.</summary>
        [Theory]
        [InlineData(BoreholeId, 1)]
        [InlineData("b2", 0)]
        public void BoreholeDetailsConfigureLayersOnlyForTheSelectedBorehole(string detailsFor, int expected)
        {
            // Navigated() with no argument selects BoreholeId. With BoreholeId's details one
            // configuration is expected, and with b2's none.
            var store = new MosaicStore(With(Cored(BoreholeId), Cored("b2")).Navigated(), new LayerConfigurationMiddleware());

            store.Dispatch(new FetchBoreholeDetailsSuccess(ProjectId, detailsFor, null, System.DateTime.Now));

            Assert.Equal(expected, store.Dispatched<LayersConfiguredMessage>().Count);
        }

        /// <summary>
        /// The display groups follow the workspace order when a layer is shown, close up when one
        /// is hidden and put the dragged layer right after its target on reorder.
        /// </summary>
        [Fact]
        public void DisplayGroupsFollowShowHideAndReorder()
        {
            var state = With(Cored(BoreholeId)).Navigated();
            // Layers "1" and "3" sit in display groups 0 and 1, with workspace orders 1 and 3,
            // which leaves a gap for order 2.
            var first = new ConfiguredLayer(Product("1"), 1, 0, new WorkspaceLayer { ProductId = "1", Order = 1 }) { DisplayGroup = 0 };
            var third = new ConfiguredLayer(Product("3"), 1, 1, new WorkspaceLayer { ProductId = "3", Order = 3 }) { DisplayGroup = 1 };
            state.OverlayState.VisibleLayers = new List<ConfiguredLayer> { first, third };
            var store = new MosaicStore(state);
            // Reads store.State on every call, so each assert sees the state after the latest
            // dispatch. Single throws if the product is missing or shown twice.
            int Group(string productId) => store.State.OverlayState.VisibleLayers.Single(x => x.Product.ProductId == productId).DisplayGroup;

            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("2"), new WorkspaceLayer { ProductId = "2", Order = 2 }));
            // "2" has workspace order 2, so it goes between "1" and "3". Groups become 0, 1, 2,
            // and "3" moves from 1 to 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { Group("1"), Group("2"), Group("3") });

            store.Dispatch(new HideLayerMessage(first.Product.UniqueId));
            // Hiding "1" closes the gap, so "2" and "3" drop to groups 0 and 1.
            Assert.Equal(new[] { 0, 1 }, new[] { Group("2"), Group("3") });

            var second = store.State.OverlayState.VisibleLayers.Single(x => x.Product.ProductId == "2");
            // Drags "2" onto "3". Only the relative position is asserted, not the absolute group
            // numbers.
            store.Dispatch(new ReorderLayerMessage(second, third));
            Assert.True(Group("2") == Group("3") + 1, "the dragged layer goes right after its target");
        }

        /// <summary>
        /// A layer shown ahead of every other workspace layer takes the first group, and the
        /// later layers each move up one.
        /// </summary>
        [Fact]
        public void ALayerShownFirstInTheWorkspaceTakesTheFirstGroup()
        {
            var state = With(Cored(BoreholeId)).Navigated();
            // "2" and "3" start in groups 0 and 1, and no visible layer has workspace order 1.
            var second = new ConfiguredLayer(Product("2"), 1, 0, new WorkspaceLayer { ProductId = "2", Order = 2 }) { DisplayGroup = 0 };
            var third = new ConfiguredLayer(Product("3"), 1, 1, new WorkspaceLayer { ProductId = "3", Order = 3 }) { DisplayGroup = 1 };
            state.OverlayState.VisibleLayers = new List<ConfiguredLayer> { second, third };
            var store = new MosaicStore(state);
            int Group(string productId) => store.State.OverlayState.VisibleLayers.Single(x => x.Product.ProductId == productId).DisplayGroup;

            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("1"), new WorkspaceLayer { ProductId = "1", Order = 1 }));

            // "1" takes group 0, and "2" and "3" each move up by one, to 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { Group("1"), Group("2"), Group("3") });
        }

        [Theory]
        [InlineData(NavigationState.EditingState.BoxMaskEditing, typeof(BoxMaskingLayersConfiguredMessage))]
        [InlineData(NavigationState.EditingState.CoreMaskEditing, typeof(CoreMaskingLayersConfiguredMessage))]
        public void TrayMaskEditingConfiguresTheMaskingLayersOfItsKind(NavigationState.EditingState editing, System.Type expected)
        {
            // The Core section holds "63", "66" and "35". The expectations show box masking uses
            // "63", while core masking pairs "66" with "35".
            var store = new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("63"), Product("66"), Product("35"))))),
                new MaskingLayerConfigurationMiddleware());

            store.Dispatch(new SelectTrayMaskEditing(ProjectId, BoreholeId, editing));

            // Looks through every message the store saw. Exactly one masking configuration of
            // either kind must appear, so a mode that sent both kinds, or neither, fails here.
            var configured = Assert.Single(store.Seen, x => x is BoxMaskingLayersConfiguredMessage || x is CoreMaskingLayersConfiguredMessage);
            Assert.IsType(expected, configured);
            if (configured is BoxMaskingLayersConfiguredMessage box)
                Assert.Equal("63", Assert.Single(box.ProductsToAdd).ProductId);
            else
                Assert.Equal(new[] { "66", "35" }, ((CoreMaskingLayersConfiguredMessage)configured).ProductsToAdd.Select(x => new[] { x.Key.ProductId, x.Value.ProductId }).Single());
        }

        /// <summary>
        /// Showing a layer downloads its mosaic through the real download action; box and core
        /// masking layers download theirs, the core mask's paired image as well.
        /// </summary>
        [Fact]
        public void ShownAndMaskingLayersDownloadTheirMosaics()
        {
            var downloader = new MemoryImageDownloader();
            // The async middleware runs the download actions, and the download middleware sends
            // them to the in-memory downloader, which records each requested path.
            var store = new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("1"), Product("66"), Product("35"))))).Navigated(),
                new AsyncMiddleware<AppState>("UserSignOut"), new DownloadMosaicImageMiddleware(downloader));

            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("1")));
            store.Dispatch(new CoreMaskingLayersConfiguredMessage(
                new Dictionary<ImageProductSubSection, ImageProductSubSection> { { Product("66"), Product("35") } }, ProjectId, BoreholeId));

            // Each download path is "mosaic/b1/" plus the product id and "_1", in dispatch order:
            // the shown layer first, then the core mask, then its paired image.
            Assert.Equal(new[] { "mosaic/b1/1_1", "mosaic/b1/66_1", "mosaic/b1/35_1" }, downloader.Requests);
            var images = store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].ImageProducts;
            // Each mosaic image takes the downloader's fixed modified date, which shows the
            // download's result reached the store for all three products.
            Assert.All(new[] { "1_1", "66_1", "35_1" }, id => Assert.Equal(MemoryImageDownloader.Modified, images.MosaicImageFor(id).ModifiedDate));
        }

        /// <summary>
        /// A retry downloads again only the visible layers whose mosaic failed; one still being
        /// fetched is not asked for twice.
        /// </summary>
        [Fact]
        public void FailedMosaicsOfVisibleLayersAreRetried()
        {
            // Product "1" is visible and failed, "2" is visible and fine, "3" failed but is not
            // visible, and "4" is visible and still fetching.
            var state = With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("1"), Product("2"), Product("3"), Product("4"))))).Navigated();
            var images = state.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].ImageProducts;
            images.MosaicImageFor("1_1").ErrorMessage = "failed";
            images.MosaicImageFor("3_1").ErrorMessage = "failed";
            images.MosaicImageFor("4_1").IsFetching = true;
            state.OverlayState.VisibleLayers = new[] { "1", "2", "4" }.Select((id, i) => new ConfiguredLayer(Product(id), 1, i)).ToList();
            var downloader = new MemoryImageDownloader();
            var store = new MosaicStore(state, new AsyncMiddleware<AppState>("UserSignOut"), new DownloadMosaicImageMiddleware(downloader));

            store.Dispatch(new DownloadFailedMosaicImages(ProjectId, BoreholeId));
            // Showing "4" while it is still fetching must not start a second request for it.
            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("4")));

            // Only "1" meets both conditions, visible and failed, so it is the one path requested.
            Assert.Equal(new[] { "mosaic/b1/1_1" }, downloader.Requests);
            // The retry clears the failed image's error message.
            Assert.Null(images.MosaicImageFor("1_1").ErrorMessage);
        }
    }
}
