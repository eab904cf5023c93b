/*
 * Declares an asynchronous fetch of an image mask product, described by its metadata, as an IFile.
 */
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.ImageMaskProduct
{
    public interface IImageMaskProductDownloader
    {
        Task<IFile> GetProduct(ImageMaskProductMetaData metaData);
    }
}
