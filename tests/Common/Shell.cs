/*
 * Builds the app's service container as the desktop shell does, so tests can resolve real app
 * services. The constructor makes a temp root for each instance and registers the file store and
 * doubles for devices and outside services. It resets AutoMapper, runs MitatixMvxApp.Initialize,
 * and then overrides the update lock the start registered. Mvx is a static container, so these
 * registrations are process-wide. The helpers put projects straight into the store's state, pump
 * the dispatcher until a condition holds, and find and read the disk cache's files. Dispose
 * deletes the root folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Wpf.Telemetries;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.Tests.Common
{
    /// <summary>
    /// What the desktop shell registered around <c>new MitatixMvxApp().Initialize()</c>, on a temp
    /// folder and this machine's loopback, with doubles for the devices and outside services.
    /// </summary>
    internal sealed class Shell : IDisposable
    {
        /// <summary>
        /// Each instance gets its own GUID-named folder. The constructor may replace it with a
        /// given folder.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "mitatix-common-" + Guid.NewGuid().ToString("N"));
        public MvxFileStore FileStore { get; }
        public AnalyticsDouble Analytics { get; } = new AnalyticsDouble();
        public UpdateServiceDouble Update { get; } = new UpdateServiceDouble();
        public TestEnvironment Environment { get; }
        public PrintViewDouble Print { get; } = new PrintViewDouble();
        public ErrorNotifierDouble Errors { get; } = new ErrorNotifierDouble();

        /// <summary>The shell's registrations, then the app's Initialize on this thread.</summary>
        public Shell(string dataFolder = null, string endpoint = "http://127.0.0.1:9")
        {
            // A given data folder becomes the root, and Dispose deletes it too.
            if (dataFolder != null) Root = dataFolder;
            Directory.CreateDirectory(Root);
            FileStore = new MvxFileStore(Root);
            // Exports go under the root, so Dispose removes them with everything else.
            Environment = new TestEnvironment(Path.Combine(Root, "Exports"));
            // Resets a static flag, which would otherwise carry over from an earlier shell in the
            // same process.
            JsonPersistor.ClearingCacheDoNotSave = false;

            Register<IMvxFileStore>(FileStore);
            // As the start does: each resolve gives a scheduler of its own that runs one task at a time.
            Mvx.RegisterType<TaskScheduler, OneAtATimeScheduler>();
            Register<IExternalAnalytics>(Analytics);
            Register<IUpdateService>(Update);
            Register<IEnvironment>(Environment);
            Register<IPrintView>(Print);
            Register<ICacher>(new Cacher());
            Register<ICredentialStore>(new Loopback.Credentials());
            Register<IErrorNotifier>(Errors);
            Register(new MicroServiceEndpoint(endpoint));
            Register<IMvxMessenger>(new MvxMessengerHub());
            Register<IMvxViewModelLoader>(new MvxViewModelLoader());
            // AutoMapper's static Mapper takes one Initialize a process; each shell is a new start.
            AutoMapper.Mapper.Reset();
            // Runs after every registration above, so whatever the app resolves while initializing
            // gets these instances.
            new MitatixMvxApp().Initialize();
            // The start registers UpdateLock, a named mutex held once per process, while a test
            // process starts many apps: each shell holds a lock of its own.
            Register<IUpdateLock>(new HeldUpdateLock());
        }

        /// <summary>
        /// Registers a singleton whose factory returns the given instance, so every resolve gets
        /// that same object.
        /// </summary>
        public static void Register<T>(T instance) where T : class => Mvx.LazyConstructAndRegisterSingleton(() => instance);

        /// <summary>
        /// Resolved on each access, not cached in the shell.
        /// </summary>
        public IStore<AppState> Store => Mvx.Resolve<IStore<AppState>>();

        /// <summary>A project holding one borehole, put straight into the store's state.</summary>
        public BoreholeState AddBorehole(string projectName, string boreholeName, string projectId = "p1", string boreholeId = "bh1")
        {
            // Writes into the state's dictionaries directly, not through a reducer. A project that
            // already exists keeps its name, and a borehole with the same id is replaced.
            var projects = Store.State.Projects.ProjectsById;
            if (!projects.TryGetValue(projectId, out var project))
                projects[projectId] = project = new ProjectState { _id = projectId, Name = projectName };
            // The borehole starts with an empty box dictionary, which tests fill in afterwards.
            var borehole = new BoreholeState { _id = boreholeId, Name = boreholeName, Boxes = new Dictionary<string, BoxState>() };
            project.Boreholes[boreholeId] = borehole;
            return borehole;
        }

        /// <summary>
        /// Runs this thread's dispatcher (the store's and the persistence timers') until the
        /// condition holds or the time is up; returns the condition.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, double seconds = 30)
        {
            // The deadline is wall-clock time. With the default of 30 seconds, the loop stops
            // after roughly 1500 rounds of pumping and 20 ms sleeps.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                // A Background-priority callback ends the frame. PushFrame therefore runs the
                // queued work of higher priority and then returns.
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                // Gives work on other threads time before the condition is checked again.
                Thread.Sleep(20);
            }
            // Checked again after the loop, so a timeout still reports the condition's final
            // state.
            return condition();
        }

        /// <summary>The file of the disk data store that holds the resource (DiskDataStore's naming).</summary>
        public string CacheFile(string resource)
        {
            // The file name is the SHA-1 hash of the resource's UTF-8 bytes in Base64, with '/'
            // turned into 'A' so it is a valid file name.
            var hash = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(resource));
            return Path.Combine(Root, "Mitatix", "Cache", Convert.ToBase64String(hash).Replace('/', 'A'));
        }

        /// <summary>What the disk data store holds for the resource; null while missing or being written.</summary>
        public string Saved(string resource)
        {
            // A missing file or folder, or a file still locked by a writer, throws an IOException
            // and reads as null.
            try { return File.ReadAllText(CacheFile(resource)); }
            catch (IOException) { return null; }
        }

        public void Dispose()
        {
            // Files that are still locked make the delete fail. That failure is ignored, and other
            // exception types propagate.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        internal sealed class AnalyticsDouble : IExternalAnalytics
        {
            /// <summary>
            /// Crashes and exceptions go into the same queue with their context, in the order they
            /// were reported.
            /// </summary>
            public ConcurrentQueue<Tuple<Exception, string>> Exceptions { get; } = new ConcurrentQueue<Tuple<Exception, string>>();
            public Task StartAsync() => Task.CompletedTask;
            public void TrackEvent(string eventType, Dictionary<string, string> attributes = null, Dictionary<string, double> metrics = null) { }
            public void TrackCrash(Exception exception, string context = null) => Exceptions.Enqueue(Tuple.Create(exception, context));
            public void TrackException(Exception exception, string context = null) => Exceptions.Enqueue(Tuple.Create(exception, context));
        }

        internal sealed class UpdateServiceDouble : IUpdateService
        {
            public bool Available { get; set; }
            /// <summary>
            /// Public fields, so the methods can increment them with Interlocked. They count the
            /// applies and the checks.
            /// </summary>
            public int Applied;
            public int Checks;
            public string ReleaseNotesUrl => null;
            /// <summary>
            /// Each check is counted. The answer is whatever Available is set to.
            /// </summary>
            public Task<bool> AreUpdatesAvailable() { Interlocked.Increment(ref Checks); return Task.FromResult(Available); }
            public Task<string> GetReleaseNotes() => Task.FromResult("notes");
            public Task<string> ApplyUpdate() { Interlocked.Increment(ref Applied); return Task.FromResult("2.0"); }
            public void CloseApplication() { }
        }

        internal sealed class TestEnvironment : IEnvironment
        {
            public TestEnvironment(string exportLocation) { ExportLocation = exportLocation; }
            /// <summary>
            /// Records the paths passed to Open, and nothing is launched.
            /// </summary>
            public List<string> Opened { get; } = new List<string>();
            public Dictionary<string, string> Resources { get; } = new Dictionary<string, string>();
            public string ApplicationName { get; set; } = "Mitatix";
            public string ApplicationVersion { get; set; } = "1.0";
            public HttpHeader UserAgent => new HttpHeader { Name = "User-Agent", Value = "Mitatix/1.0" };
            public string OffLineStorageRootPath { get; set; }
            public long OffLineStorageSizeOnDisk => 0;
            public string OriginalStorageRootPath => OffLineStorageRootPath;
            public string ExportLocation { get; set; }
            public FileMigrationInstruction FileMigration { get; set; }
            public bool FailedToLocateOfflineStorageRootPath { get; set; }
            public string InterimOffLineStorageRootPath { get; set; }
            public string UniqueId { get; set; } = "test";
            public void Open(string path) => Opened.Add(path);
            /// <summary>
            /// Creates the folder after turning backslashes into the native separator. It returns
            /// the path as it was given.
            /// </summary>
            public string ConfirmPathExists(string path) { Directory.CreateDirectory(Native(path)); return path; }
            public bool PathExists(string path) => Directory.Exists(Native(path));
            /// <summary>
            /// Throws KeyNotFoundException for a path that was not added to Resources.
            /// </summary>
            public string ReadResourceFile(string path) => Resources[path];
            public void Save() { }
            /// <summary>
            /// Members that tests don't exercise throw NotSupportedException.
            /// </summary>
            public void Restart() => throw new NotSupportedException();
            public void OpenBrowser(string url) => throw new NotSupportedException();
            public Task MigrateFiles(Action<double> p, Action<string> s, Action<string> d, Action<bool> m, Action<bool> g) => throw new NotSupportedException();
            public long GetTotalFileSizeOnDisk() => 0;
            public DataVolumeSymbolEnum GetDataVolumeSymbol(double dataRemaining) => throw new NotSupportedException();
            public void DeleteFolder(string path) => Directory.Delete(Native(path), true);
            public void RotateAndSave(string inputPath, string outputPath) => throw new NotSupportedException();
            public void RotateAndSave(string inputPath, string outputPath, int degrees) => throw new NotSupportedException();
            public string RotateToTemp(string inputPath, int degrees) => throw new NotSupportedException();
            public void DeleteFile(string path) => File.Delete(Native(path));
            private static string Native(string path) => path.Replace('\\', Path.DirectorySeparatorChar);
        }

        internal sealed class PrintViewDouble : IPrintView
        {
            public List<string> Legends { get; } = new List<string>();
            /// <summary>
            /// Print views export nothing and report false. Legends are only recorded by name.
            /// </summary>
            public bool ExportPrintView(object control, string exportLocation, string fileName) => false;
            public bool ExportMineralLegend(List<IMineralColour> legendItems, string exportLocation, string fileName)
            {
                Legends.Add(fileName);
                return true;
            }
        }

        /// <summary>Runs its tasks one at a time, in order, on the thread pool.</summary>
        internal sealed class OneAtATimeScheduler : TaskScheduler
        {
            /// <summary>
            /// Each instance has its own exclusive scheduler, which runs one task at a time on the
            /// default scheduler.
            /// </summary>
            private readonly TaskScheduler _lane = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            /// <summary>
            /// Each queued task is run by a wrapper task on the exclusive lane, so queued tasks run
            /// one after another.
            /// </summary>
            protected override void QueueTask(Task task) =>
                Task.Factory.StartNew(() => TryExecuteTask(task), CancellationToken.None, TaskCreationOptions.None, _lane);
            /// <summary>
            /// Tasks are never run inline on the caller's thread, so every task goes through the
            /// lane.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
            protected override IEnumerable<Task> GetScheduledTasks() => new Task[0];
        }

        private sealed class HeldUpdateLock : IUpdateLock
        {
            /// <summary>
            /// Always reports the lock as held. Disposing it releases nothing.
            /// </summary>
            public bool IsLockAcquired => true;
            public void Dispose() { }
        }

        private sealed class Cacher : ICacher
        {
            public void ClearCache() { }
            public void ClearHdCache() { }
            /// <summary>
            /// Caches nothing and reports false for every item.
            /// </summary>
            public bool CacheItem(string boxId, string productId, BoxProduct boxProduct) => false;
            public bool CacheHdItem(string boxId, string productId, BoxProduct boxProduct) => false;
        }

        internal sealed class ErrorNotifierDouble : IErrorNotifier
        {
            public List<string> Errors { get; } = new List<string>();
            /// <summary>
            /// The title is dropped, and only the message is recorded.
            /// </summary>
            public void ShowError(string message, string title) => Errors.Add(message);
        }
    }
}
