/*
 * Contract for sending data to a microservice by relative path. Offer sends a raw stream with
 * headers, and PutFile uploads an IFile under a file name, with form fields and headers optional
 * and null by default. Both return the raw HttpResponseMessage and accept a CancellationToken, so
 * the caller handles the status.
 */
using IXTADOR.Shared.Services.Files;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services
{
    public interface IMicroServiceOfferInterface
    {
        Task<HttpResponseMessage> Offer(
            string relativePath,
            Stream offer,
            IDictionary<string, string> headers,
            CancellationToken cancellationToken
        );
        Task<HttpResponseMessage> PutFile(
            string fileName,
            string relativePath,
            IFile file,
            CancellationToken cancellationToken,
            IDictionary<string, string> formData = null,
            IDictionary<string, string> headers = null
        );
    }
}
