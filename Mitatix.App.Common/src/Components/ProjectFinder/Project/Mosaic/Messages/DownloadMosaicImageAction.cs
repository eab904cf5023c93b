/*
 * Downloads one mosaic image product for a borehole and reports the outcome as messages.
 * DownloadMosaicImage dispatches Started first, then asks the IImageProductDownloader for the
 * file. A null result is retried up to three times, 15 seconds apart. The action then dispatches
 * Failed (no file, no modified date, or an exception) or Succeeded with the file's modified date.
 * DownloadFailedMosaicImages is a separate message that names only a project and a borehole.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages
{
    /// <summary>
    /// Message naming a project and borehole through IProjectSpecific and IBoreholeSpecific; it
    /// carries no product id.
    /// </summary>
    public class DownloadFailedMosaicImages
            : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "DownloadFailedMosaicImages";

        public DownloadFailedMosaicImages(string projectId, string boreholeId) : base(Type)
        {
            BoreholeId = boreholeId;
            ProjectId = projectId;
        }

        public string BoreholeId { get; }
        public string ProjectId { get; }
    }

    public class DownloadMosaicImage : AsyncAction<AppState>
    {
        public const string Type = "DownloadMosaicImage";

        private readonly string _boreholeId;
        private readonly ImageProductSubSection _product;
        private readonly IImageProductDownloader _imageDownloader;
        /// <summary>
        /// Passed unchanged to the downloader on every attempt, including retries; it may be null.
        /// </summary>
        private readonly DateTime? _modifiedDate;

        public DownloadMosaicImage(
            string boreholeId, 
            ImageProductSubSection product, 
            IImageProductDownloader imageDownloader,
            DateTime? modifiedDate) :
            base(Type)
        {
            _boreholeId = boreholeId;
            _product = product;
            _imageDownloader = imageDownloader;
            _modifiedDate = modifiedDate;
        }

        public override async Task Execute(Action<Message> dispatch,
            Func<AppState> getState,
            CancellationToken cancellationToken)
        {
            // Started goes out before any network call, and every branch below ends in a Failed or
            // Succeeded message keyed by the same borehole id and product UniqueId.
            dispatch(new DownloadMosaicImageStarted(_boreholeId, _product.UniqueId));

            try
            {
                // A retry count of 3 allows up to four calls: the first plus three retries. If the
                // file never appears, the null result comes back after about 45 seconds of delays.
                var downloaded = await DownloadImage(cancellationToken, 3);

                // Null here means every attempt returned nothing, so the file is reported as not
                // yet available rather than as an error.
                if (downloaded == null)
                {
                    dispatch(new DownloadMosaicImageFailed(_boreholeId, _product.UniqueId, 
                        new Exception("File not available yet.")));
                }
                else if (downloaded.DateModified == null)
                {
                    dispatch(new DownloadMosaicImageFailed(_boreholeId, _product.UniqueId, 
                        new Exception("No modified date.")));
                }
                else
                {
                    // ModifiedDate is the file's own date, while the second date is the local
                    // clock at the moment of success.
                    dispatch(new DownloadMosaicImageSucceeded(_boreholeId, _product.UniqueId, 
                        downloaded.DateModified.Value, DateTime.Now));
                }
            }
            catch(Exception ex)
            {
                // When the token is cancelled, Task.Delay throws TaskCanceledException; that case
                // is reported as a timeout. Any other exception is passed on unchanged.
                var exception = (ex is TaskCanceledException) ? new Exception("The request timed out.") : ex;
                dispatch(new DownloadMosaicImageFailed(_boreholeId, _product.UniqueId, exception));
            }
        }

        /// <summary>
        /// Retries by recursion: a null result with retryCount &gt; 0 waits 15 s and calls itself
        /// with one less. Counts run 3, 2, 1, 0, and the result of the call at 0 is returned as is.
        /// A non-null result returns at once without further calls.
        /// </summary>
        private async Task<IFile> DownloadImage(CancellationToken cancellationToken, int retryCount)
        {
            var downloaded = await _imageDownloader.MosaicImage(_boreholeId, 
                _product, cancellationToken, _modifiedDate);

            if (downloaded == null && retryCount > 0)
            {
                // The delay observes the token, so cancellation during a wait ends the retries
                // with an exception instead of waiting out the 15 s.
                await Task.Delay(15 * 1000, cancellationToken);
                downloaded = await DownloadImage(cancellationToken, retryCount - 1);
            }
            return downloaded;
        }
    }

    /// <summary>
    /// Dispatched once per Execute, before the download, with the product's UniqueId as ProductId.
    /// </summary>
    public class DownloadMosaicImageStarted
            : Message, IBoreholeSpecific
    {
        public const string Type = "DownloadMosaicImageStarted";

        public string BoreholeId { get; }
        public string ProductId { get; }

        public DownloadMosaicImageStarted(string boreholeId, string productId) : base(Type)
        {
            BoreholeId = boreholeId;
            ProductId = productId;
        }
    }
    
    public class DownloadMosaicImageSucceeded
            : Message, IBoreholeSpecific
    {
        public const string Type = "DownloadMosaicImageSucceeded";


        /// <summary>
        /// modifiedDate comes from the downloaded file and updateDate from DateTime.Now in Execute.
        /// </summary>
        public DownloadMosaicImageSucceeded(string boreholeId, string productId, DateTime modifiedDate, DateTime updateDate) : base(Type)
        {
            BoreholeId = boreholeId;
            ProductId = productId;
            ModifiedDate = modifiedDate;
            UpdateDate = updateDate;
        }

        public string BoreholeId { get; }
        public string ProductId { get; }
        public DateTime ModifiedDate { get; }
        public DateTime UpdateDate { get; }
    }

    public class DownloadMosaicImageFailed
            : Message, IBoreholeSpecific
    {
        public const string Type = "DownloadMosaicImageFailed";


        /// <summary>
        /// The exception may be a new one whose text is "File not available yet.", "No modified
        /// date." or "The request timed out.", rather than an exception the download threw.
        /// </summary>
        public DownloadMosaicImageFailed(string boreholeId, string productId, Exception exception) : base(Type)
        {
            BoreholeId = boreholeId;
            ProductId = productId;
            Exception = exception;
        }

        public string BoreholeId { get; }
        public string ProductId { get; }
        public Exception Exception { get; }
    }
}
