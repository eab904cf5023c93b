/*
 * Gathers the services the web host needs into one object by resolving each from the MvvmCross
 * container in the constructor and exposing it through a getter-only property. All instances are
 * fixed at construction, so the object has to be built after Startup.Run has registered its
 * services and MitatixMvxApp has been initialized; a type with no registration fails the
 * constructor.
 */
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services.Telemetries;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host;
using MvvmCross.Platform;

namespace Mitatix.App
{
    /// <summary>
    /// The web host's dependencies, resolved from the program's container.
    /// </summary>
    public class WebsiteDependencies : IWebsiteDependencies
    {
        /// <summary>
        /// A lazy singleton that nothing asked for earlier has its factory run here, so setting
        /// errors such as an unreadable WebAppHost surface when this object is built.
        /// </summary>
        public WebsiteDependencies()
        {
            WebAppHostResolver = Mvx.Resolve<IWebAppHostResolver>();
            ImageMaskProductHierarchyReadModel = Mvx.Resolve<IImageMaskProductHierarchyReadModel>();
            ImageMaskProductDownloader = Mvx.Resolve<IImageMaskProductDownloader>();
            ImageMaskProductUploader = Mvx.Resolve<IImageMaskProductUploader>();
            // The saver and loader are the auto-save singletons, so the web host shares their
            // state with every other part that resolves them.
            ImageMaskProductSaver = Mvx.Resolve<IAutoSaveFileSaver>();
            ImageMaskProductLoader = Mvx.Resolve<IAutoSaveFileLoader>();
            ImageTypeConverter = Mvx.Resolve<IImageTypeConverter>();
            LockRetriever = Mvx.Resolve<ILockRetriever>();
            CommandHandler = Mvx.Resolve<ICommandHandler>();
            BoxResolver = Mvx.Resolve<IBoxResolver>();
            BoreholeResolver = Mvx.Resolve<IBoreholeResolver>();
            ProjectResolver = Mvx.Resolve<IProjectResolver>();
            QualityStore = Mvx.Resolve<IQualityStore>();
            ProductOverride = Mvx.Resolve<IProductOverride>();
            // Resolved under the closed generic type with BoxAuditTrail, so only a registration
            // for that exact type satisfies it.
            AuditTrailRetriever = Mvx.Resolve<IAuditTrailRetriever<BoxAuditTrail>>();
            TelemetricService = Mvx.Resolve<ITelemetricService>();
            QaqcStateUpdateService = Mvx.Resolve<IQaqcStateUpdateService>();
            // Exposed as SensorGroupStore, but it is the spatial group store registered under
            // ISpatialGroupStore.
            SensorGroupStore = Mvx.Resolve<ISpatialGroupStore>();
        }

        /// <summary>
        /// Getter-only, so each property keeps the instance resolved at construction even if a
        /// registration is replaced later.
        /// </summary>
        public IWebAppHostResolver WebAppHostResolver { get; }
        public IImageMaskProductHierarchyReadModel ImageMaskProductHierarchyReadModel { get; }
        public IImageMaskProductDownloader ImageMaskProductDownloader { get; }
        public IImageMaskProductUploader ImageMaskProductUploader { get; }
        public IAutoSaveFileSaver ImageMaskProductSaver { get; }
        public IAutoSaveFileLoader ImageMaskProductLoader { get; }
        public IImageTypeConverter ImageTypeConverter { get; }
        public ILockRetriever LockRetriever { get; }
        public ICommandHandler CommandHandler { get; }
        public IBoxResolver BoxResolver { get; }
        public IBoreholeResolver BoreholeResolver { get; }
        public IProjectResolver ProjectResolver { get; }
        public IQualityStore QualityStore { get; }
        public IProductOverride ProductOverride { get; }
        public IAuditTrailRetriever<BoxAuditTrail> AuditTrailRetriever { get; }
        public ITelemetricService TelemetricService { get; }
        public IQaqcStateUpdateService QaqcStateUpdateService { get; }
        public ISpatialGroupStore SensorGroupStore { get; }
    }
}
