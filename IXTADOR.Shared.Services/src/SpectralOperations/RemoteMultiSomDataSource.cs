using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;

namespace IXTADOR.Shared.Services.SpectralOperations
{
     /// <summary>
     /// Class RemoteMultiSomDataSource.
     /// Implements the <see cref="IXTADOR.Shared.Services.SpectralOperations.IMultiSomClassGroupDataSource" />
     /// </summary>
     /// <seealso cref="IXTADOR.Shared.Services.SpectralOperations.IMultiSomClassGroupDataSource" />
    public class RemoteMultiSomDataSource : IMultiSomClassGroupDataSource
    {
        /// <summary>
        /// The spectral operations
        /// </summary>
        private readonly ISpectralOperation _spectralOperations;
        /// <summary>
        /// The spectral file retriever
        /// </summary>
        private readonly ISpectralFileRetriever _spectralFileRetriever;
        /// <summary>
        /// The previous state
        /// </summary>
        private MultiSomClassGroup _previousState;
        /// <summary>
        /// The box of the previous state
        /// </summary>
        private string _previousBoxId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteMultiSomDataSource"/> class.
        /// </summary>
        /// <param name="spectralOperations">The spectral operations.</param>
        /// <param name="spectralFileRetriever">The spectral file retriever.</param>
        public RemoteMultiSomDataSource(ISpectralOperation spectralOperations, ISpectralFileRetriever spectralFileRetriever)
        {
            _spectralOperations = spectralOperations;
            _spectralFileRetriever = spectralFileRetriever;
        }

        /// <summary>
        /// Gets a value indicating whether this instance has data.
        /// </summary>
        /// <value><c>true</c> if this instance has data; otherwise, <c>false</c>.</value>
        public bool HasData { get; private set; }
        /// <summary>
        /// Gets the som header.
        /// </summary>
        /// <value>The som header.</value>
        public ENVIHeaderInformation SomHeader { get; private set; }
        /// <summary>
        /// Gets the som data.
        /// </summary>
        /// <value>The som data.</value>
        public Stream SomData { get; private set; }
        /// <summary>
        /// Gets the library header.
        /// </summary>
        /// <value>The library header.</value>
        public ENVIHeaderInformation LibraryHeader { get; private set; }
        /// <summary>
        /// Gets the library data.
        /// </summary>
        /// <value>The library data.</value>
        public Stream LibraryData { get; private set; }

        /// <summary>
        /// Loads the specified box identifier.
        /// </summary>
        /// <param name="boxId">The box identifier.</param>
        /// <param name="classGroup">The class group.</param>
        /// <returns>Task&lt;System.Nullable&lt;System.Boolean&gt;&gt;.</returns>
        public async Task<bool?> Load(string boxId, MultiSomClassGroup classGroup)
        {
            // A change of box or group clears every cached header and stream first, so data from
            // the earlier box or group never survives into the new one.
            if (_previousState != classGroup || _previousBoxId != boxId)
            {
                HasData = false;

                SomHeader = null;
                SomData = null;

                LibraryData = null;
                LibraryHeader = null;

                // Recorded before the null check, so a null group also drops the cache, and the
                // next real group reloads.
                _previousState = classGroup;
                _previousBoxId = boxId;
            }

            if (classGroup == null)
            {
                return false;
            }
            // Repeat calls for the same box and group return the cached results without touching
            // remote storage.
            if (HasData)
            {
                return true;
            }

            // get headers and convert to ENVIHeaderInformation
            var file = await _spectralFileRetriever.SomHeader(boxId, classGroup);
            // The header is parsed inside the using block, because the remote stream is disposed
            // as soon as it ends.
            using (var stream = await file.ReadAsStream(CancellationToken.None)) SomHeader = _spectralOperations.ProcessHeaderStream(stream);

            file = await _spectralFileRetriever.LibraryHeader(boxId, classGroup);
            using (var stream = await file.ReadAsStream(CancellationToken.None)) LibraryHeader = _spectralOperations.ProcessHeaderStream(stream);

            file = await _spectralFileRetriever.SomData(boxId, classGroup);
            using (var stream = await file.ReadAsStream(CancellationToken.None))
            {
                // The bytes are copied into memory so the data outlives the disposed remote
                // stream, and the position is set back to the start for its readers.
                SomData = new MemoryStream();
                stream.CopyTo(SomData);
                SomData.Position = 0;
            }

            // Steps run one after another; if any retrieval throws, the properties set earlier
            // stay filled while HasData stays false.
            file = await _spectralFileRetriever.LibraryData(boxId, classGroup);
            using (var stream = await file.ReadAsStream(CancellationToken.None))
            {
                LibraryData = new MemoryStream();
                stream.CopyTo(LibraryData);
                LibraryData.Position = 0;
            }

            // Set only once all four files have loaded, so a failed load is retried in full on the
            // next call.
            HasData = true;
            return true;
        }
    }
}
