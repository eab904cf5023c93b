/*
 * Uploads a file or stream to a microservice endpoint as a multipart PUT request, using one
 * HttpClient shared by the instance. Offer wraps the caller's stream as a TIFF part. PutFile reads
 * an IFile into a stream and can add extra string form fields. Both place the file under the same
 * form field key. Each request carries a user authorization header when signed in, a proxy
 * authorization header when the context reports proxy authentication, user agent and unique id
 * headers from the environment, and then the caller's headers. A 407 reply makes the
 * authentication context request proxy authentication, and the reply is still returned to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General.PlatformSpecific;

namespace IXTADOR.Shared.Services
{
    public class DefaultMicroServiceOfferInterface : IMicroServiceOfferInterface
    {
        private readonly MicroServiceEndpoint _endpoint;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IEnvironment _environment;
        /// <summary>
        /// One client serves every request from this instance, and a send that runs past five
        /// minutes is cancelled by the client and throws.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient{Timeout = FiveMinutes};
        /// <summary>
        /// Static fields are initialized before instance fields, so FiveMinutes already holds its
        /// value when the _httpClient initializer reads it.
        /// </summary>
        private static readonly TimeSpan FiveMinutes = new TimeSpan(0, 5, 0);
        
        public DefaultMicroServiceOfferInterface(MicroServiceEndpoint endpoint, IAuthenticationContext authenticationContext, IEnvironment environment)
        {
            _endpoint = endpoint;
            _authenticationContext = authenticationContext;
            _environment = environment;
        }

        /// <summary>
        /// Form field name under which both methods place the file part.
        /// </summary>
        private const string FileKey = "files";

        public Task<HttpResponseMessage> Offer(string relativePath, Stream offer, IDictionary<string, string> headers, CancellationToken cancellationToken)
            => RequestWithoutRetry(relativePath, offer, headers, cancellationToken);

        /// <summary>
        /// Makes one call to ActualRequest and returns its response as is.
        /// </summary>
        private async Task<HttpResponseMessage> RequestWithoutRetry(string relativePath, Stream offer, IDictionary<string, string> headers, CancellationToken cancellationToken, bool isRetry = false)
        {
            return await ActualRequest(relativePath: relativePath, image: offer, headers: headers).ConfigureAwait(false);
        }

        private async Task<HttpResponseMessage> ActualRequest(string relativePath, Stream image, IDictionary<string, string> headers)
        {
            // Disposing the multipart content at the end also disposes the StreamContent inside
            // it, and with it the stream passed to Offer, so that stream cannot be read again
            // afterwards.
            using (var content = new MultipartFormDataContent())
            {
                // The part is always named upload_file.tiff and typed image/tiff, whatever the
                // stream actually holds.
                var fileName = "upload_file.tiff";
                var streamContent = new StreamContent(image);
                streamContent.Headers.ContentType = new MediaTypeHeaderValue("image/tiff");
                content.Add(streamContent, FileKey, fileName);
                
                var request = new HttpRequestMessage
                {
                    RequestUri = _endpoint.GetAbsoluteUri(relativePath),
                    Method = HttpMethod.Put,
                    Content = content
                };
                
                // The sign-in check is awaited first, so the authorization header is only fetched
                // for a signed-in user.
                if (await _authenticationContext.IsSignedIn().ConfigureAwait(false))
                {
                    // Attach the active user token to this request
                    var authorizationHeader = await _authenticationContext.GetAuthorizationHeader().ConfigureAwait(false);
                    request.Headers.Add(authorizationHeader.Name, authorizationHeader.Value);
                }

                if (_authenticationContext.HasPoxyAuthentiation)
                {
                    var proxyAuthorizationHeader = await _authenticationContext.GetProxyAuthorizationHeader().ConfigureAwait(false);
                    request.Headers.Add(proxyAuthorizationHeader.Name, proxyAuthorizationHeader.Value);
                }

                // A null environment skips both the user agent and X-UniqueId headers rather than
                // failing.
                if (_environment != null)
                {
                    var userAgentHeader = _environment.UserAgent;
                    request.Headers.Add(userAgentHeader.Name, userAgentHeader.Value);

                    var uid = _environment.UniqueId;
                    request.Headers.Add("X-UniqueId", uid);
                }

                // Caller headers are added last and go onto the request headers, so a content
                // header name such as Content-Type is not accepted here and Add throws.
                if (headers != null)
                {
                    foreach (var kvp in headers)
                    {
                        request.Headers.Add(kvp.Key, kvp.Value);
                    }
                }

                var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                // 407 is the HTTP status Proxy Authentication Required; the context is notified,
                // but no resend happens here and the caller receives the 407 response.
                if ((int) response.StatusCode == 407)
                {
                    _authenticationContext.RequestProxyAuthentication();
                }

                return response;
            }
        }

        public async Task<HttpResponseMessage> PutFile(string fileName, string relativePath, IFile file, CancellationToken cancellationToken, IDictionary<string,string> formData = null, IDictionary<string,string> headers = null)
        {
            // The file stream is opened with the caller's token and disposed when the method
            // returns, which is after the response has arrived.
            using (var imageStream = await file.ReadAsStream(cancellationToken).ConfigureAwait(false))
            {
                // The boundary is "----Upload" followed by the hash code of the current local
                // time, formatted with the invariant culture.
                var boundary = "----Upload" + DateTime.Now.ToString(CultureInfo.InvariantCulture).GetHashCode();
                using (var content = new MultipartFormDataContent(boundary))
                {
                    var streamContent = new StreamContent(imageStream);
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");
                    content.Add(streamContent, FileKey, fileName);

                    // Each form entry becomes its own text part named by its key, added after the
                    // file part.
                    if (formData != null)
                    {
                        foreach (var kvp in formData)
                        {
                            var sc = new StringContent(kvp.Value);
                            content.Add(sc, kvp.Key);
                        }
                    }
                
                    var request = new HttpRequestMessage
                    {
                        RequestUri = _endpoint.GetAbsoluteUri(relativePath),
                        Method = HttpMethod.Put,
                        Content = content
                    };
                
                    // From here on, the header steps, the send and the 407 handling match
                    // ActualRequest.
                    if (await _authenticationContext.IsSignedIn().ConfigureAwait(false))
                    {
                        // Attach the active user token to this request
                        var authorizationHeader = await _authenticationContext.GetAuthorizationHeader().ConfigureAwait(false);
                        request.Headers.Add(authorizationHeader.Name, authorizationHeader.Value);
                    }

                    if (_authenticationContext.HasPoxyAuthentiation)
                    {
                        var proxyAuthorizationHeader = await _authenticationContext.GetProxyAuthorizationHeader().ConfigureAwait(false);
                        request.Headers.Add(proxyAuthorizationHeader.Name, proxyAuthorizationHeader.Value);
                    }

                    if (_environment != null)
                    {
                        var userAgentHeader = _environment.UserAgent;
                        request.Headers.Add(userAgentHeader.Name, userAgentHeader.Value);

                        var uid = _environment.UniqueId;
                        request.Headers.Add("X-UniqueId", uid);
                    }
                
                    if (headers != null)
                    {
                        foreach (var kvp in headers)
                        {
                            request.Headers.Add(kvp.Key, kvp.Value);
                        }
                    }

                    var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
                    if ((int) response.StatusCode == 407)
                    {
                        _authenticationContext.RequestProxyAuthentication();
                    }

                    return response;
                }
            }
        }
    }
}
