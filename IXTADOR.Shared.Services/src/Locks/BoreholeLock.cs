/*
 * Caches one lock object per relative path in a static dictionary, and reads or saves that path's
 * lock state through the microservice request interface. GetLock returns the shared instance for a
 * path, and ClearCache empties the dictionary. GetLockData reuses the last fetched state while its
 * LockRequestTime is under a minute old. SetLockData posts a TS payload and keeps whatever state
 * the server returns. Both pass the response through ReadLockResponse and deserialize non-empty
 * bodies into T.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;

namespace IXTADOR.Shared.Services.Locks
{
    public class BoreholeLock<T, IT, TS> :  IBoreholeLock<IT, TS> where T : IT, new()
                                                                  where IT : IBoreholeLockData
                                                                  where TS : IMicroServiceBoreholeLockDataSaveFormat
    {
        #region Public Methods

        /// <summary>
        /// Every caller of the same path shares one instance and its cached data, and the
        /// microService argument only takes effect when the instance is first created.
        /// </summary>
        internal static BoreholeLock<T, IT, TS> GetLock(string relativePath, IMicroServiceRequestInterface microService)
        {
            if (_boreholeLocks.ContainsKey(relativePath))
            {
                return _boreholeLocks[relativePath];
            }

            var newLock = new BoreholeLock<T, IT, TS>(relativePath, microService);
            _boreholeLocks.Add(relativePath, newLock);

            return newLock;
        }

        /// <summary>
        /// Cached lock data goes with the dropped instances, so the next GetLock for any path
        /// creates a fresh object that must fetch again.
        /// </summary>
        public static void ClearCache()
        {
            _boreholeLocks.Clear();
        }

        #endregion

        #region Private Fields

        private static Dictionary<string, BoreholeLock<T, IT, TS>> _boreholeLocks = new Dictionary<string, BoreholeLock<T, IT, TS>>();
        private static readonly TimeSpan OneMinute = new TimeSpan(0, 1, 0);

        private T _lockData;
        private readonly string _relativePath;
        private readonly IMicroServiceRequestInterface _requestInterface;

        #endregion

        #region Constructor
        private BoreholeLock(string relativePath, IMicroServiceRequestInterface microService)
        {
            _relativePath = relativePath;
            _requestInterface = microService;
        }

        #endregion

        #region IBoreholeLock Implementation

        /// <summary>
        /// Passing force as true bypasses the one-minute cache. If the body is empty, the
        /// previously held data is returned unchanged, and that value is null or default before any
        /// successful read.
        /// </summary>
        public async Task<IT> GetLockData(bool force, CancellationToken cancellationToken)
        {
            //Use cached values for 1 min (very expensive to make repeated requests)
            if (force == false && IsLockNew())
                return _lockData;

            //Get the response
            using(var httpResponse = await _requestInterface.Request(_relativePath, null))

            {
                var result = await ReadLockResponse(httpResponse);

                if (!string.IsNullOrEmpty(result))
                    _lockData = JsonConvert.DeserializeObject<T>(result);

                return _lockData;
            }
            
        }
        
        public async Task<IT> SetLockData(TS send, CancellationToken cancellationToken)
        {
            // Properties of send that are null are left out of the JSON instead of being sent as
            // explicit nulls.
            string sendData = JsonConvert.SerializeObject(send, Formatting.None, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            
            using (var httpResponse = await _requestInterface.SaveLockData(_relativePath, sendData, null))
            {
                //Read in the response
                var result = await ReadLockResponse(httpResponse);

                if (!string.IsNullOrEmpty(result))
                    _lockData = JsonConvert.DeserializeObject<T>(result);

                return _lockData;
            }
        }

        private async Task<string> ReadLockResponse(HttpResponseMessage httpResponse)
        {
            if (httpResponse.StatusCode == HttpStatusCode.Created || httpResponse.StatusCode == HttpStatusCode.Forbidden)
            {
                //Created and Forbidden responses carry lock data, so success is not enforced
                return await httpResponse.Content.ReadAsStringAsync();
            }
            else
            {
                // Any other non-success status throws here, before _lockData is touched.
                httpResponse.EnsureSuccessStatusCode();

                return await httpResponse.Content.ReadAsStringAsync();
            }
        }

        private bool IsLockNew()
        {
            if (_lockData == null)
                return false;

            var currentTime = DateTime.UtcNow;
            // For example, with LockRequestTime 10:00:30 and now 10:01:10, the sum is 10:01:30,
            // which is later than now, so the cache is used.
            return _lockData.LockRequestTime + OneMinute > currentTime;
        }

        #endregion
    }
}
