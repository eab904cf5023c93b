/*
 * RemoteQualityStore hands out handle objects for project, borehole or box QA/QC metadata, and
 * creating a handle makes no request. Each handle stores its relative path from QualityUrlResolver
 * and the shared request interface. Calling GetQAQCMetaData later issues the request and keeps the
 * latest result in a field. The project and borehole handles return a list of box metadata, while
 * the box handle returns a single item.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Quality
{
    internal class RemoteBoreholeQAQC : RemoteObject, IBoreholeQAQC
    {
        /// <summary>
        /// Overwritten on every call, so this holds only the most recently fetched list.
        /// </summary>
        private List<BoxQAQCMetaDataDto> _metaData;

        public RemoteBoreholeQAQC(string relativePath, IMicroServiceRequestInterface requestInterface) : base(relativePath, requestInterface)
        {
        }

        public async Task<List<BoxQAQCMetaDataDto>> GetQAQCMetaData(CancellationToken cancellationToken)
        {
            // Each call sends a fresh request; earlier results are replaced, never merged.
            _metaData = await GetRemoteObject<List<BoxQAQCMetaDataDto>>(cancellationToken);
            return _metaData;
        }
    }

    internal class RemoteBoxQAQC : RemoteObject, IBoxQAQC
    {
        private BoxQAQCMetaDataDto _metaData;

        public RemoteBoxQAQC(string relativePath, IMicroServiceRequestInterface requestInterface) : base(relativePath, requestInterface)
        {
        }

        public async Task<BoxQAQCMetaDataDto> GetQAQCMetaData(CancellationToken cancellationToken)
        {
            _metaData = await GetRemoteObject<BoxQAQCMetaDataDto>(cancellationToken);

            return _metaData;
        }
    }

    /// <summary>
    /// Binds one relative path to one request interface for the life of the instance. Subclasses
    /// pick the result type through GetRemoteObject.
    /// </summary>
    public abstract class RemoteObject
    {
        private readonly string _relativePath;
        private readonly IMicroServiceRequestInterface _requestInterface;

        public RemoteObject(string relativePath, IMicroServiceRequestInterface requestInterface)
        {
            _relativePath = relativePath;
            _requestInterface = requestInterface;
        }

        protected Task<TRemote> GetRemoteObject<TRemote>(CancellationToken cancellationToken)
        {
            // The stored path is passed unchanged, and the caller's TRemote decides the result
            // type.
            return _requestInterface.Request<TRemote>(_relativePath);
        }
    }

    public class RemoteProjectQAQC : RemoteObject, IProjectQAQC
    {
        private List<BoxQAQCMetaDataDto> _metaData;

        public RemoteProjectQAQC(string relativePath, IMicroServiceRequestInterface requestInterface) : base(relativePath, requestInterface)
        {
        }

        public async Task<List<BoxQAQCMetaDataDto>> GetQAQCMetaData(CancellationToken cancellationToken)
        {

            _metaData = await GetRemoteObject<List<BoxQAQCMetaDataDto>>(cancellationToken);
            return _metaData;
        }
    }

    public class RemoteQualityStore : IQualityStore
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public RemoteQualityStore(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Returns an already completed task, since building the handle involves no I/O.
        /// </summary>
        public Task<IProjectQAQC> GetProjectQAQC(string projectId, CancellationToken cancellationToken)
        {
            return Task.FromResult((IProjectQAQC)new RemoteProjectQAQC(QualityUrlResolver.GetProjectQAQCMetadatakUrl(projectId), _requestInterface));
        }

        public async Task<IBoreholeQAQC> GetBoreholeQAQC(string projectId, string boreholeId, CancellationToken cancellationToken)
        {
            var relativePath = QualityUrlResolver.GetBoreholeQAQCMetadatakUrl(projectId, boreholeId);
            return new RemoteBoreholeQAQC(relativePath, _requestInterface);
        }

        public async Task<IBoxQAQC> GetBoxQAQC(string projectId, string boreholeId, string boxId, CancellationToken cancellationToken)
        {
            var relativePath = QualityUrlResolver.GetBoxQAQCMetadatakUrl(projectId, boreholeId, boxId);
            return new RemoteBoxQAQC(relativePath, _requestInterface);
        }
    }
}
