/*
 * Asynchronously uploads a mask product file with its metadata to a URL and returns the raw HTTP
 * response. The token allows the upload to be cancelled.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace Mitatix.App.Common.Services.MaskProductUploader
{
    public interface IImageMaskProductUploader
    {
        Task<HttpResponseMessage> SetProduct(string url, IFile product, ProductMetaData status, CancellationToken cancellationToken);
    }
}
