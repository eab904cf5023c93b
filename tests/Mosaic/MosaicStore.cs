/*
 * Test harness that runs the app's store on the test thread in a fixed order. QueuedScheduler
 * holds the tasks the store posts and runs them only when Run is called. MosaicStore builds the
 * real store over a given state and middlewares, with a recorder that logs messages, and drains
 * the scheduler after it is built and after every Dispatch. MosaicState builds project, borehole
 * and box states for those stores, and its static constructor registers the file and spectral
 * services before any of its members are used. The recording job manager and in-memory image
 * downloader keep what the middlewares ask of them, so tests can assert on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManager.Jobs;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.File;

namespace Mitatix.Tests.Mosaic
{
    /// <summary>
    /// One-at-a-time scheduler run on the test thread: dispatches queue up and Run works them off
    /// in order, as the program's exclusive scheduler would. A faulted task fails the test.
    /// </summary>
    internal sealed class QueuedScheduler : TaskScheduler
    {
        /// <summary>
        /// QueueTask can be called from any thread while Run dequeues on the test thread, so every
        /// access locks the queue itself.
        /// </summary>
        private readonly Queue<Task> _tasks = new Queue<Task>();

        protected override void QueueTask(Task task)
        {
            lock (_tasks) _tasks.Enqueue(task);
        }

        /// <summary>
        /// Returning false stops a task from running inline inside the call that awaited or
        /// scheduled it, so tasks run only from Run and in the order they were queued.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks) return _tasks.ToArray();
        }

        /// <summary>
        /// Tasks queued by a running task join the same queue and run in this same call; Run
        /// returns only when it finds the queue empty.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                Task task;
                lock (_tasks)
                {
                    // The empty check and the dequeue happen under one lock, so a task queued from
                    // another thread is either taken now or left for the next Run.
                    if (_tasks.Count == 0) return;
                    task = _tasks.Dequeue();
                }
                TryExecuteTask(task);
                // A fault rethrows the first inner exception with its original stack trace and
                // ends the drain at once, so tasks still queued wait for the next Run.
                if (task.IsFaulted)
                    ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
            }
        }
    }

    /// <summary>
    /// The program's store (real reducers) with the middlewares under test; a recorder in front
    /// of them sees every message dispatched, in order.
    /// </summary>
    internal sealed class MosaicStore
    {
        public QueuedScheduler Scheduler { get; }
        public List<Message> Seen { get; } = new List<Message>();
        public Store<AppState> Store { get; }

        public MosaicStore(AppState state, params IMiddleware<AppState>[] middlewares)
            : this(state, new QueuedScheduler(), middlewares)
        {
        }

        public MosaicStore(AppState state, QueuedScheduler scheduler, params IMiddleware<AppState>[] middlewares)
        {
            Scheduler = scheduler;
            // Main-thread work runs at once on the test thread.
            new MvxMainThreadDispatcher(null);
            // The last middleware in the list runs first.
            Store = new Store<AppState>(state, AppState.Reduce, Scheduler,
                middlewares.Concat(new IMiddleware<AppState>[] { new Recorder(Seen) }));
            // Runs any work the store queued while it was built, so a test starts from a settled
            // state.
            Scheduler.Run();
        }

        public AppState State => Store.State;

        public void Dispatch(Message message)
        {
            Store.Dispatch(message);
            // Any work the dispatch put on the scheduler, including follow-up dispatches, runs
            // before Dispatch returns.
            Scheduler.Run();
        }

        /// <summary>
        /// Returns a new list of the recorded messages of type T, in the order they were
        /// dispatched.
        /// </summary>
        public List<T> Dispatched<T>() where T : Message => Seen.OfType<T>().ToList();

        /// <summary>Pumps the dispatcher (its timers) and the scheduler until done or timeout.</summary>
        public void PumpUntil(Func<bool> done, int seconds = 30)
        {
            // The deadline is wall-clock time. Done is checked before each round, so the call
            // returns at once if it is already true. On timeout it returns without failing, and
            // the caller's asserts decide, e.g. seconds = 2 allows about twenty 100 ms rounds.
            var until = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < until)
            {
                // Each round pushes a nested dispatcher frame that handles pending dispatcher work
                // and timers. A one-shot Background-priority timer stops itself after 100 ms and
                // ends the frame, and then the scheduler drains what that work queued.
                var frame = new DispatcherFrame();
                var stop = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background,
                    (o, e) => { ((DispatcherTimer)o).Stop(); frame.Continue = false; }, Dispatcher.CurrentDispatcher);
                stop.Start();
                Dispatcher.PushFrame(frame);
                Scheduler.Run();
            }
        }

        /// <summary>
        /// Comes last in the middleware list, so it runs before the middlewares under test and
        /// records each message even if a later middleware does not pass it on.
        /// </summary>
        private sealed class Recorder : IMiddleware<AppState>
        {
            private readonly List<Message> _seen;
            public Recorder(List<Message> seen) => _seen = seen;

            public void Handle(IStore<AppState> store, Action<Message> next, Message message)
            {
                // The message is recorded before next is called, so a message dispatched while
                // handling this one is listed after it.
                lock (_seen) _seen.Add(message);
                next(message);
            }

            public void Initialize(IStore<AppState> store) { }
        }
    }

    /// <summary>States built the way the reducers leave them: one project, its boreholes, their boxes.</summary>
    internal static class MosaicState
    {
        public const string ProjectId = "p1";
        public const string BoreholeId = "b1";

        /// <summary>
        /// What every borehole state resolves when built, registered as MitatixMvxApp does; files
        /// go under a temporary folder.
        /// </summary>
        static MosaicState()
        {
            // The same folder is used on every run, so files written by earlier runs can still be
            // there.
            var root = Path.Combine(Path.GetTempPath(), "mitatix-mosaic-tests");
            // Lazy singletons are built on first resolve and then shared, while the RegisterType
            // entries give a new instance on each resolve.
            Mvx.LazyConstructAndRegisterSingleton<IMvxFileStore>(() => new MvxFileStore(root));
            Mvx.LazyConstructAndRegisterSingleton<ISpectralOperation, SpectralOperation>();
            Mvx.RegisterType<IClassMeanLibraryRetriever, DefaultClassMeanLibraryRetriever>();
            Mvx.RegisterType<IMultiSomClassGroupDataSource, LocalMultiSomDataSource>();
        }

        /// <summary>
        /// Each borehole is keyed by its _id, so a repeated id keeps only the last borehole passed.
        /// </summary>
        public static AppState With(params BoreholeState[] boreholes)
        {
            var state = new AppState();
            var project = new ProjectState { _id = ProjectId };
            foreach (var borehole in boreholes)
                project.Boreholes[borehole._id] = borehole;
            state.Projects.ProjectsById[ProjectId] = project;
            return state;
        }

        public static AppState Navigated(this AppState state, string boreholeId = BoreholeId, string boxId = null,
            NavigationState.EditingState editing = NavigationState.EditingState.None)
        {
            // Replaces any earlier navigation, and a null borehole id is passed through as given.
            state.NavigationState = new NavigationState(null, ProjectId, boreholeId, boxId, editing);
            return state;
        }

        public static BoreholeState Borehole(string id = BoreholeId, params ImageProductSensor[] sensors)
        {
            // HasData and BoxesHasData are set, so the borehole counts as loaded, with an empty
            // box map for WithBoxes to fill.
            var borehole = new BoreholeState
            {
                _id = id, ProjectId = ProjectId, HasData = true, BoxesHasData = true,
                Boxes = new Dictionary<string, BoxState>(),
            };
            borehole.ImageProducts.Sensors = sensors;
            // Adds one empty MosaicImage per subsection of every section, keyed by UniqueId, so
            // subsections that share a UniqueId share one entry.
            foreach (var subSection in sensors.SelectMany(x => x.Sections).SelectMany(x => x.SubSections))
                borehole.ImageProducts.MosaicImages[subSection.UniqueId] = new MosaicImage();
            return borehole;
        }

        public static BoreholeState WithBoxes(this BoreholeState borehole, params string[] boxIds)
        {
            // Boxes get consecutive one-unit spans in argument order: "a", "b", "c" become 0–1,
            // 1–2 and 2–3. A repeated id overwrites its earlier box, but the start still advances.
            var start = 0d;
            foreach (var boxId in boxIds)
            {
                borehole.Boxes[boxId] = new BoxState
                {
                    _id = boxId, Name = boxId, BoreholeId = borehole._id, ProjectId = ProjectId, BoxStart = start, BoxEnd = start + 1,
                };
                start++;
            }
            return borehole;
        }

        public static ImageProductSensor Sensor(string name, params ImageProductSection[] sections) =>
            new ImageProductSensor { Name = name, Sections = sections.ToList() };

        public static ImageProductSection Section(string name, bool background, params ImageProductSubSection[] subSections) =>
            new ImageProductSection { Name = name, IsBackground = background, SubSections = subSections.ToList() };

        /// <summary>
        /// Sensor is always Pxs whatever sensorName says, and the name is built from the id, so "x"
        /// gives "product x".
        /// </summary>
        public static ImageProductSubSection Product(string productId, int displayOrder = 0, string sensorName = "RGB",
            string sectionName = "Core", string hdProductId = null) =>
            new ImageProductSubSection
            {
                ProductId = productId, DisplayOrder = displayOrder, SensorName = sensorName, SectionName = sectionName,
                Sensor = IXTADOR.Shared.Services.Sensor.Pxs, HdProductId = hdProductId, Name = "product " + productId,
            };

    }

    /// <summary>Records the jobs the middlewares hand to the job manager.</summary>
    internal sealed class RecordingJobManager : IJobManager
    {
        public List<IJob> Jobs { get; } = new List<IJob>();
        public List<Guid> Cancelled { get; } = new List<Guid>();
        public bool ShouldReprioritize { get; set; }
        /// <summary>
        /// Locked so jobs added from scheduler or pool threads land safely in one list.
        /// </summary>
        public void AddJob(IJob job) { lock (Jobs) Jobs.Add(job); }
        public void CancelJobsById(IEnumerable<Guid> ids) => Cancelled.AddRange(ids);
    }

    /// <summary>Serves every image from memory with a fixed modified date and records each request.</summary>
    internal sealed class MemoryImageDownloader : IImageProductDownloader
    {
        /// <summary>
        /// One modified time for every served file, so tests can compare against it.
        /// </summary>
        public static readonly DateTime Modified = new DateTime(2024, 5, 6, 7, 8, 9);
        public List<string> Requests { get; } = new List<string>();

        public string HdUrl(string boxId, Sensor sensor, string productId) => $"hd/{boxId}/{productId}";
        public string NormalUrl(string boxId, Sensor sensor, string productId) => $"normal/{boxId}/{productId}";
        public string ThumbUrl(string boxId, Sensor sensor, string productId) => $"thumb/{boxId}/{productId}";
        public Task<IFile> GetThumbnail(ImageProductSubSection subSection, string boxId) => Serve(ThumbUrl(boxId, subSection.Sensor, subSection.ProductId));
        public Task<IFile> GetProduct(ImageProductSubSection subSection, string boxId) => Serve(NormalUrl(boxId, subSection.Sensor, subSection.ProductId));
        /// <summary>
        /// Uses HdProductId, so a subsection without one requests "hd/{boxId}/" with an empty last
        /// part.
        /// </summary>
        public Task<IFile> GetHdProduct(ImageProductSubSection subSection, string boxId) => Serve(HdUrl(boxId, subSection.Sensor, subSection.HdProductId));
        public Task<IFile> MosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken, DateTime? modifiedDate = null) =>
            Serve(MosaicPath(boreholeId, subSection));
        /// <summary>
        /// The "update/" prefix keeps an update request apart from a read of the same mosaic path
        /// in Requests.
        /// </summary>
        public Task UpdateMosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken = default) =>
            Serve("update/" + MosaicPath(boreholeId, subSection));
        public string MosaicPath(string boreholeId, ImageProductSubSection subSection) => $"mosaic/{boreholeId}/{subSection.UniqueId}";

        /// <summary>
        /// Records the path, then returns an already-completed task holding a new in-memory file.
        /// </summary>
        private Task<IFile> Serve(string path)
        {
            lock (Requests) Requests.Add(path);
            return Task.FromResult<IFile>(new MemoryFile(path));
        }

        private sealed class MemoryFile : IFile
        {
            private readonly string _path;
            public MemoryFile(string path) => _path = path;
            public DateTime? DateModified => Modified;
            /// <summary>
            /// Each read gives a new empty stream, and ReadAsString gives an empty string, so a
            /// file has a path and modified date but no content.
            /// </summary>
            public Task<Stream> ReadAsStream(CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public Task<string> ReadAsString(CancellationToken cancellationToken = default) => Task.FromResult("");
            public Task<string> Path(CancellationToken cancellationToken = default) => Task.FromResult(_path);
        }
    }
}
