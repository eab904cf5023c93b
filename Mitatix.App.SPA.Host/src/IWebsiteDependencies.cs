/*
 * Declares the services that the hosting process must hand to the bootstrapper. Each getter is
 * read while the application container is built, and its value is registered as the single
 * instance for the matching interface. A service added here also needs a registration in the
 * bootstrapper before the container can hand it out.
 */
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host.Services;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.Common.Services.AutoSave;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.Telemetries;
using IXTADOR.Shared.Services.SpatialGroups;

namespace Mitatix.App.SPA.Host
{
    public interface IWebsiteDependencies
    {
        IWebAppHostResolver WebAppHostResolver { get; }
        IImageMaskProductHierarchyReadModel ImageMaskProductHierarchyReadModel { get; }
        IImageMaskProductDownloader ImageMaskProductDownloader { get; }
        IImageMaskProductUploader ImageMaskProductUploader { get; }
        /// <summary>
        /// The auto-save saver and loader have image-mask-product property names but are registered
        /// under their auto-save interfaces.
        /// </summary>
        IAutoSaveFileSaver ImageMaskProductSaver { get; }
        IAutoSaveFileLoader ImageMaskProductLoader { get; }
        IImageTypeConverter ImageTypeConverter { get; }
        ILockRetriever LockRetriever { get; }
        ICommandHandler CommandHandler { get; }
        IBoxResolver BoxResolver { get; }
        IBoreholeResolver BoreholeResolver { get; }
        IProjectResolver ProjectResolver { get; }
        IQualityStore QualityStore { get; }
        IProductOverride ProductOverride { get; }
        IAuditTrailRetriever<BoxAuditTrail> AuditTrailRetriever { get; }
        ITelemetricService TelemetricService { get; }
        IQaqcStateUpdateService QaqcStateUpdateService { get; }
        /// <summary>
        /// Registered in the container as ISpatialGroupStore, which is the type consumers resolve.
        /// </summary>
        ISpatialGroupStore SensorGroupStore { get; }
    }
}
