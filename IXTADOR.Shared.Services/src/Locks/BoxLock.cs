/*
 * Acquires and releases a lock on one box through a lock service and caches the lock data it gets
 * back. GetLockData reuses the cached data until it is within five minutes of expiry, then
 * requests a new lock. ReleaseLock calls the unlock path and clears the cache only when the
 * response has a success status. The cached _lockData is the only state the two methods share.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Locks
{
    public class BoxLock : IBoxLock
    {
        private BoxLockData _lockData;

        private readonly string _lockPath;
        private readonly string _unlockPath;
        private readonly IMicroServiceRequestInterface _microService;
        private static readonly TimeSpan FiveMinutes = new TimeSpan(0, 5, 0);

        public BoxLock(string boxId, IMicroServiceRequestInterface microService)
        {
            _lockPath = LockUrlResolver.GeMaskingLockUrl(boxId);
            _unlockPath = LockUrlResolver.GeMaskingUnlockUrl(boxId);
            _microService = microService;
        }

        public async Task<IBoxLockData> GetLockData(CancellationToken cancellationToken)
        {
            // A new request is made when nothing is cached or the expiry is five minutes or less
            // away; if the response body is empty, the previous value, possibly null, is returned
            // unchanged.
            if (!IsLockActive())
            {
                using (var httpResponse = await _microService.SaveLockData(_lockPath, "", null))
                {
                    var jsonResponse = await ReadLockResponse(httpResponse);
                    if (!string.IsNullOrEmpty(jsonResponse))
                    {
                        _lockData = JsonConvert.DeserializeObject<BoxLockData>(jsonResponse);
                        // The status is stored because IsMine depends on it: a Forbidden body is
                        // kept as well, but it reports IsMine as false.
                        _lockData.StatusCode = httpResponse.StatusCode;
                    }
                }
            }
            return _lockData;
        }

        public async Task ReleaseLock(CancellationToken cancellationToken)
        {
            using (var result = await _microService.SaveData(_unlockPath, "", null))
            {
                if (result.IsSuccessStatusCode)
                {
                    ClearActiveLock();
                }
            }
        }

        private async Task<string> ReadLockResponse(HttpResponseMessage httpResponse)
        {
            // Created and Forbidden bodies are both read; any other failure status throws from
            // EnsureSuccessStatusCode.
            if (httpResponse.StatusCode == HttpStatusCode.Created || httpResponse.StatusCode == HttpStatusCode.Forbidden)
                return await httpResponse.Content.ReadAsStringAsync();

            httpResponse.EnsureSuccessStatusCode();
            return await httpResponse.Content.ReadAsStringAsync();

        }

        private class BoxLockData : MicroServiceBoxLockData, IBoxLockData
        {
            public BoxLockData() : base()
            {
                LockRequestTime = DateTime.UtcNow;
            }

            public DateTime LockRequestTime { get; }
            public HttpStatusCode StatusCode { get; set; }
            public DateTimeOffset LockExpireTime => LockExpires.DateFromUnixValue();
            public bool IsMine => StatusCode == HttpStatusCode.Created && (DateTimeOffset)DateTime.UtcNow < LockExpireTime;
        }

        private bool IsLockActive()
        {
            if (_lockData == null)
                return false;

            var now = DateTime.UtcNow;
            // For example, with expiry at 12:10 and the time now 12:06, the test is 12:05 > 12:06,
            // which is false, so the lock is requested again.
            return _lockData.LockExpireTime - FiveMinutes > now;
        }

        private void ClearActiveLock()
        {
            _lockData = null;
        }
    }
}
