/*
 * Wraps one asynchronous send of an HttpRequestMessage; implementers are IDisposable, so callers
 * should dispose them.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Network
{
    public interface IHttpClient : IDisposable
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
