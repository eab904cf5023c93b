using System.Linq;
using System.Threading;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.SpatialGroups;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Mitatix.Tests.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>
    /// The checks the segment depth editing middleware runs on a borehole's segments once they
    /// are loaded or changed.
    /// </summary>
    public class SegmentDepthEditingTests
    {
        /// <summary>A segment of 1000 pixel rows, 1 mm a pixel per metre of depth.</summary>
        private static Segment Seg(string id, string boxId, double start, double end, bool excluded = false,
            int pixelStartX = 0, int pixelEndX = 100, int pixelStartY = 0, double? pixelSizeMm = null) =>
            new Segment
            {
                _id = id, BoxId = boxId, BoreholeId = BoreholeId, ProjectId = ProjectId,
                StartDepth = start, EndDepth = end, IsExcluded = excluded,
                PixelStartX = pixelStartX, PixelEndX = pixelEndX, PixelStartY = pixelStartY, PixelEndY = pixelStartY + 999,
                PercentStartX = 0, PercentEndX = 1, PercentStartY = 0, PercentEndY = 1,
                PixelSizeMm = pixelSizeMm ?? System.Math.Abs(end - start),
            };

        private static MosaicStore Loaded(params Segment[] segments)
        {
            var store = new MosaicStore(With(Borehole().WithBoxes("x1", "x2")).Navigated(), new SegmentDepthEditingMiddleware(), new AsyncMiddleware<AppState>());
            foreach (var box in segments.GroupBy(x => x.BoxId))
                store.Dispatch(new FetchBoxSegmentsSuccess(ProjectId, BoreholeId, box.Key, box.ToList()));
            return store;
        }

        private static EditableSegment Editable(MosaicStore store, string id) =>
            store.State.SegmentDepthEditingState.BoreholeSegmentState[BoreholeId].Boxes.Values
                .SelectMany(x => x.EditableSegments.Object).Single(x => x._id == id);

        [Fact]
        public void LoadedSegmentsAreCheckedAgainstEachOther()
        {
            var store = Loaded(Seg("s1", "x1", 0, 1), Seg("s2", "x2", 0.5, 1.5), Seg("s3", "x2", 2, 3, pixelStartY: 1000));

            Assert.Equal("Depth overlap x2_1", Editable(store, "s1").Errors[SegmentError.DepthOverlap]);
            Assert.Equal("Depth overlap x1_1", Editable(store, "s2").Errors[SegmentError.DepthOverlap]);
            Assert.Empty(Editable(store, "s3").Errors);
            Assert.Equal(1.0, store.State.SegmentDepthEditingState.BoreholeSegmentState[BoreholeId].AveragePixelSize, 6);
        }

        /// <summary>A box's segments fetched again without those deleted on the server hold only the rest.</summary>
        [Theory]
        [InlineData("s1")]
        [InlineData()]
        public void SegmentsDeletedOnTheServerLeaveTheBoxAtTheNextFetch(params string[] remaining)
        {
            var store = Loaded(Seg("s1", "x1", 0, 1), Seg("s2", "x1", 1, 2));

            store.Dispatch(new FetchBoxSegmentsSuccess(ProjectId, BoreholeId, "x1", remaining.Select(id => Seg(id, "x1", 0, 1)).ToList()));

            Assert.Equal(remaining, store.State.SegmentDepthEditingState.BoreholeSegmentState[BoreholeId].Boxes["x1"].EditableSegments.Object.Select(x => x._id));
        }

        /// <summary>
        /// Depths overlap only strictly; a reversed segment is checked over its swapped range and
        /// an excluded segment overlaps nothing.
        /// </summary>
        [Theory]
        [InlineData(0, 1, 1, 2, false, false)]
        [InlineData(0, 1, 0.5, 1.5, false, true)]
        [InlineData(1, 0, 0.5, 1.5, false, true)]
        [InlineData(0, 1, 0.5, 1.5, true, false)]
        [InlineData(0, 1, 0, 1, false, true)]
        public void DepthsOverlapStrictly(double start, double end, double otherStart, double otherEnd, bool otherExcluded, bool overlap)
        {
            var store = Loaded(Seg("s1", "x1", start, end), Seg("s2", "x2", otherStart, otherEnd, otherExcluded));

            Assert.Equal(overlap, Editable(store, "s1").Errors.ContainsKey(SegmentError.DepthOverlap));
        }

        /// <summary>
        /// Editing starts on a borehole none of whose boxes has segments or dimensions yet: there
        /// is no size to average, so the boxes' average size is 0.
        /// </summary>
        [Fact]
        public void EditingStartsOnABoreholeWithoutSegments()
        {
            var store = Loaded();

            store.Dispatch(new SelectSegmentDepthEditing(ProjectId, BoreholeId));

            var borehole = store.State.SegmentDepthEditingState.BoreholeSegmentState[BoreholeId];
            Assert.Equal((0.0, 0.0), (borehole.AverageBoxHeight, borehole.AverageBoxWidth));
        }

        /// <summary>
        /// Boxes built while the screen's width stays in one quality band (here Medium, set before
        /// the boxes are) show at that quality once on screen.
        /// </summary>
        [Fact]
        public void BoxesBuiltWithinTheWidthsBandShowAtItsQuality()
        {
            // The shell's registrations build the boxes and their images; they read this store.
            using (new Shell())
            {
                var product = Product("331");
                product.IsBackground = true;
                var store = new MosaicStore(With(Borehole(BoreholeId, Sensor("RGB", Section("Core", true, product))).WithBoxes("x1")).Navigated());
                Shell.Register<IStore<AppState>>(store.Store);
                Shell.Register<IImagePathProvider>(MaskEditingTests.PathProvider(store));
                Mvx.LazyConstructAndRegisterSingleton<ISpatialGroupStore, SpatialGroupStore>();
                store.Dispatch(new FetchBoxSegmentsSuccess(ProjectId, BoreholeId, "x1", new[] { Seg("s1", "x1", 0, 1) }));
                store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, product));
                store.Dispatch(new SelectSegmentDepthEditing(ProjectId, BoreholeId));
                var editing = new SegmentDepthEditingViewModel(store.Store, Mvx.Resolve<IMvxViewModelLoader>(), null) { Width = 408 };

                editing.OnResume();
                var box = Assert.Single(editing.Boxes);
                var job = new DownloadNormalImage(product, new MemoryImageDownloader(), "x1");
                job.RunActivity(CancellationToken.None).Wait();
                store.Dispatch(new BoxDownloadJobCompleted(ProjectId, BoreholeId, "x1", job));
                store.PumpUntil(() => box.Image.IsDisplayingImages);
                box.IsVisible = true;

                Assert.Equal(DisplayQuality.Medium, box.Image.BackgroundLayer.Image.Quality);
            }
        }

        /// <summary>A segment drawn wholly inside another is an error only within one box.</summary>
        [Theory]
        [InlineData("x1", true)]
        [InlineData("x2", false)]
        public void ASegmentInsideAnotherOfItsBoxIsEncapsulated(string otherBox, bool encapsulated)
        {
            var store = Loaded(Seg("s1", "x1", 0, 1, pixelStartX: 10, pixelEndX: 20),
                Seg("s2", otherBox, 5, 6, pixelStartX: 0, pixelEndX: 100, pixelStartY: 0));

            Assert.Equal(encapsulated, Editable(store, "s1").Errors.ContainsKey(SegmentError.Encapsulated));
        }

        /// <summary>
        /// A segment whose pixel size lies more than two deviations from the borehole's average is
        /// flagged; the others are not.
        /// </summary>
        [Fact]
        public void AnOutlyingPixelSizeIsWarned()
        {
            var store = Loaded(Seg("s1", "x1", 0, 1), Seg("s2", "x1", 1, 2), Seg("s3", "x2", 2, 3),
                Seg("s4", "x2", 3, 5), Seg("s5", "x2", 5, 6, pixelSizeMm: 5));

            Assert.Equal(new[] { "s5" }, new[] { "s1", "s2", "s3", "s4", "s5" }.Where(x => Editable(store, x).Warnings.ContainsKey(SegmentWarning.PixelSize)));
        }

        /// <summary>
        /// A box whose edited segment is saved (the server answering the saved segment) is no
        /// longer listed as unsaved, and its segment is unedited at its new depth.
        /// </summary>
        [Fact]
        public void ASavedBoxIsNoLongerUnsaved()
        {
            using (var service = new Loopback().Route("PUT /boxmetadata/v1/box/x1/boxSegment/s1/",
                "{\"_id\":\"s1\",\"boxId\":\"x1\",\"boreholeId\":\"b1\",\"projectId\":\"p1\",\"startDepth\":0,\"endDepth\":0.9}"))
            {
                var store = Loaded(Seg("s1", "x1", 0, 1));
                store.Dispatch(new UpdateAllSelectedSegmentsProperties(ProjectId, BoreholeId,
                    new[] { SelectedSegmentsPropertyAction<double>.UpdateEndDepth(Editable(store, "s1"), 0.9) }));
                var box = Assert.Single(store.State.GetUnsavedBoxes(BoreholeId));

                store.Dispatch(new SaveSegments(new MicroServiceSegmentWriteModel(service.Client()), ProjectId, BoreholeId, box.Id,
                    box.UnsavedSegments.Select(x => x.Segment)));
                store.PumpUntil(() => !store.State.GetUnsavedBoxes(BoreholeId).Any());

                Assert.Empty(store.State.GetUnsavedBoxes(BoreholeId));
                Assert.Equal((EditState.Unedited, 0.9), (Editable(store, "s1").Edited, Editable(store, "s1").EndDepth));
            }
        }
    }
}
