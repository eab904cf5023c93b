/*
 * Tests the mosaic middlewares: DownloadVisibleLayersMiddleware queues box image downloads, and
 * BoxDisplayMiddleware caches downloaded images and builds box display states. The starting state
 * comes from the MosaicState helpers: one borehole with boxes x1 and x2, already navigated.
 * MosaicStore records dispatched messages, which the tests read back with Dispatched. The download
 * jobs are run by hand, and the store's scheduler is run after them so their completions are
 * reduced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Services.Caching;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>Box images: the download jobs of visible layers and the display states built from them.</summary>
    public class BoxImageTests
    {
        /// <summary>
        /// Two sections, each with one product: "1" in Core and "9" in Min. The product in Min can
        /// be given an HD product id.
        /// </summary>
        private static AppState TwoBoxes(string hdProductId = null) =>
            With(Borehole(BoreholeId, Sensor("RGB",
                    Section("Core", true, Product("1")),
                    Section("Min", false, Product("9", sectionName: "Min", hdProductId: hdProductId))))
                .WithBoxes("x1", "x2")).Navigated();

        /// <summary>
        /// This looks up a box's state through project, borehole and box id, using the helpers'
        /// fixed ids.
        /// </summary>
        private static BoxState Box(MosaicStore store, string boxId) =>
            store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId].Boxes[boxId];

        /// <summary>
        /// The job list is copied first, so the loop walks a fixed snapshot. Each job runs to the
        /// end synchronously. Running the scheduler afterwards processes what the jobs' completions
        /// dispatched.
        /// </summary>
        private static void RunJobs(MosaicStore store, IEnumerable<IJob> jobs)
        {
            foreach (var job in jobs.ToList())
                ((Job)job).RunActivity(CancellationToken.None).Wait();
            store.Scheduler.Run();
        }

        [Fact]
        public void ShowingALayerDownloadsItsImageForEveryBoxAndCountsDown()
        {
            var jobs = new RecordingJobManager();
            var store = new MosaicStore(TwoBoxes(), new DownloadVisibleLayersMiddleware(jobs, new MemoryImageDownloader()));

            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("9", sectionName: "Min")));

            // Each job the manager received is announced by a queued message, in the same order.
            Assert.Equal(jobs.Jobs, store.Dispatched<BoxDownloadJobQueued>().Select(x => x.Job));
            Assert.Equal(new[] { "x1", "x2" }, store.Dispatched<BoxDownloadJobQueued>().Select(x => x.BoxId));
            // Both jobs fetch the normal image of the shown layer's product.
            Assert.All(jobs.Jobs, x => Assert.Equal("9_1", ((DownloadNormalImage)x).Product.UniqueId));
            var layer = store.State.OverlayState.VisibleLayers.Single();
            // One pending load for each of the two boxes.
            Assert.Equal(2, layer.LoadCount);

            RunJobs(store, jobs.Jobs);

            // Both completions counted the layer down to zero, and only the last one reports the
            // layer complete.
            Assert.Equal(0, layer.LoadCount);
            Assert.Single(store.Dispatched<LayerDownloadsCompleteMessage>());
            Assert.All(new[] { "x1", "x2" }, id =>
            {
                var product = Box(store, id).BoxProducts["9_1"];
                Assert.True(product.Normal);
                Assert.Equal(MemoryImageDownloader.Modified, product.Modified);
            });
        }

        /// <summary>An image a box has, or is already fetching, is not queued again.</summary>
        [Fact]
        public void ImagesAreQueuedOncePerBox()
        {
            var jobs = new RecordingJobManager();
            var store = new MosaicStore(TwoBoxes(), new DownloadVisibleLayersMiddleware(jobs, new MemoryImageDownloader()));
            var product = Product("9", sectionName: "Min");

            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, product));
            // Configuring the same visible layers while both jobs are still pending must not queue
            // them again.
            store.Dispatch(new LayersConfiguredMessage(ProjectId, BoreholeId, store.State.OverlayState.VisibleLayers.ToList()));
            Assert.Equal(2, jobs.Jobs.Count);

            RunJobs(store, jobs.Jobs);
            store.Dispatch(new HideLayerMessage(product.UniqueId));
            // After both images are downloaded, hiding and showing the layer again queues nothing
            // and leaves no pending load.
            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, product));

            Assert.Equal(2, jobs.Jobs.Count);
            Assert.DoesNotContain(store.State.OverlayState.VisibleLayers, x => x.LoadCount > 0);
        }

        /// <summary>
        /// Boxes on screen download before the other boxes of the borehole, an opened box before
        /// every other and with its HD image; leaving the borehole sends all to the background.
        /// </summary>
        [Fact]
        public void OnScreenBoxesDownloadFirst()
        {
            var jobs = new RecordingJobManager();
            var store = new MosaicStore(TwoBoxes(hdProductId: "19"), new DownloadVisibleLayersMiddleware(jobs, new MemoryImageDownloader()));
            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, Product("9", sectionName: "Min", hdProductId: "19")));
            var normal = jobs.Jobs.Cast<DownloadNormalImage>().ToList();
            // Index 0 is the normal job of x1 and index 1 that of x2, in the order they were
            // queued.
            JobPriority PriorityOf(int box) => normal[box].JobPriority;

            store.Dispatch(new VisibleBoxesMessage(new[] { "x2" }));
            Assert.True(PriorityOf(1) > PriorityOf(0), "the box on screen comes first");

            store.Dispatch(new SelectBoxMessage("x1"));
            // Opening x1 queues exactly one HD job, at the same priority as x1's normal job.
            var hd = Assert.Single(jobs.Jobs.OfType<DownloadHdImage>());
            Assert.True(PriorityOf(0) > PriorityOf(1), "the opened box comes first");
            Assert.Equal(PriorityOf(0), hd.JobPriority);

            store.Dispatch(new UnselectBoreholeMessage());
            // Leaving the borehole drops every job, HD included, to Background.
            Assert.All(jobs.Jobs, x => Assert.Equal(JobPriority.Background, x.JobPriority));
        }

        /// <summary>
        /// A box's downloaded image of a visible layer is cached and shown as that box's layer;
        /// a box without one says so.
        /// </summary>
        [Fact]
        public void DownloadedImagesOfVisibleLayersAreCachedAndShown()
        {
            // The store and the display middleware share one scheduler. PumpUntil runs it until
            // the display states are built.
            var scheduler = new QueuedScheduler();
            var cacher = new RecordingCacher();
            var store = new MosaicStore(TwoBoxes(), scheduler, new BoxDisplayMiddleware(scheduler, new Lazy<ICacher>(() => cacher)));
            var product = Product("9", sectionName: "Min");
            store.Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, product));

            // The job runs outside any job manager, and its completion is dispatched by hand for
            // x1 only.
            var job = new DownloadNormalImage(product, new MemoryImageDownloader(), "x1");
            job.RunActivity(CancellationToken.None).Wait();
            store.Dispatch(new BoxDownloadJobCompleted(ProjectId, BoreholeId, "x1", job));
            BoxDisplayState Display(string boxId) => store.State.GetBoxDisplayState(boxId);
            store.PumpUntil(() => Display("x1")?.HasImages == true && Display("x2") != null);

            Assert.Equal(new[] { "x1 9_1" }, cacher.Cached);
            Assert.Equal("9_1", Assert.Single(Display("x1").Layers).ProductId);
            Assert.Null(Display("x1").ImageDownloadErrorMessage);
            Assert.False(Display("x2").HasImages);
            // x2 never got an image, so its display state carries the not-available message.
            Assert.Equal("The data is not available yet.", Display("x2").ImageDownloadErrorMessage);
        }

        /// <summary>
        /// Records "boxId productId" for each normal image cached and always reports success. HD
        /// caching is accepted and not recorded.
        /// </summary>
        private sealed class RecordingCacher : ICacher
        {
            public List<string> Cached { get; } = new List<string>();
            public void ClearCache() => Cached.Clear();
            public void ClearHdCache() { }
            public bool CacheItem(string boxId, string productId, BoxProduct boxProduct)
            {
                Cached.Add(boxId + " " + productId);
                return true;
            }
            public bool CacheHdItem(string boxId, string productId, BoxProduct boxProduct) => true;
        }
    }
}
