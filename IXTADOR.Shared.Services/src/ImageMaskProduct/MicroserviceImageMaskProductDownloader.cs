/*
 * Fetches a mask product's file by turning its metadata into the file-management URL and asking
 * the file retriever for the latest file at that path.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public class MicroserviceImageMaskProductDownloader : IImageMaskProductDownloader
    {
        private readonly IFileRetriever _fileRetriever;

        public MicroserviceImageMaskProductDownloader(IFileRetriever fileRetriever)
        {
            this._fileRetriever = fileRetriever;
        }

        /// <summary>
        /// metaData must be non-null, since its Url is read directly.
        /// </summary>
        public Task<IFile> GetProduct(ImageMaskProductMetaData metaData)
        {
            var url = metaData.Url;
            return _fileRetriever.GetLatestFile(url);
        }
    }
}
