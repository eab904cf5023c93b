/*
 * Wraps another request interface so that only the one-argument Request<T> looks in a local data
 * store first. A stored string for the path is deleted from the store and parsed as the answer, so
 * each stored entry serves one call, while a missing entry sends the call to the wrapped
 * interface. Every other member forwards its arguments unchanged, and nothing in this class writes
 * to the store.
 */
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.Services.Caching
{
    internal class ReadFromCacheAndClearRequestInterceptor : IMicroServiceRequestInterface
    {
        readonly IMicroServiceRequestInterface _originalRequestInterface;
        readonly IResponseParser _parser;
        readonly IDataStore _localStore;

        /// <summary>
        /// The store and parser are used by Request&lt;T&gt; alone, and the wrapped interface
        /// receives every call the store cannot answer.
        /// </summary>
        public ReadFromCacheAndClearRequestInterceptor(
            IMicroServiceRequestInterface originalRequestInterface,
            IDataStore dataStore, IResponseParser parser)
        {
            _originalRequestInterface = originalRequestInterface;
            _localStore = dataStore;
            _parser = parser;
        }

        public async Task<T> Request<T>(string relativePath)
        {
            var data = _localStore.Get(relativePath);

            // A null from the store counts as a miss, and the network result is returned as is
            // without being written back, so later calls for the same path also go to the wrapped
            // interface.
            if (data == null)
                return await _originalRequestInterface.Request<T>(relativePath);

            // Deleting before parsing means that if ParseData throws, the entry is already gone,
            // and the next call for this path goes to the network instead of failing on the same
            // data.
            _localStore.Delete(relativePath);
            return _parser.ParseData<T>(data);
        }

        /// <summary>
        /// This overload and all those below skip the store even when it holds an entry for the
        /// path.
        /// </summary>
        public Task<Cachable<T>> Request<T>(string relativePath, DateTime? modifiedDate) => _originalRequestInterface.Request<T>(relativePath, modifiedDate);

        public Task<HttpResponseMessage> Request(string relativePath, IDictionary<string, string> headers) => _originalRequestInterface.Request(relativePath, headers);

        public Task<T> Post<T>(string relativePath, T payload) => _originalRequestInterface.Post<T>(relativePath, payload);

        public Task<List<T>> SaveData<T>(string relativePath, T payload, bool camelCase = true) => _originalRequestInterface.SaveData(relativePath, payload, camelCase);

        public Task<HttpResponseMessage> SaveData(string relativePath, string jsonPayload, IDictionary<string, string> headers = null) => _originalRequestInterface.SaveData(relativePath, jsonPayload, headers);

        public Task<HttpResponseMessage> DeleteData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true) => _originalRequestInterface.DeleteData(relativePath, payload, headers, retry);

        public Task<HttpResponseMessage> DeleteData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true) => _originalRequestInterface.DeleteData(relativePath, payload, headers, retry);

        public Task<HttpResponseMessage> PutData(string relativePath, string payload, IDictionary<string, string> headers = null, bool retry = true) => _originalRequestInterface.PutData(relativePath, payload, headers, retry);

        public Task<HttpResponseMessage> PutData<T>(string relativePath, T payload, IDictionary<string, string> headers = null, bool retry = true) => _originalRequestInterface.PutData(relativePath, payload, headers, retry);

        public Task<Cachable<T>> PutCachable<T>(string relativePath, T payload, DateTime? modifiedDate) => _originalRequestInterface.PutCachable(relativePath, payload, modifiedDate);

        public Task<Cachable<T>> DeleteData<T>(string relativePath, T payload, DateTime? modifiedDate) => _originalRequestInterface.DeleteData(relativePath, payload, modifiedDate);

        public Task<T2> Post<T2, T>(string relativePath, T payload) => _originalRequestInterface.Post<T2, T>(relativePath, payload);

        public Task<T2> Put<T2, T>(string relativePath, T payload) => _originalRequestInterface.Put<T2, T>(relativePath, payload);
    }
}
