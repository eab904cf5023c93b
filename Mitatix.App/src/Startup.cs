/*
 * Builds the whole dependency container in one pass before any view model exists: MvvmCross's own
 * services first, then the platform services, which capture the settings, the launch link and the
 * stop action, then the parts' concrete classes, and only then the app object and its start. Most
 * registrations are lazy singletons, so each factory runs at its first resolve, not where it is
 * written. One MachineEnvironment instance is captured by several factories, so the file store
 * root, the update service and IEnvironment resolvers all share it. The presenter handed back is
 * the same instance MvvmCross shows through.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Clipboard;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Telemetries;
using Mitatix.App.Common;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.Components.Masking;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host;
using Mitatix.App.Wpf.Telemetries;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App
{
    /// <summary>
    /// What the desktop shell did before its window opened: sets MvvmCross up, registers the
    /// services that no part creates, initializes MitatixMvxApp and runs its app start. Runs on the
    /// main thread, whose dispatcher becomes the program's main-thread dispatcher and the thread's
    /// synchronization context.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// Returns the presenter, which has printed and recorded each view model shown so far.
        /// <paramref name="launchUrl"/> is the link the program was launched with (or null);
        /// <paramref name="stop"/> ends the program.
        /// </summary>
        public static MvxViewPresenter Run(StartSettings settings, string launchUrl, Action stop)
        {
            // Already a full path, since StartSettings.From resolves it, so the log and clipboard
            // files below stay in one place whatever the working directory.
            var dataFolder = settings.DataFolder;
            // The folder of this assembly; the registration program is looked for here, not in the
            // data folder.
            var programFolder = Path.GetDirectoryName(typeof(Startup).Assembly.Location);

            // Installed before anything is registered or resolved, so code that later captures the
            // current context on this thread gets this one.
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(Dispatcher.CurrentDispatcher));

            // MvvmCross itself.
            Mvx.LazyConstructAndRegisterSingleton<IMvxTrace, MvxTrace>();
            Mvx.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            // Created here, on the current thread's dispatcher, rather than inside the factory: a
            // lazy factory could first run on another thread and pick up that thread's dispatcher.
            var mainThreadDispatcher = new MvxMainThreadDispatcher(Dispatcher.CurrentDispatcher);
            Mvx.LazyConstructAndRegisterSingleton<IMvxMainThreadDispatcher>(() => mainThreadDispatcher);
            Mvx.LazyConstructAndRegisterSingleton<IMvxViewModelLoader, MvxViewModelLoader>();
            // One instance both registered and returned, so the caller reads the record of the
            // very presenter that navigation uses.
            var presenter = new ShellPresenter();
            Mvx.LazyConstructAndRegisterSingleton<MvxViewPresenter>(() => presenter);
            Mvx.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();

            // What the shell registered and no part creates.
            var environment = new MachineEnvironment(dataFolder, stop);
            Mvx.LazyConstructAndRegisterSingleton<IEnvironment>(() => environment);
            // The fallback to the interim root is decided once, here; a later change in the
            // environment does not move the file store.
            var storageRoot = environment.FailedToLocateOfflineStorageRootPath ? environment.InterimOffLineStorageRootPath : environment.OffLineStorageRootPath;
            Mvx.LazyConstructAndRegisterSingleton<IMvxFileStore>(() => new MvxFileStore(storageRoot));
            Mvx.LazyConstructAndRegisterSingleton(() => new MicroServiceEndpoint(settings.MicroServiceEndpoint));
            // A static field set at once rather than at a resolve.
            S3GlobalLibraryFileDownloader.PathToStaticFiles = settings.SpectralLibraryUrl;
            // Each resolve gives a scheduler of its own that runs one task at a time.
            Mvx.RegisterType<TaskScheduler>(() => new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);
            Mvx.LazyConstructAndRegisterSingleton<IPrintView, FilePrintView>();
            Mvx.LazyConstructAndRegisterSingleton<IExternalAnalytics>(() => new LocalExternalAnalytics(Path.Combine(dataFolder, "analytics.log")));
            Mvx.LazyConstructAndRegisterSingleton<ITelemetricService>(() => new LocalTelemetricService(Path.Combine(dataFolder, "telemetry.log")));
            // stop is passed as the close action, so CloseApplication ends the program through the
            // same action the caller gave Run.
            Mvx.LazyConstructAndRegisterSingleton<IUpdateService>(() => new SettingsUpdateService(environment, settings.UpdateVersion, settings.ReleaseNotesUrl, stop));
            Mvx.LazyConstructAndRegisterSingleton<IClipboardService>(() => new FileClipboardService(Path.Combine(dataFolder, "clipboard.txt")));
            Mvx.LazyConstructAndRegisterSingleton<ICacher, ImageCacher>();
            // IHaveHdImage is the very ImageCacher instance registered under ICacher; the cast
            // throws if ICacher is ever registered with a class that does not implement
            // IHaveHdImage.
            Mvx.LazyConstructAndRegisterSingleton<IHaveHdImage>(() => (IHaveHdImage)Mvx.Resolve<ICacher>());
            Mvx.LazyConstructAndRegisterSingleton<ICredentialStore, CredentialStore>();
            // new Uri throws when the WebAppHost setting is missing or not an absolute address;
            // being lazy, that happens at the first resolve, not here.
            Mvx.LazyConstructAndRegisterSingleton<IWebAppHostResolver>(() => new WebAppHostResolver(new Uri(settings.WebAppHost)));
            // launchUrl is null when the program was not started from a link; IDispatcher is
            // resolved only when this service is first resolved, so it must be registered by then.
            Mvx.LazyConstructAndRegisterSingleton<IApplicationLaunchService>(() => new ApplicationLaunchService(launchUrl, Mvx.Resolve<IDispatcher>()));
            // The assembly's own location is handed on as the program the URL scheme should open;
            // UrlLaunchRegistrationService rewrites its slashes to "\".
            Mvx.LazyConstructAndRegisterSingleton<IUrlLaunchRegistrationService>(() => new UrlLaunchRegistrationService(
                Path.Combine(programFolder, "Mitatix.App.Registration.exe"), typeof(Startup).Assembly.Location));
            Mvx.LazyConstructAndRegisterSingleton<IImageTypeConverter, ImageTypeConverter>();
            Mvx.LazyConstructAndRegisterSingleton<ICommandHandler, CommandHandler>();
            Mvx.LazyConstructAndRegisterSingleton<IImageFileHandler, ImageFileHandler>();
            Mvx.LazyConstructAndRegisterSingleton<IErrorNotifier, ConsoleErrorNotifier>();
            Mvx.LazyConstructAndRegisterSingleton<ICoreMaskImageService, CoreMaskImageService>();
            // Classes of the parts that their callers resolve but nothing registers.
            Mvx.LazyConstructAndRegisterSingleton<IUpdateLock, UpdateLock>();
            Mvx.LazyConstructAndRegisterSingleton<IAutoSaveFileSaver, LocalStorageAutoSaveFileSaver>();
            Mvx.LazyConstructAndRegisterSingleton<IAutoSaveFileLoader, LocalStorageAutoSaveFileLoader>();
            Mvx.LazyConstructAndRegisterSingleton<IAutoSaveFolderDeleter, LocalStorageAutoSaveFolderDeleter>();
            Mvx.LazyConstructAndRegisterSingleton<IImageMaskProductUploader, ImageMaskProductUploader>();
            Mvx.LazyConstructAndRegisterSingleton<IImageMaskProductDownloader, MicroserviceImageMaskProductDownloader>();
            Mvx.LazyConstructAndRegisterSingleton<IBoxResolver, BoxResolver>();
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeResolver, BoreholeResolver>();
            Mvx.LazyConstructAndRegisterSingleton<IProjectResolver, ProjectResolver>();
            Mvx.LazyConstructAndRegisterSingleton<ISpatialGroupStore, SpatialGroupStore>();
            // IImageProductDownloader and IImageProductHierarchyReadModel: MitatixMvxApp's ReadModel
            // scan registers MicroserviceImageProductHierarchyReadModel under both.

            new MitatixMvxApp().Initialize();
            // Must follow Initialize, whose registrations it resolves; the first view model it
            // shows goes through the presenter registered above.
            Mvx.Resolve<IMvxAppStart>().Start();
            // Navigation after this point keeps adding to the same presenter's record.
            return presenter;
        }
    }
}
