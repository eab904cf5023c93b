/*
 * Runs the program's web host for tests against a shell built in memory. The constructor seeds the
 * shared StateStore with one project, borehole and box, registers two process-wide IoC singletons,
 * and builds the real resolvers, QAQC updater and auto-save over that store and a fresh temporary
 * folder. Only then does it create and start the Website with this object as its dependencies.
 * Tests call the host through Client, using Url or GraphQL, and inspect or set up the doubles
 * through their concrete properties. Dispose closes the client and the website, then removes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services.Telemetries;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.AutoSave;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mitatix.Tests.SpaHost
{
    /// <summary>
    /// The program's web host (Website) started on a free loopback port, with what the shell hands
    /// it: the real box, borehole and project resolvers and QAQC updater over a store whose state
    /// holds project SpaProject1 / borehole SpaHole1 / box SpaBox1, the real auto-save on a temporary folder, and
    /// doubles of the micro-service clients and the command handler.
    /// </summary>
    internal sealed class SpaHostSite : IWebsiteDependencies, IWebAppHostResolver, IDisposable
    {
        /// <summary>
        /// The same ids seed the store and build product sources in Product, so the paths a test
        /// requests match the seeded state.
        /// </summary>
        public const string ProjectId = "SpaProject1", BoreholeId = "SpaHole1", BoxId = "SpaBox1";

        /// <summary>
        /// The GUID's "N" format gives 32 hex digits with no hyphens, so each instance has its own
        /// auto-save folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "spahost-" + Guid.NewGuid().ToString("N"));
        private readonly Website _website;

        public SpaHostSite()
        {
            // Url resolves relative paths against Host; without the trailing slash, a relative
            // path would replace the last segment instead of being appended.
            Host = new Uri(Loopback.FreeUrl() + "/");

            // A borehole's state takes its class-mean library (unused here), and the QAQC update
            // action its quality store, from the program's IoC.
            Mvx.LazyConstructAndRegisterSingleton<IClassMeanLibraryRetriever>(() => new DefaultClassMeanLibraryRetriever(null, null));
            // These registrations go into Mvx's process-wide container, not into this instance.
            Mvx.LazyConstructAndRegisterSingleton<IQualityStore>(() => new NoQuality());
            // The store is filled before the resolvers and the website exist, so their first reads
            // see this project. Both permissions are on, and the box spans 10 to 12.5 with
            // Rotation 90.
            Store.State.Projects.ProjectsById[ProjectId] = new ProjectState
            {
                _id = ProjectId, Name = "Project One",
                PermissionSet = new ProjectPermissionSet { CanEditBoxMask = true, CanEditQAQCCoreMask = true },
                Boreholes = new Dictionary<string, BoreholeState>
                {
                    [BoreholeId] = new BoreholeState
                    {
                        _id = BoreholeId, ProjectId = ProjectId, Name = "Hole One", HasData = true,
                        Boxes = new Dictionary<string, BoxState>
                        {
                            [BoxId] = new BoxState { _id = BoxId, BoreholeId = BoreholeId, ProjectId = ProjectId, Name = "Box One", BoxStart = 10, BoxEnd = 12.5, Rotation = 90 }
                        }
                    }
                }
            };

            // The folder is created before MvxFileStore is given it as its root.
            Directory.CreateDirectory(_folder);
            var fileStore = new MvxFileStore(_folder);
            // The saver and loader share one file store, so what the host auto-saves is what it
            // loads back.
            ImageMaskProductSaver = new LocalStorageAutoSaveFileSaver(fileStore, new MvxMessengerHub(), Store);
            ImageMaskProductLoader = new LocalStorageAutoSaveFileLoader(fileStore);
            // The resolvers and the QAQC updater all share Store with the tests, so a change made
            // through the host is visible in Store.State.
            BoxResolver = new BoxResolver(Store);
            BoreholeResolver = new BoreholeResolver(Store);
            ProjectResolver = new ProjectResolver(Store);
            QaqcStateUpdateService = new QaqcStateUpdateService(Store);
            // One handler is exposed twice: through the interface the host sees and as the
            // concrete Commands that tests inspect.
            CommandHandler = Commands = new CommandHandler(Store);

            // The site is handed to the Website only after every dependency property above has
            // been assigned.
            _website = new Website(this);
            _website.Start();
        }

        public Uri Host { get; }
        public HttpClient Client { get; } = new HttpClient();
        public StateStore Store { get; } = new StateStore();
        public CommandHandler Commands { get; }
        public HierarchyReadModel Hierarchy { get; } = new HierarchyReadModel();
        public Downloader Online { get; } = new Downloader();
        public Uploader Uploads { get; } = new Uploader();
        public LockRetriever Locks { get; } = new LockRetriever();
        public ProductOverride Overrides { get; } = new ProductOverride();
        public Telemetry Telemetry { get; } = new Telemetry();
        public GroupStore Groups { get; } = new GroupStore();

        /// <summary>
        /// The site is its own IWebAppHostResolver.
        /// </summary>
        public IWebAppHostResolver WebAppHostResolver => this;
        /// <summary>
        /// These interface properties return the concrete doubles declared above, so a test that
        /// configures Hierarchy, Online, Uploads and so on changes what the host uses.
        /// </summary>
        public IImageMaskProductHierarchyReadModel ImageMaskProductHierarchyReadModel => Hierarchy;
        public IImageMaskProductDownloader ImageMaskProductDownloader => Online;
        public IImageMaskProductUploader ImageMaskProductUploader => Uploads;
        public IAutoSaveFileSaver ImageMaskProductSaver { get; }
        public IAutoSaveFileLoader ImageMaskProductLoader { get; }
        public IImageTypeConverter ImageTypeConverter { get; } = new ImageConverter();
        public ILockRetriever LockRetriever => Locks;
        public ICommandHandler CommandHandler { get; }
        public IBoxResolver BoxResolver { get; }
        public IBoreholeResolver BoreholeResolver { get; }
        public IProjectResolver ProjectResolver { get; }
        /// <summary>
        /// QualityStore, AuditTrailRetriever and the IoC-registered IQualityStore are three
        /// separate NoQuality objects.
        /// </summary>
        public IQualityStore QualityStore { get; } = new NoQuality();
        public IProductOverride ProductOverride => Overrides;
        public IAuditTrailRetriever<BoxAuditTrail> AuditTrailRetriever { get; } = new NoQuality();
        public ITelemetricService TelemetricService => Telemetry;
        public IQaqcStateUpdateService QaqcStateUpdateService { get; }
        public ISpatialGroupStore SensorGroupStore => Groups;

        /// <summary>A product as the hierarchy read model gives it: its metadata parsed from its source.</summary>
        public static IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject.ImageMaskProduct Product(int sensor, int productId, string name)
        {
            // For example, Product(10, 35, "RGB") gives the source
            // "filemanagement/v1/imageproduct/box/SpaBox1/sensor/10/product/35", and the metadata
            // is built from that same string.
            var source = $"filemanagement/v1/imageproduct/box/{BoxId}/sensor/{sensor}/product/{productId}";
            return new IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject.ImageMaskProduct
            {
                Source = source, DisplayName = name, MetaData = new ImageMaskProductMetaData(source, null)
            };
        }

        public string Url(string path) => new Uri(Host, path).AbsoluteUri;

        /// <summary>Posts a GraphQL request as the single-page app does; gives the status and the JSON answer.</summary>
        public async Task<Tuple<HttpStatusCode, JObject>> GraphQL(string query, object variables = null)
        {
            // Newtonsoft writes nulls by default, so a query without variables is sent with
            // "variables": null.
            var body = JsonConvert.SerializeObject(new { query, variables });
            var response = await Client.PostAsync(Url("GraphQL/"), new StringContent(body, Encoding.UTF8, "application/json"));
            // DateParseHandling.None keeps date-like strings as strings, so tests compare the
            // exact text the host sent.
            var answer = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync(),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            // PostAsync does not throw on error statuses, so failed answers come back with their
            // status, provided their body is JSON.
            return Tuple.Create(response.StatusCode, answer);
        }

        /// <summary>A multipart body whose parts are files (as the app sends blobs), by part name.</summary>
        public static MultipartFormDataContent Parts(params Tuple<string, string>[] parts)
        {
            var content = new MultipartFormDataContent();
            foreach (var part in parts)
            {
                // Item1 is the part name and Item2 its text as UTF-8, sent under the file name
                // "blob". For example, ("complete", "true") becomes a file part named complete.
                content.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(part.Item2)), part.Item1, "blob");
            }

            return content;
        }

        public void Dispose()
        {
            Client.Dispose();
            _website.Dispose();
            // Any IOException from deleting the folder is caught, so a file still held open does
            // not fail the test's teardown.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
