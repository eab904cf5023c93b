/*
 * Exception that hands callers the HttpResponseMessage; no message is passed to the base
 * constructor.
 */
using System.Net.Http;

namespace IXTADOR.Shared.Services
{
    public class HttpRequestRetryExceeded : HttpRequestException
    {
        public HttpResponseMessage Response { get; }

        public HttpRequestRetryExceeded(HttpResponseMessage response)
        {
            Response = response;
        }
    }
}
