/*
 * Configures the Nancy web host. It maps the site root to the wwwroot static folder and fills the
 * application container with instances read from the host-supplied IWebsiteDependencies object,
 * plus the GraphQL schema, executer, field resolvers and a template service. On each request it
 * attaches a response hook that adds cross-origin headers. The constructor must receive the
 * dependencies before Nancy builds the container, because every host-service registration reads
 * one of that object's properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Types;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.SPA.Host.Modules.GraphQLModules;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;
using Mitatix.App.SPA.Host.Services;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.TinyIoc;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.Telemetries;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.SpatialGroups;

namespace Mitatix.App.SPA.Host.Bootstrappers
{
    /// <summary>
    /// Nancy bootstrapper that serves the single-page app from wwwroot, registers the host-supplied
    /// services and GraphQL resolvers, and adds cross-origin headers to responses for its own origin.
    /// </summary>
    public class MitaTixBootstrapper : DefaultNancyBootstrapper
    {
        /// <summary>
        /// Each property of this object is registered below as the single instance behind one
        /// service interface.
        /// </summary>
        private readonly IWebsiteDependencies _websiteDependencies;

        public MitaTixBootstrapper(IWebsiteDependencies websiteDependencies)
        {
            _websiteDependencies = websiteDependencies;
        }

        protected override void ConfigureConventions(NancyConventions conventions)
        {
            base.ConfigureConventions(conventions);
            // Maps requests under the root path to files in the wwwroot folder of the application
            // root, so the single-page app's assets are served as static content.
            conventions.StaticContentsConventions.AddDirectory("/", "/wwwroot/");
        }

        protected override void ConfigureApplicationContainer(
            TinyIoCContainer container)
        {
            // Base registrations run first. A later Register for the same interface replaces the
            // earlier one, so the host-supplied instances below take precedence over any
            // auto-registered implementation of those interfaces.
            base.ConfigureApplicationContainer(container);
            // An instance registration hands out that same object on every resolution, so these
            // services are shared across all requests.
            container.Register<IImageMaskProductHierarchyReadModel>(_websiteDependencies.ImageMaskProductHierarchyReadModel);
            container.Register<IWebAppHostResolver>(_websiteDependencies.WebAppHostResolver);
            container.Register<IImageMaskProductDownloader>(_websiteDependencies.ImageMaskProductDownloader);
            container.Register<IImageMaskProductUploader>(_websiteDependencies.ImageMaskProductUploader);
            container.Register<IAutoSaveFileSaver>(_websiteDependencies.ImageMaskProductSaver);
            container.Register<IAutoSaveFileLoader>(_websiteDependencies.ImageMaskProductLoader);
            container.Register<IImageTypeConverter>(_websiteDependencies.ImageTypeConverter);
            container.Register<ILockRetriever>(_websiteDependencies.LockRetriever);
            container.Register<ICommandHandler>(_websiteDependencies.CommandHandler);
            container.Register<IBoxResolver>(_websiteDependencies.BoxResolver);
            container.Register<IBoreholeResolver>(_websiteDependencies.BoreholeResolver);
            container.Register<IProjectResolver>(_websiteDependencies.ProjectResolver);
            container.Register<IQualityStore>(_websiteDependencies.QualityStore);
            container.Register<IProductOverride>(_websiteDependencies.ProductOverride);
            container.Register<IAuditTrailRetriever<BoxAuditTrail>>(_websiteDependencies.AuditTrailRetriever);
            container.Register<ITelemetricService>(_websiteDependencies.TelemetricService);
            container.Register<IQaqcStateUpdateService>(_websiteDependencies.QaqcStateUpdateService);
            container.Register<ISpatialGroupStore>(_websiteDependencies.SensorGroupStore);

            container.Register<ISchema, MitaTixSchema>();
            // One executer instance is shared by everything that resolves IDocumentExecuter.
            container.Register<IDocumentExecuter>(new DocumentExecuter());
            // Root-level fields such as the box and the command list hang off MitaTixRoot,
            // while lock, transform, sensors and permissions resolve beneath a Box.
            container.Register<IResolver<ResolveFieldContext<MitaTixRoot>, Task<Box>>, Modules.GraphQLModules.Resolvers.BoxResolver>();
            // Resolvers are keyed by the closed generic of parent context and result type. Asking
            // for a Box-parented Lock resolver yields LockResolver, and a second registration with
            // the same pair would replace the first.
            container.Register<IResolver<ResolveFieldContext<Box>, Task<Lock>>, LockResolver>();
            container.Register<IResolver<ResolveFieldContext<MitaTixRoot>, Task<IEnumerable<Command>>>, CommandResolver>();
            container.Register<IResolver<ResolveFieldContext<Box>, Task<Transform>>, TransformResolver>();
            container.Register<IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<OverrideOutput>>, OverrideResolver>();
            container.Register<IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<SaveTemplateOutput>>, SaveTemplateResolver>();
            container.Register<IResolver<ResolveFieldContext<Box>, Task<IEnumerable<Sensor>>>, SensorArrayResolver>();
            container.Register<IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<LogEventOutput>>, LogTelemetricEventResolver>();
            container.Register<IResolver<ResolveFieldContext<Box>, Task<ProjectPermissions>>, ProjectPermissionsResolver>();
            container.Register<IResolver<ResolveFieldContext<MitaTixRoot>, Task<IReadOnlyList<SensorGroup>>>, SensorGroupsResolver>();

            container.Register<ITemplateService<BoxMaskTemplate>, BoxMaskTemplateService>();
            // The wrapper is constructed around this same container and registered as a single
            // instance.
            container.Register<DependencyResolver>(new DependencyResolver(container));
        }

        /// <summary>
        /// Runs once per request. The hook is added to that request's pipelines and runs after the
        /// route has produced its response.
        /// </summary>
        protected override void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
            pipelines.AfterRequest.AddItemToEndOfPipeline((ctx) =>
            {
                // Allows calls from the server's own origin with POST, GET and PUT; other methods
                // are not listed in the allowed set.
                var origin = ctx.Request.Headers["Origin"].FirstOrDefault();
                // A missing Origin header gives null, so no headers are added. Trailing slashes
                // and letter case are ignored: an Origin that differs from the site base only by a
                // final "/" or by capitalisation still matches, while a different scheme, host or
                // port does not.
                if (origin != null && string.Equals(origin.TrimEnd('/'), ctx.Request.Url.SiteBase.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    // The request's own Origin value is echoed back instead of a wildcard, and
                    // only after it has matched the site base.
                    ctx.Response.WithHeader("Access-Control-Allow-Origin", origin)
                        .WithHeader("Access-Control-Allow-Methods", "POST,GET,PUT")
                        .WithHeader("Access-Control-Allow-Headers", "Accept, Origin, Content-type");
                }
            });
        }
    }
}
