/*
 * Declares building URLs for three image sizes of a box product and downloading those images as
 * IFile. It also covers fetching, refreshing and locating the mosaic image of a borehole
 * sub-section.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
namespace IXTADOR.Shared.Services.ImageProduct
{
    public interface IImageProductDownloader
    {
        /// <summary>
        /// The three URL builders take the same box, sensor and product id inputs.
        /// </summary>
        string HdUrl(string boxId, Sensor sensor, string productId);
        string NormalUrl(string boxId, Sensor sensor, string productId);
        string ThumbUrl(string boxId, Sensor sensor, string productId);
        Task<IFile> GetThumbnail(ImageProductSubSection subSection, string boxId);
        Task<IFile> GetProduct(ImageProductSubSection subSection, string boxId);
        Task<IFile> GetHdProduct(ImageProductSubSection subSection, string boxId);
        Task<IFile> MosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken, DateTime? modifiedDate = null);
        /// <summary>
        /// Unlike MosaicImage, this call makes the cancellation token optional and takes no
        /// modified date.
        /// </summary>
        Task UpdateMosaicImage(string boreholeId, ImageProductSubSection subSection, CancellationToken cancellationToken = default);
        string MosaicPath(string boreholeId, ImageProductSubSection subSection);
    }
}
