/*
 * Sets up the application at startup. It configures AutoMapper, fills the MvvmCross IoC container
 * by type-name scans over the IXTADOR.Shared.Services assembly and this assembly, then adds
 * explicit registrations, JSON converters and the start view model. Most registrations are lazy
 * singletons built on first resolve, so a factory may use a registration that appears later in the
 * method. The central object is the AppState store, which loads persisted state through the
 * persistence middleware, falls back to a fresh or error state, and wraps the state in a
 * middleware list and the captured UI dispatcher. IDispatcher resolves to that same store, and
 * network requests pass through a cache interceptor around the connectivity manager.
 */
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.FeaturePermissions;
using Mitatix.App.Common.Components.ProjectFinder;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.MIddlewares;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Middlewares;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Tasks.Share;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.Masking.MaskingLayers;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Middlewares;
using Mitatix.App.Common.Components.Search;
using Mitatix.App.Common.Components.Settings;
using Mitatix.App.Common.Components.Update;
using Mitatix.App.Common.Components.UserData;
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.General.JsonConverters;
using Mitatix.App.Common.General.Logging;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Redux.Middleware;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.Services.Report;
using Mitatix.App.Common.Services.Spectral;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Wpf.Telemetries;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Jwt;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.ClientResources;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.JobManager;
using IXTADOR.Shared.Services.JobManagerService;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Mineral;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.Network;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using AutoMapper;
using MvvmCross.Plugins.File;

namespace Mitatix.App.Common
{
    public class MitatixMvxApp : MvvmCross.Core.ViewModels.MvxApplication
    {
        /// <summary>
        /// Adds a condition to every member of the given map so that a destination member is
        /// written only when its source value differs from the current destination value. It
        /// returns the same expression, so it can wrap a CreateMap call directly.
        /// </summary>
        public static IMappingExpression<TSource, TDestination>
            MapOnlyIfChanged<TSource, TDestination>(
                IMappingExpression<TSource, TDestination> map)
        {
            map.ForAllMembers(source =>
            {
                source.Condition((sourceObject, destObject, sourceProperty, destProperty) =>
                {
                    // A null source maps only when the destination is non-null, so null clears an
                    // existing value and a null-to-null pair is skipped. For example, source null
                    // and destination "x" returns true, and the destination becomes null.
                    if (sourceProperty == null)
                    {
                        return destProperty != null;
                    }
                    // Equals is called on the boxed source value, so value types compare by value.
                    // A source of 5 against a destination of 5 is skipped, while 5 against 7 is
                    // copied.
                    return !sourceProperty.Equals(destProperty);
                });
            });
            return map;
        }

        public override void Initialize()
        {
            Mapper.Initialize((cfg) =>
            {
                // With missing type maps allowed, Mapper.Map calls for type pairs that have no
                // CreateMap still get a map created on demand. Only the Model to
                // UpdateServiceReduxComponent map gets the change-only condition.
                cfg.CreateMissingTypeMaps = true;
                MapOnlyIfChanged(cfg.CreateMap<Model, UpdateServiceReduxComponent>());
            });

            // The assembly is loaded by simple name before the scans. If it cannot be loaded,
            // Assembly.Load throws and Initialize stops before any registration is made.
            var assemblyToLoad = new AssemblyName("IXTADOR.Shared.Services");
            var ixtadorAssembly = Assembly.Load(assemblyToLoad);

            // Register All ReadModels
            CreatableTypes(ixtadorAssembly).EndingWith("ReadModel").AsInterfaces().RegisterAsLazySingleton();

            // Register All Services
            CreatableTypes(ixtadorAssembly).EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();

            // Register all WriteModels
            CreatableTypes(ixtadorAssembly).EndingWith("WriteModel").AsInterfaces().RegisterAsLazySingleton();

            // Register any local services
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            // Register Viewmodels
            CreatableTypes().EndingWith("ViewModel").AsTypes().RegisterAsDynamic();
            // The converters are added during Initialize, before any of the lazily registered
            // singletons below is first resolved.
            InitializeJsonParserSettings();

            // Specify lazy instantiated types here. The first time a registered service that depends on one of these is resolved, the dependency will be
            // resolved and available in memory for retrieval at any time thereafter.
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Dispatcher.CurrentDispatcher belongs to the thread that runs Initialize. Capturing
            // it in a local makes every resolve, and the AppState store, get that dispatcher
            // rather than the dispatcher of whatever thread first resolves it.
            Mvx.LazyConstructAndRegisterSingleton(() => dispatcher);
            // Each registration here is built on first resolve, with its constructor dependencies
            // taken from the container, and later resolves return that same instance. Where an
            // interface also matched one of the name scans above, this later registration decides
            // which implementation is used.
            Mvx.LazyConstructAndRegisterSingleton<IWebViewUnsupportedProducts, WebViewUnsupportedProductsRegister>();
            Mvx.LazyConstructAndRegisterSingleton<IHttpClient, AdaptiveHttpClient>();
            Mvx.LazyConstructAndRegisterSingleton<ITokenStore, PersistentTokenStore>();
            Mvx.LazyConstructAndRegisterSingleton<IAuthenticationContext, MicroServiceAuthenticator>();
            Mvx.LazyConstructAndRegisterSingleton<IDepthReportRetriever, CsvToDepthReportRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<ICsvReportRetriever, CsvReportRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<ISpectralOperation, SpectralOperation>();
            Mvx.LazyConstructAndRegisterSingleton<IMultiSomClassGroupRetriever, SpectralViewerData>();
            Mvx.LazyConstructAndRegisterSingleton<ISpectralFileRetriever, SpectralFileRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IDataStore, DiskDataStore>();
            Mvx.LazyConstructAndRegisterSingleton<IMessenger, Common.MvxMessages.MvxMessengerWrapper>();
            Mvx.LazyConstructAndRegisterSingleton<ISpectralLibrary, RemoteCsvSpectralLibrary>();
            Mvx.LazyConstructAndRegisterSingleton<IGlobalLibraryFileDownloader, CachingGlobalLibraryFileDownloader>();
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeGroupReadModel, MicroserviceBoreholeGroupReadWriteModel>();
            Mvx.LazyConstructAndRegisterSingleton<IBoreholeQAQCStateReadWriteModel, MicroServiceBoreholeQAQCStateReadWriteModel >();
            Mvx.LazyConstructAndRegisterSingleton<IFileGroupFileRetriever, MicroservicesFileGroupReadModel>();
            Mvx.LazyConstructAndRegisterSingleton<IFileRetriever, CachingAwsFileRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IResponseParser, JsonResponseParser>();
            Mvx.LazyConstructAndRegisterSingleton<IJobManager, DynamicJobManager>();
            Mvx.LazyConstructAndRegisterSingleton<IReportViewModelFactory, ReportViewModelFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IUpdateStaleFiles, FileUpdater>();
            Mvx.LazyConstructAndRegisterSingleton<IFileOfferer, RemoteAwsFileOfferer>();
            Mvx.LazyConstructAndRegisterSingleton<ILockRetriever, RemoteAwsLockRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IClassificationProductModel, MicroServiceClassificationProductModel>();
            Mvx.LazyConstructAndRegisterSingleton<IQualityStore, RemoteQualityStore>();
            Mvx.LazyConstructAndRegisterSingleton<IAuditTrailRetriever<BoxAuditTrail>, BoxAuditTrailRetriever>();
            Mvx.LazyConstructAndRegisterSingleton<IProductOverride, MicroserviceProductOverride>();
            Mvx.LazyConstructAndRegisterSingleton<IShareManager, DefaultShareManager>();
            Mvx.LazyConstructAndRegisterSingleton<IWebResources, MicroserviceWebResourcesReadModel>();
            Mvx.LazyConstructAndRegisterSingleton<IBoundaryDataProviderFactory, DefaultBoundaryDataProviderFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IMineralColorResolverFactory, MineralColorResolverFactory>();
            Mvx.LazyConstructAndRegisterSingleton<IJobManagerService, JobManagerService>();

            Mvx.LazyConstructAndRegisterSingleton<IMicroServiceOfferInterface, DefaultMicroServiceOfferInterface>();
            // ConnectivityManager gets its own new DefaultMicroServiceRequestInterface from
            // IocConstruct, not a registered instance, along with the shared messenger.
            Mvx.LazyConstructAndRegisterSingleton<IConnectivityWatcher>(() =>
                new ConnectivityManager(
                    Mvx.IocConstruct<DefaultMicroServiceRequestInterface>(),
                    Mvx.Resolve<IMessenger>()));

            // The cast requires the object registered as IConnectivityWatcher to also implement
            // IMicroServiceRequestInterface; otherwise the first resolve throws
            // InvalidCastException. The request chain is therefore the interceptor, then the
            // ConnectivityManager, then the default request interface.
            Mvx.LazyConstructAndRegisterSingleton<IMicroServiceRequestInterface>(() =>
                new ReadFromCacheAndClearRequestInterceptor(
                    (IMicroServiceRequestInterface)Mvx.Resolve<IConnectivityWatcher>(),
                    Mvx.Resolve<IDataStore>(),
                    Mvx.Resolve<IResponseParser>()));

            // The same constructor arguments are used for ILithologyExporter below. Each interface
            // gets its own ReportExporter instance, so state kept inside one is not seen by the
            // other.
            Mvx.LazyConstructAndRegisterSingleton<IReportExporter>(() =>
                new ReportExporter(
                    Mvx.Resolve<ICsvReportRetriever>(),
                    Mvx.Resolve<IMvxFileStore>(),
                    Mvx.Resolve<IEnvironment>(),
                    Mvx.Resolve<IPrintView>(),
                    Mvx.Resolve<IStore<AppState>>()));

            Mvx.LazyConstructAndRegisterSingleton<ILithologyExporter>(() =>
                new ReportExporter(
                    Mvx.Resolve<ICsvReportRetriever>(),
                    Mvx.Resolve<IMvxFileStore>(),
                    Mvx.Resolve<IEnvironment>(),
                    Mvx.Resolve<IPrintView>(),
                    Mvx.Resolve<IStore<AppState>>()));

            // The factory runs on the first resolve of the store, whether that is direct or
            // through IDispatcher. The persistence middleware it resolves is registered further
            // down, which works because nothing here is built until after Initialize returns.
            Mvx.LazyConstructAndRegisterSingleton<IStore<AppState>>(() =>
                {
                    var persistanceMiddleware = Mvx.Resolve<PersistanceMiddleware<AppState>>();
                    AppState storedState;
                    try
                    {
                        // GetState returning null is treated as nothing stored, so the store
                        // starts from a new AppState.
                        storedState = persistanceMiddleware.GetState() ?? new AppState();
                    }
                    catch (Exception e)
                    {
                        // A load failure is reported to analytics and the store starts from an
                        // AppState built from the exception, so resolving the store does not fail.
                        Mvx.Resolve<IExternalAnalytics>().TrackException(e, "AppState Load Failed");
                        storedState = new AppState(e);
                    }

                    // The middleware instances are created once and live as long as the store.
                    // persistanceMiddleware is the same instance that loaded the state.
                    // QueuedAsyncActionMiddleware gets Mvx.Resolve<TaskScheduler> as a delegate,
                    // so the scheduler is looked up whenever it calls it. BoxDisplayMiddleware
                    // gets the scheduler now, and its ICacher is deferred through Lazy until the
                    // first Value access.
                    var middlewares = new List<IMiddleware<AppState>>
                              {
                                  new AsyncMiddleware<AppState>("UserSignOut"),
                                  new QueuedAsyncActionMiddleware(Mvx.Resolve<TaskScheduler>),
                                  new BoxDisplayMiddleware(Mvx.Resolve<TaskScheduler>(),new Lazy<ICacher>(Mvx.Resolve<ICacher>)), 
                                  Mvx.IocConstruct<ProjectDataFetchingMiddleware>(), 
                                  new UpdateMiddleware(Mvx.Resolve<IUpdateService>()), 
                                  Mvx.IocConstruct<JobSchedulingMiddleware>(), 
                                  Mvx.IocConstruct<UserDataMiddleware>(), 
                                  Mvx.IocConstruct<FeaturePermissionMiddleware>(), 
                                  Mvx.IocConstruct<PreviewUserMiddleware>(), 
                                  new SearchMiddleware(), 
                                  new BoreholeRetrievingMiddleware(), 
                                  new LayerConfigurationMiddleware(), 
                                  new MaskingLayerConfigurationMiddleware(), 
                                  new DepthPointMiddleware(), 
                                  new SegmentDepthEditingMiddleware(), 
                                  new SpectralClassificationMiddleware(), 
                                  new DownloadMosaicImageMiddleware(Mvx.Resolve<IImageProductDownloader>()), 
                                  persistanceMiddleware, 
                                  Mvx.IocConstruct<DownloadBoreholeMiddleware>(), 
                                  Mvx.IocConstruct<DownloadVisibleLayersMiddleware>(), 
                                  new ProjectSpectralClassificationMiddleware(), 
                                  new ProjectAnnotationMiddleware(), 
                                  new ReportMiddleware(), 
                                  new WorkspaceLayerMiddleware(), 
                                  new PrefetchGlobalDataMiddleware(), 
                                  Mvx.IocConstruct<MyJobsMiddleware>(), 
                                  new FailureLoggingMiddleware() 
                              };
                    

                    // The store is built from the loaded or fallback state, with AppState.Reduce
                    // as the reducer, the resolved scheduler, the middleware list and the
                    // dispatcher captured at the start of Initialize.
                    return new Store<AppState>(storedState, AppState.Reduce, Mvx.Resolve<TaskScheduler>(), middlewares, dispatcher);
                });
            Mvx.LazyConstructAndRegisterSingleton<IStore<Model>>(() =>
                {
                    // Only the sign-out async middleware is attached to this store.
                    var middlewares = new List<IMiddleware<Model>>
                    {
                        new AsyncMiddleware<Model>("UserSignOut")
                    };
                    // This store starts from a default state and gets no dispatcher, unlike the
                    // AppState store.
                    return new Store<Model>(default(Model), Model.Reduce, Mvx.Resolve<TaskScheduler>(), middlewares, null);
                });

            // The method group conversion compiles only because IStore<AppState> is an
            // IDispatcher. Resolving IDispatcher returns the same AppState store singleton, so
            // actions sent through it go to that store.
            Mvx.LazyConstructAndRegisterSingleton<IDispatcher>(Mvx.Resolve<IStore<AppState>>);
            // The middleware is registered under its own concrete type, so the AppState store
            // factory resolves one shared instance.
            Mvx.LazyConstructAndRegisterSingleton<PersistanceMiddleware<AppState>, PersistanceMiddleware<AppState>>();
            // Image paths are rooted at the Mitatix folder in the native file store.
            Mvx.LazyConstructAndRegisterSingleton<IImagePathProvider>(() => new DefaultPathProvider(Mvx.Resolve<IMvxFileStore>().NativePath("Mitatix/"), Mvx.Resolve<IImageProductDownloader>(), Mvx.Resolve<IUpdateStaleFiles>(), Mvx.Resolve<IDispatcher>()));
            // IocConstruct is passed as the factory, so each exporter is built with constructor
            // injection on its first resolve and then kept as a singleton.
            Mvx.LazyConstructAndRegisterSingleton<IImageExporter>(Mvx.IocConstruct<ImageExporter>);
            Mvx.LazyConstructAndRegisterSingleton<ISpectralImageExporter>(Mvx.IocConstruct<SpectralImageExporter>);
            Mvx.LazyConstructAndRegisterSingleton<ISegmentExporter>(Mvx.IocConstruct<SegmentExporter>);
            Mvx.LazyConstructAndRegisterSingleton<IProjectStatisticsExporter>(Mvx.IocConstruct<ProjectStatisticsExporter>);
            Mvx.LazyConstructAndRegisterSingleton<ITelemetriesExporter>(Mvx.IocConstruct<TelemetriesExporter>);
            Mvx.LazyConstructAndRegisterSingleton<IExampleExporter>(Mvx.IocConstruct<ExampleExporter>);
            // RegisterType is not a singleton registration, so each resolve of these three
            // interfaces constructs a new instance.
            Mvx.RegisterType<IClassMeanLibraryRetriever, DefaultClassMeanLibraryRetriever>();
            Mvx.RegisterType<IClassNumberRetriever, DefaultClassNumberRetriever>();
            Mvx.RegisterType<IMultiSomClassGroupDataSource, LocalMultiSomDataSource>();
            // Sets the view model that the navigation service starts with. It is the same type
            // that receives the change-only map configured at the top of Initialize.
            RegisterNavigationServiceAppStart<UpdateServiceReduxComponent>();
        }

        /// <summary>
        /// Adds the same four converter types to both static settings objects, each with its own
        /// instance. Converters.Add appends to shared static lists, so the converters apply to
        /// every later use of those settings.
        /// </summary>
        private void InitializeJsonParserSettings()
        {
            JsonSerializerSettingOptions.JsonPersistorSettings.Converters.Add(new ReportConstructionJsonConverter());
            JsonSerializerSettingOptions.JsonPersistorSettings.Converters.Add(new ConstructedReportJsonConverter());
            JsonSerializerSettingOptions.JsonPersistorSettings.Converters.Add(new HaveColourJsonConverter());
            JsonSerializerSettingOptions.JsonPersistorSettings.Converters.Add(new CoreLogItemJsonConverter());

            JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters.Add(new ReportConstructionJsonConverter());
            JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters.Add(new ConstructedReportJsonConverter());
            JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters.Add(new HaveColourJsonConverter());
            JsonSerializerSettingOptions.JsonResponseDeserializeSettings.Converters.Add(new CoreLogItemJsonConverter());
        }
    }
}
