/*
 * Fetches the HD version of a product for one box through the injected downloader and records the
 * resolved file path and modification date on the job. Cancellation is checked before each awaited
 * step.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.JobManager.Jobs;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Jobs
{
    public class DownloadHdImage : BaseFileDownloadJob
    {
        private readonly IImageProductDownloader _fileProvider;
        private readonly string _boxId;

        /// <summary>
        /// HD downloads start at High priority and use the Pixel job type.
        /// </summary>
        public DownloadHdImage(ImageProductSubSection product, IImageProductDownloader fileProvider, string boxId)
            : base(product, JobPriority.High, JobType.Pixel)
        {
            _fileProvider = fileProvider;
            _boxId = boxId;
        }

        protected override async Task Run(CancellationToken cancellationToken)
        {
            try
            {
                // OperationCanceledException from these checks is not caught below, so
                // cancellation still ends the job as cancelled.
                cancellationToken.ThrowIfCancellationRequested();
                var file = await _fileProvider.GetHdProduct(Product, _boxId);
                // A null file leaves FilePath and DateModified unset, and the job still completes
                // normally.
                if (file != null)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var fileName = await file.Path(cancellationToken);
                    FilePath = fileName;
                    DateModified = file.DateModified;
                }
            }
            catch (HttpRequestException ex)
            {
                // HTTP errors whose message starts with "Not Found" or contains "404" are
                // swallowed, so a missing HD image also ends with no path; any other HTTP error is
                // rethrown.
                if (!ex.Message.StartsWith("Not Found") && !ex.Message.Contains("404")) throw;
            }

        }

    }
}
