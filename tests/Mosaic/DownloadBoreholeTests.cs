/*
 * Tests offline download of a borehole through a MosaicStore that runs an async middleware and
 * DownloadBoreholeMiddleware, with recording fakes for jobs, tokens, presenter and image
 * downloader. Downloadable registers the downloader and navigation service with Mvx and builds the
 * store. StartDownload dispatches the download and pumps until the box jobs are queued. Each test
 * then runs the recorded jobs by hand, cancels them, or replays an annotation message, and reads
 * the borehole back through Hole. xUnit builds a new instance per test, so each test gets fresh
 * fakes.
 */
using System.Linq;
using System.Threading;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using ActionsCreator = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.ActionsCreator;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;
using static Mitatix.Tests.Mosaic.MosaicState;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>Offline download of a borehole: its mosaics and the images of every box.</summary>
    public class DownloadBoreholeTests
    {
        /// <summary>
        /// Records every queued job and every cancelled job id. The tests count the jobs, run them,
        /// and compare them with the cancellations.
        /// </summary>
        private readonly RecordingJobManager _jobs = new RecordingJobManager();
        /// <summary>
        /// The first test leaves PersistToken unset and finds a confirmation dialog. The other
        /// tests set it to true before starting, and StartDownload then waits for jobs with no
        /// dialog answered.
        /// </summary>
        private readonly Loopback.Tokens _tokens = new Loopback.Tokens();
        /// <summary>
        /// Collects navigation hints, which is where the confirm dialog shows up.
        /// </summary>
        private readonly MvxViewPresenter _presenter = new MvxViewPresenter();
        /// <summary>
        /// Records request paths. The tests tell the mosaic request ("mosaic/…") apart from box
        /// images ("normal/…" or "hd/…") by prefix.
        /// </summary>
        private readonly MemoryImageDownloader _downloader = new MemoryImageDownloader();

        /// <summary>Two boxes with one product that has an HD image: four box images to fetch.</summary>
        private MosaicStore Downloadable()
        {
            // The same loader goes to both the navigation service and the middleware.
            var loader = new MvxViewModelLoader();
            Mvx.LazyConstructAndRegisterSingleton<IImageProductDownloader>(() => _downloader);
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService>(() => new MvxNavigationService(loader, _presenter));
            // Two boxes times a normal and an HD image of product "1" gives 2 × 2 = 4 jobs, the
            // count StartDownload and the first test wait for.
            var borehole = Borehole(BoreholeId, Sensor("RGB", Section("Core", true, Product("1", hdProductId: "11")))).WithBoxes("x1", "x2");
            // Report and spectral files are not reached: the borehole has no reports or class groups.
            return new MosaicStore(With(borehole).Navigated(), new AsyncMiddleware<AppState>("UserSignOut"),
                new DownloadBoreholeMiddleware(null, _jobs, _downloader, null, _tokens, loader));
        }

        private void StartDownload(MosaicStore store)
        {
            // The middleware queues the jobs asynchronously, so the dispatch alone does not fill
            // _jobs and the store is pumped until all four are there.
            store.Dispatch(ActionsCreator.DownloadBorehole(ProjectId, BoreholeId, new Screen(store.Store)));
            store.PumpUntil(() => _jobs.Jobs.Count == 4);
        }

        /// <summary>
        /// Reads store.State at call time, so it sees the state left by the latest dispatch.
        /// </summary>
        private static BoreholeState Hole(MosaicStore store) => store.State.Projects.ProjectsById[ProjectId].Boreholes[BoreholeId];

        /// <summary>
        /// A user who is not kept signed in is asked first; once accepted, the mosaic and the box
        /// images are fetched and the borehole ends up downloaded.
        /// </summary>
        [Fact]
        public void ABoreholeIsDownloadedOnceTheUserStaysSignedIn()
        {
            var store = Downloadable();
            store.Dispatch(ActionsCreator.DownloadBorehole(ProjectId, BoreholeId, new Screen(store.Store)));

            // Nothing is queued while the confirmation is unanswered.
            Assert.Empty(_jobs.Jobs);
            // Exactly one hint must exist, and it must be a dialog hint carrying a
            // ConfirmDialogViewModel.
            var confirm = Assert.IsType<ConfirmDialogViewModel>(Assert.IsType<MvxDialogHint>(Assert.Single(_presenter.Hints)).ViewModelToPresent);
            Assert.True(confirm.EnterAccepts && confirm.EscapeRejects);
            // Accepting both turns on PersistToken (checked below) and lets the download go on to
            // queue its jobs.
            confirm.AcceptCommand.Execute(null);
            store.PumpUntil(() => _jobs.Jobs.Count == 4);

            Assert.True(_tokens.PersistToken);
            // Before any job runs, only the mosaic itself has been requested. The box images come
            // from the jobs.
            Assert.Equal(new[] { "mosaic/b1/1_1" }, _downloader.Requests);
            // Runs each recorded job synchronously with no cancellation, in place of a real job
            // manager.
            foreach (var job in _jobs.Jobs.ToList())
                ((Job)job).RunActivity(CancellationToken.None).Wait();
            store.PumpUntil(() => store.Dispatched<DownloadBoreholeCompleted>().Any());

            // Once completion is dispatched, the borehole is Downloaded and its entry in
            // BoreholeDownloads is gone.
            Assert.Equal(BoreholeStatus.Downloaded, Hole(store).Status);
            Assert.Empty(store.State.DownloadState.BoreholeDownloads);
            // One image request per job: 4.
            Assert.Equal(4, _downloader.Requests.Count(x => x.StartsWith("normal/") || x.StartsWith("hd/")));
        }

        [Fact]
        public void CancellingADownloadCancelsItsQueuedJobs()
        {
            _tokens.PersistToken = true;
            var store = Downloadable();
            StartDownload(store);

            store.Dispatch(ActionsCreator.CancelBoreholeDownload(BoreholeId));

            // Every queued job id appears among the cancelled ids. Both sides are sorted so order
            // does not matter.
            Assert.Equal(_jobs.Jobs.Select(x => x.Id).OrderBy(x => x), _jobs.Cancelled.OrderBy(x => x));
            Assert.Empty(store.State.DownloadState.BoreholeDownloads);
            // Cancelling puts the borehole's status back to None and drops its download entry.
            Assert.Equal(BoreholeStatus.None, Hole(store).Status);
        }

        /// <summary>
        /// Annotations that arrive again once the files are queued do not start the chain over,
        /// so no file is queued twice.
        /// </summary>
        [Fact]
        public void AnnotationsArrivingAgainDoNotQueueTheFilesTwice()
        {
            _tokens.PersistToken = true;
            var store = Downloadable();
            // Seeds annotation state for the borehole, with the current time on both the borehole
            // and its instance data, before the download starts.
            var fetched = System.DateTime.Now;
            var annotations = new ProjectAnnotationState();
            annotations.BoreholeAnnotationStates[BoreholeId] = new BoreholeAnnotationState
                { BoreholeId = BoreholeId, LastUpdated = fetched, InstanceData = new DataState { LastUpdated = fetched } };
            store.State.AnnotationState.ProjectAnnotationStates[ProjectId] = annotations;
            StartDownload(store);

            // Replays the annotation success after the four jobs are already queued.
            store.Dispatch(new FetchBoreholeAnnotationInstancesSucceeded(ProjectId, BoreholeId));

            // Counts every JobsToDownloadForBorehole dispatched so far, so a second queueing would
            // make this fail.
            Assert.Single(store.Dispatched<JobsToDownloadForBorehole>());
        }

        /// <summary>The screen the download is started from.</summary>
        private sealed class Screen : MvxComponent<AppState>
        {
            /// <summary>
            /// Its Update does nothing. It only serves as the component passed with the download
            /// action.
            /// </summary>
            public Screen(IStore<AppState> store) : base(store) { }
            protected override void Update(AppState state) { }
        }
    }
}
