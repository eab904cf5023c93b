using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.SpectralOperations;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using JetBrains.Annotations;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    /// <summary>
    /// Background job that fetches the mean-spectrum library header and data for one class group;
    /// both files are kept on the job after it runs.
    /// </summary>
    public class DownloadClassMeanLibraryForClassGroup : Job
    {
        private readonly ISpectralFileRetriever _spectralFileRetriever;
        private readonly string _boxId;
        [NotNull] public MultiSomClassGroup ClassGroup { get; }

        // for caching the download, in case we need to use them... most fo the time, the client won't need these
        // but will use the final csv.
        [CanBeNull] public IFile LibraryHeader { get; private set; }
        [CanBeNull] public IFile LibraryData { get; private set; }

        public DownloadClassMeanLibraryForClassGroup(ISpectralFileRetriever spectralFileRetriever, string boxId, [NotNull] MultiSomClassGroup classGroup) 
            : base(Execute)
        {
            _spectralFileRetriever = spectralFileRetriever;
            _boxId = boxId;
            ClassGroup = classGroup;
        }

        /// <summary>
        /// Delegate handed to the base Job; any job of another type is ignored without error.
        /// </summary>
        private static async Task Execute([NotNull] IJob job, System.Threading.CancellationToken cancellationToken)
        {
            if (job is DownloadClassMeanLibraryForClassGroup j)
            {
                await j.Run(cancellationToken);
            }
        }
        
        /// <summary>
        /// Header is fetched and read before data, so a failure on the header means the data is
        /// never requested and LibraryData stays null.
        /// </summary>
        protected async Task Run(System.Threading.CancellationToken cancellationToken)
        {
            LibraryHeader = await _spectralFileRetriever.LibraryHeader(_boxId, ClassGroup);
            // "Ignore", we are just downloading them for now... (rather than creating a "placeholder" for it.
            await LibraryHeader.ReadAsStream(System.Threading.CancellationToken.None);
            // Only reached once the header read has finished.
            LibraryData = await _spectralFileRetriever.LibraryData(_boxId, ClassGroup);
            // "Ignore", we are just downloading them for now... (rather than creating a "placeholder" for it.
            await LibraryData.ReadAsStream(System.Threading.CancellationToken.None);
        }

    }
}
