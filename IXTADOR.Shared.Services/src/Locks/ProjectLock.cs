/*
 * Reads and writes one project lock record at a service path, keeping the last record received as
 * state shared by the get and set calls. Instances are cached per path in a static dictionary
 * through GetLock, so every caller of one path sees the same record. GetLockData serves that
 * record without a request while it is under a minute old, unless forced. SetLockData sends the
 * payload through SaveLockData and replaces the record with the reply. ReadLockResponse reads 201
 * and 403 bodies without checking status, so a lock held by someone else comes back as data rather
 * than an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Locks
{
    public class ProjectLock<T, IT, TS> : IProjectLock<IT, TS> 
        where T : IT, new() 
        where IT : IProjectLockData
        where TS : IMicroServiceProjectLockDataSaveFormat
    {
        internal static ProjectLock<T, IT, TS> GetLock(string relativePath, IMicroServiceRequestInterface requestInterface)
        {
            if (_ProjectLocks.ContainsKey(relativePath))
            {
                return _ProjectLocks[relativePath];
            }

            var projectLock = new ProjectLock<T, IT, TS>(relativePath, requestInterface);
            _ProjectLocks.Add(relativePath, projectLock);
            return projectLock;
        }

        public static void ClearCache()
        {
            _ProjectLocks.Clear();
        }

        private readonly string _relativePath;
        private readonly IMicroServiceRequestInterface _requestInterface;


        private static Dictionary<string, ProjectLock<T, IT, TS>> _ProjectLocks = new Dictionary<string, ProjectLock<T, IT,TS>>();
        /// <summary>
        /// Last record from either get or set; it keeps its earlier value, possibly null, whenever
        /// a reply body is empty.
        /// </summary>
        private T _lockData;

        private static readonly TimeSpan OneMinute = new TimeSpan(0, 1, 0);

        private ProjectLock(string relativePath, IMicroServiceRequestInterface requestInterface)
        {
            _relativePath = relativePath;
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Returns the lock data.  Unless force is set, lock data requested less than a minute ago is returned
        /// without asking the service again.
        /// </summary>
        public async Task<IT> GetLockData(bool force, CancellationToken cancellationToken)
        {
            // If LockRequestTime is 10:00:00 UTC and it is now 10:00:45, the stored record is
            // returned with no request; at 10:01:00 or later the service is asked again.
            if (!force && IsLockNew())
            {
                return _lockData;
            }

            using (var httpResponse = await _requestInterface.Request(_relativePath))
            {
                var responseString = await ReadLockResponse(httpResponse);
                if (!string.IsNullOrEmpty(responseString))
                {
                    _lockData = JsonConvert.DeserializeObject<T>(responseString);
                }
            }

            return _lockData;
        }

        public async Task<IT> SetLockData(TS send, CancellationToken cancellationToken)
        {
            // Null properties are left out of the JSON, so unset fields in the payload are not
            // sent.
            var sendData = JsonConvert.SerializeObject(send, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
            // SaveLockData returns a 403 as a response instead of throwing, which lets the
            // Forbidden branch below read it.
            using (var httpResponse = await _requestInterface.SaveLockData(_relativePath, sendData))
            {
                var responseString = await ReadLockResponse(httpResponse);
                if (!string.IsNullOrEmpty(responseString))
                {
                    _lockData = JsonConvert.DeserializeObject<T>(responseString);
                }
            }

            return _lockData;
        }

        private async Task<string> ReadLockResponse(HttpResponseMessage httpResponse)
        {
            switch (httpResponse.StatusCode)
            {
                case HttpStatusCode.Created:
                // The body of either code is deserialized as lock data, so a refused lock request
                // still updates the stored record.
                case HttpStatusCode.Forbidden:
                {
                    return await httpResponse.Content.ReadAsStringAsync();
                }
                default:
                {
                    // Other failure codes throw here, leaving the stored record unchanged; other
                    // success codes such as 200 fall through and their bodies are read.
                    httpResponse.EnsureSuccessStatusCode();
                    return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }

        private bool IsLockNew()
        {
            if (_lockData == null)
            {
                return false;
            }
            var now = DateTime.UtcNow;
            // LockRequestTime is compared with UtcNow, so it must hold UTC; the strict comparison
            // treats a record exactly one minute old as stale.
            return (_lockData.LockRequestTime + OneMinute) > now;
        }
    }
}
