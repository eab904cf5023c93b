/*
 * Fetches a list of borehole lock records from one service path and turns the JSON body into
 * objects of type T, handed back as the interface type IT. Instances are created only through
 * GetLock, which keeps one per relative path in a static dictionary, so repeated calls with the
 * same path share one object until ClearCache empties the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Locks
{
    public class BoreholeLocksForProject<T, IT> : IBoreholeLocksForProject<IT> where T : IT, new() 
        where IT : IBoreholeLockData
    {
        /// <summary>
        /// A later call with the same path but a different service returns the first instance,
        /// still bound to the first service: GetLock("a", s1) then GetLock("a", s2) both give the
        /// object made with s1.
        /// </summary>
        internal static BoreholeLocksForProject<T, IT> GetLock(string relativePath, IMicroServiceRequestInterface microService)
        {
            if (_boreholeLocks.ContainsKey(relativePath))
            {
                return _boreholeLocks[relativePath];
            }

            var thisBoreholeLock = new BoreholeLocksForProject<T, IT>(relativePath, microService);
            _boreholeLocks.Add(relativePath, thisBoreholeLock);
            return thisBoreholeLock;
        }

        public static void ClearCache()
        {
            _boreholeLocks.Clear();
        }

        private readonly string _relativePath;
        private readonly IMicroServiceRequestInterface _microService;
        private static readonly TimeSpan FiveMinutes = new TimeSpan(0,5,0);
        private static readonly TimeSpan OneMinute = new TimeSpan(0,1,0);

        /// <summary>
        /// Being static in a generic class, there is a separate dictionary for each T/IT
        /// combination, and ClearCache only empties that combination's dictionary.
        /// </summary>
        private static Dictionary<string, BoreholeLocksForProject<T, IT>> _boreholeLocks = new Dictionary<string, BoreholeLocksForProject<T, IT>>();

        private BoreholeLocksForProject(string relativePath, IMicroServiceRequestInterface microService)
        {
            _relativePath = relativePath;
            _microService = microService;
        }

        /// <summary>
        /// An empty or missing response body makes this return null rather than an empty sequence,
        /// so callers must check for null.
        /// </summary>
        public async Task<IEnumerable<IT>> GetLocksData(CancellationToken cancellationToken)
        {
            using (var httpResponse = await _microService.Request(_relativePath))
            {
                var responseString = await httpResponse.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(responseString))
                {
                    return JsonConvert.DeserializeObject<IEnumerable<T>>(responseString) as IEnumerable<IT>;
                }
            }

            return null;
        }
    }
}
