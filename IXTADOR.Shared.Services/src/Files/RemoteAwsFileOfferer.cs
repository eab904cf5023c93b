/*
 * Sends a file's contents to a remote endpoint in two ways. SetFile reads the file as a stream and
 * passes it, with the caller's headers and token, to the injected offer interface.
 * UploadWithPreSignedUrl PUTs the stream straight to a pre-signed URL.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Files
{
    public class RemoteAwsFileOfferer : IFileOfferer
    {
        private readonly IMicroServiceOfferInterface _offerInterface;
        public RemoteAwsFileOfferer(IMicroServiceOfferInterface offerInterface)
        {
            _offerInterface = offerInterface;
        }
        public async Task<HttpResponseMessage> SetFile(string url, IFile file, IDictionary<string, string> headers, CancellationToken cancellationToken)
        {
            var stream = await file.ReadAsStream(cancellationToken);
            return await _offerInterface.Offer(url, stream, headers, cancellationToken);
        }
        public async Task<Exception> UploadWithPreSignedUrl(IFile file, string preSignedUrl)
        {
            try
            {
                using (var stream = await file.ReadAsStream(CancellationToken.None))
                {
                    var query = new HttpClient();
                    var content = new StreamContent(stream);
                    var response = await query.PutAsync(new Uri(preSignedUrl), content);
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                // Any failure is returned instead of thrown, such as a malformed URL, a read or
                // network error, or a non-success status raised by EnsureSuccessStatusCode; a null
                // result means the upload succeeded.
                return ex;
            }
            return null;
        }
    }
}
