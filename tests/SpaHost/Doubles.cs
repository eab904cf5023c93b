using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.AuditTrail;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services.Telemetries;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.MaskProductUploader;
using Mitatix.App.SPA.Host;

namespace Mitatix.Tests.SpaHost
{
    // Doubles of what the desktop shell hands the web host: the services that talk to the
    // micro-services, and the shell's command handler. Each records what it is given.

    /// <summary>A store whose state the test fills; dispatched messages are recorded, not reduced.</summary>
    internal sealed class StateStore : IStore<AppState>
    {
        /// <summary>
        /// Settable so that a test can put a NavigationState on it; Dispatch never changes it.
        /// </summary>
        public AppState State { get; set; } = new AppState();
        /// <summary>
        /// The GraphQL tests count the UpdateQualityAssurance messages that land here.
        /// </summary>
        public ConcurrentQueue<Message> Dispatched { get; } = new ConcurrentQueue<Message>();
        public void Dispatch(Message message) => Dispatched.Enqueue(message);
        /// <summary>
        /// Returns a do-nothing unsubscribe action and never calls stateChanged, so no change is
        /// ever pushed to subscribers.
        /// </summary>
        public Action Subscribe(Action<AppState> stateChanged) => () => { };
    }

    /// <summary>
    /// Reads its state through the shared StateStore, so the NavigationState a test sets on the
    /// store is what each command sees.
    /// </summary>
    internal sealed class CommandHandler : ICommandHandler
    {
        private readonly StateStore _store;
        public CommandHandler(StateStore store) => _store = store;
        /// <summary>
        /// Every message handed to the shell is kept here; ModuleTests expects it to stay empty
        /// when a command fails.
        /// </summary>
        public ConcurrentQueue<Message> Handled { get; } = new ConcurrentQueue<Message>();
        public AppState State => _store.State;
        public Task Handle(Message message)
        {
            Handled.Enqueue(message);
            return Task.CompletedTask;
        }
    }

    internal sealed class HierarchyReadModel : IImageMaskProductHierarchyReadModel
    {
        /// <summary>
        /// Null until a test sets it, and the same hierarchy is returned for every box.
        /// </summary>
        public BoxMaskProductHierarchy BoxMasks { get; set; }
        public CoreMaskProductHierarchy CoreMasks { get; set; }

        /// <summary>
        /// boxId and modifiedDate are ignored; each call wraps the current value with the current
        /// UTC time.
        /// </summary>
        public Task<Cachable<BoxMaskProductHierarchy>> GetBoxMaskProductHierarchy(string boxId, DateTime? modifiedDate = null) =>
            Task.FromResult(new Cachable<BoxMaskProductHierarchy>(DateTime.UtcNow, BoxMasks, true));

        public Task<Cachable<CoreMaskProductHierarchy>> GetCoreMaskProductHierarchy(string boxId, DateTime? modifiedDate = null) =>
            Task.FromResult(new Cachable<CoreMaskProductHierarchy>(DateTime.UtcNow, CoreMasks, true));
    }

    /// <summary>The online products: none unless the test puts one in.</summary>
    internal sealed class Downloader : IImageMaskProductDownloader
    {
        /// <summary>
        /// Keyed by the full product URL, such as "filemanagement/v1/" plus the route path, and
        /// matched exactly against metaData.Url.
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Products { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// When the URL is missing, the throw expression raises FileNotFoundException from the call
        /// itself rather than returning a faulted task; ModuleTests expects the host to answer 404
        /// in that case.
        /// </summary>
        public Task<IFile> GetProduct(ImageMaskProductMetaData metaData) =>
            Products.TryGetValue(metaData.Url, out var bytes)
                ? Task.FromResult<IFile>(new Mitatix.App.SPA.Host.Models.SpaFile(new MemoryStream(bytes), metaData.Url))
                : throw new FileNotFoundException(metaData.Url);
    }

    internal sealed class Uploader : IImageMaskProductUploader
    {
        /// <summary>
        /// Null unless the test sets it, and returned unchanged for every upload.
        /// </summary>
        public HttpResponseMessage Reply { get; set; }
        public ConcurrentQueue<Tuple<string, byte[], ProductMetaData>> Uploads { get; } = new ConcurrentQueue<Tuple<string, byte[], ProductMetaData>>();

        public async Task<HttpResponseMessage> SetProduct(string url, IFile product, ProductMetaData status, CancellationToken cancellationToken)
        {
            var stream = new MemoryStream();
            // The whole product stream is copied into memory, so the test can compare its bytes
            // after the request has finished.
            await (await product.ReadAsStream(cancellationToken)).CopyToAsync(stream);
            // Records the target URL, the product bytes and the review metadata in one entry.
            Uploads.Enqueue(Tuple.Create(url, stream.ToArray(), status));
            return Reply;
        }
    }

    /// <summary>Hands the image on as it is (the shell's converter re-encodes it).</summary>
    internal sealed class ImageConverter : IImageTypeConverter
    {
        /// <summary>
        /// Returns the same stream without converting it, so the bytes served back are exactly the
        /// bytes that were put, such as "edited mask".
        /// </summary>
        public Stream Convert(Stream image, ImageFormatBase format) => image;
    }

    internal sealed class LockRetriever : ILockRetriever
    {
        /// <summary>
        /// One lock shared by every box; GetMaskingLock ignores boxId.
        /// </summary>
        public BoxLockDouble Lock { get; } = new BoxLockDouble();
        public Task<IBoxLock> GetMaskingLock(string boxId) => Task.FromResult<IBoxLock>(Lock);

        /// <summary>
        /// The borehole and project locks are not used by these tests, so each of them throws.
        /// </summary>
        public Task<IBoreholeLock<ISegmentEditingLockData, SegmentEditingBoreholeLockDataSaveFormat>> GetSegmentEditingLock(string projectId, string boreholeId) => throw new NotSupportedException();
        public Task<IBoreholeLock<ISpectralClassificationLockData, SpectralClassificationBoreholeLockDataSaveFormat>> GetSpectralClassificationLock(string projectId, string boreholeId) => throw new NotSupportedException();
        public Task<IBoreholeLocksForProject<ISpectralClassificationLockData>> GetSpectralClassificationProjectLockData(string projectId) => throw new NotSupportedException();
        public Task<IProjectLock<IProjectMineralLockData, ProjectMineralLockDataSaveFormat>> GetProjectMineralLock(string projectId) => throw new NotSupportedException();
    }

    internal sealed class BoxLockDouble : IBoxLock, IBoxLockData
    {
        public string BoxId { get; set; }
        public DateTimeOffset LockExpireTime { get; set; }
        public string LockedBy { get; set; }
        /// <summary>
        /// True only while LockedBy is null; setting it, for example to "someone@else", makes the
        /// lock belong to another user.
        /// </summary>
        public bool IsMine => LockedBy == null;
        public string Message { get; set; }
        /// <summary>
        /// A public field rather than a property, because Interlocked.Increment needs it by ref.
        /// </summary>
        public int Releases;

        /// <summary>
        /// The double serves as its own lock data, so the values a test sets show up directly in
        /// the lock query.
        /// </summary>
        public Task<IBoxLockData> GetLockData(CancellationToken cancellationToken) => Task.FromResult<IBoxLockData>(this);

        public Task ReleaseLock(CancellationToken cancellationToken)
        {
            // Counts releases atomically; the override tests expect 0 or 1 here.
            Interlocked.Increment(ref Releases);
            return Task.CompletedTask;
        }
    }

    /// <summary>No QAQC metadata and no audit trail are known: both lookups fail.</summary>
    internal sealed class NoQuality : IQualityStore, IAuditTrailRetriever<BoxAuditTrail>
    {
        /// <summary>
        /// Every lookup throws HttpRequestException synchronously.
        /// </summary>
        public Task<IProjectQAQC> GetProjectQAQC(string projectId, CancellationToken cancellationToken) => throw new HttpRequestException();
        public Task<IBoreholeQAQC> GetBoreholeQAQC(string projectId, string boreholeId, CancellationToken cancellationToken) => throw new HttpRequestException();
        public Task<IBoxQAQC> GetBoxQAQC(string projectId, string boreholeId, string boxId, CancellationToken cancellationToken) => throw new HttpRequestException();
        public Task<BoxAuditTrail> GetAuditTrail(string id, CancellationToken cancellationToken) => throw new HttpRequestException();
    }

    internal sealed class ProductOverride : IProductOverride
    {
        /// <summary>
        /// Each entry holds the box, sensor, product id and override object of one call.
        /// </summary>
        public ConcurrentQueue<Tuple<string, Sensor, int, OverrideQaqcDataObject>> Overrides { get; } = new ConcurrentQueue<Tuple<string, Sensor, int, OverrideQaqcDataObject>>();

        public Task OverrideProduct(string boxId, Sensor sensor, int productId, OverrideQaqcDataObject overrideObject, CancellationToken cancellationToken)
        {
            Overrides.Enqueue(Tuple.Create(boxId, sensor, productId, overrideObject));
            return Task.CompletedTask;
        }
    }

    internal sealed class Telemetry : ITelemetricService
    {
        public ConcurrentQueue<Tuple<string, Dictionary<string, IComparable>>> Events { get; } = new ConcurrentQueue<Tuple<string, Dictionary<string, IComparable>>>();
        /// <summary>
        /// Only StartEvent records anything, and it stores the parameters dictionary it was handed,
        /// which may be null; the stop, error and scene calls are ignored.
        /// </summary>
        public void StartEvent(string eventName, Dictionary<string, IComparable> parameters = null) => Events.Enqueue(Tuple.Create(eventName, parameters));
        public void StopEvent(string eventName, Dictionary<string, IComparable> parameters = null) { }
        public void LogError(Exception exception, Dictionary<string, IComparable> parameters = null) { }
        public void StartScene(string sceneName, Dictionary<string, IComparable> parameters = null) { }
        public void StopScene(string sceneName, Dictionary<string, IComparable> parameters = null) { }
    }

    /// <summary>The stored spatial groups of every borehole: null (none stored) unless the test sets them.</summary>
    internal sealed class GroupStore : ISpatialGroupStore
    {
        /// <summary>
        /// Null by default, which stands for "none stored"; the same list is returned for every
        /// project and borehole.
        /// </summary>
        public List<SpatialGroupDto> Groups { get; set; }
        public Task<List<SpatialGroupDto>> GetGroupsAsync(string projectId, string boreholeId, CancellationToken cancellationToken) => Task.FromResult(Groups);
        /// <summary>
        /// Saving is never exercised, so it throws.
        /// </summary>
        public Task<List<SpatialGroupDto>> SaveGroupsAsync(string projectId, string boreholeId, IReadOnlyList<SpatialGroupDto> overrideSpatialGroups, CancellationToken cancellationToken) => throw new NotSupportedException();
    }
}
