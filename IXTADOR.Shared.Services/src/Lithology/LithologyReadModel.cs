/*
 * Reads a borehole's lithology log entries, and locks, writes and deletes them, by building paths
 * under /boreholemetadata/v1/boreholelithologylog and passing them to the injected request
 * interface. Reads forward the optional modified date and return a Cachable result. The lock,
 * write and delete calls each dispose their response after calling EnsureSuccessStatusCode, so a
 * failed status surfaces as an exception rather than a return value.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IXTADOR.Shared.Services.Lithology
{
    public class LithologyReadModel : ILithologyReadModel
    {
        private IMicroServiceRequestInterface _requestInterface;

        public LithologyReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<Cachable<IEnumerable<LithologyLog>>> GetLithologyFor(string boreholeId, DateTime? modifiedDate)
        {
            var uri = $"/boreholemetadata/v1/boreholelithologylog/{boreholeId}";
            return await _requestInterface.Request<IEnumerable<LithologyLog>>(uri, modifiedDate);
        }

        public async Task GetLockFor(string boreholeId)
        {
            var uri = $"/boreholemetadata/v1/boreholelithologylog/{boreholeId}/lock";
            // A lock is taken by saving an empty body to the lock path; ReleaseLockFor deletes
            // that same path.
            using(var result = await _requestInterface.SaveData(uri, "")) {
                result.EnsureSuccessStatusCode();
                return;
            }
        }

        public async Task ReleaseLockFor(string boreholeId)
        {
            var uri = $"/boreholemetadata/v1/boreholelithologylog/{boreholeId}/lock";
            using(var result = await _requestInterface.DeleteData(uri)) {
                result.EnsureSuccessStatusCode();
                return;
            }
        }

        public async Task CreateOrUpdateLogEntry(string boreholeId, LithologyLog boundaryLog)
        {
            // The entry's own _id picks the target path, so one call serves both creating and
            // replacing that entry.
            var uri = $"/boreholemetadata/v1/boreholelithologylog/{boreholeId}/{boundaryLog._id}";

            // Property names go out in camel case, so a property named TopDepth is sent as
            // topDepth.
            var payload = JsonConvert.SerializeObject(boundaryLog,new JsonSerializerSettings 
                  {
                      ContractResolver = new CamelCasePropertyNamesContractResolver()
                  });

            using(var result = await _requestInterface.SaveData(uri,payload)) {
                result.EnsureSuccessStatusCode();
                return;
            }
        }

        public async Task DeleteLogEntry(string boreholeId, string logId)
        {
            var uri = $"/boreholemetadata/v1/boreholelithologylog/{boreholeId}/{logId}";
            // Deletion needs only the entry id in the path and sends no body.
            using(var result = await _requestInterface.DeleteData(uri)) {
                result.EnsureSuccessStatusCode();
                return;
            }
        }
    }
}
