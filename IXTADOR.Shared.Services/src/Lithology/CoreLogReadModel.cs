/*
 * Reads and writes core-logging data (log types, project schemas, per-borehole logs and shared log
 * info) by building relative URLs from client, project, borehole and log ids and passing them to
 * an injected request interface. Reads go through its Request method and return the deserialized
 * result directly. Writes serialize a DTO to JSON, either with JsonResponseParser or with
 * Newtonsoft using camel-case property names, send it, and deserialize the response body. The only
 * state is that injected interface, so the methods need no particular call order.
 */
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
namespace IXTADOR.Shared.Services.Lithology
{
    public class CoreLogReadModel : ICoreLogReadModel
    {
        /// <summary>
        /// Every method routes its HTTP traffic through this interface, and it is set only by the
        /// constructor.
        /// </summary>
        private IMicroServiceRequestInterface _requestInterface;

        public CoreLogReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IEnumerable<CoreLogTypeDTO>> GetCoreLogTypes()
        {
            var url = $"boreholemetadata/v1/corelogging/types";
            return await _requestInterface.Request<IEnumerable<CoreLogTypeDTO>>(url);
        }

        public async Task<CoreLogSchemaDTO> GetProjectSchema(string clientId, string projectId, string typeKey, DateTime? modifiedDate)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/schema/{typeKey}";
            return await _requestInterface.Request<CoreLogSchemaDTO>(url);
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws HttpRequestException on a non-success status, so callers
        /// get either the schema parsed back from the response or an exception.
        /// </summary>
        public async Task<CoreLogSchemaDTO> SaveProjectSchema(string clientId, string projectId, string typeKey, CoreLogSchemaDTO schema)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/schema/{typeKey}";

            var parser = new JsonResponseParser();
            // Uses the JsonResponseParser flag pair (true, true); AddItems passes (false, true) to
            // the same method.
            var data = parser.SerializeData(schema, true, true);

            using (var response = await _requestInterface.SaveData(url, data))
            {
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return parser.ParseData<CoreLogSchemaDTO>(content);
            }
        }

        public async Task<IEnumerable<CoreLogItemDTO>> AddItems(string typeKey, IEnumerable<ICoreLogItem> items, string projectId)
        {
            var url = $"boreholemetadata/v1/corelogging/type/{typeKey}";

            // The items and the project id travel together in one holder object, and the type key
            // is carried only in the URL.
            var typeHolder = new CoreLogTypeHolder { Items = items, projectId = projectId };

            var parser = new JsonResponseParser();

            var data = parser.SerializeData(typeHolder, false, true);

            using (var response = await _requestInterface.SaveData(url, data))
            {
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                // The response is read as a whole log type, but only its Items collection is
                // returned to the caller.
                return parser.ParseData<CoreLogTypeDTO>(content).Items;
            }
        }

        public async Task<bool> DeleteCoreLog(string clientId, string projectId, string boreholeId, string coreLogId)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/borehole/{boreholeId}/logs/{coreLogId}";
            // Failure is reported as false rather than thrown, unlike the save methods.
            using (var response = await _requestInterface.DeleteData(url, null, null, true))
                return response.IsSuccessStatusCode;
        }

        public async Task<Cachable<IEnumerable<CoreLogDTO>>> GetCoreLogs(string clientId, string projectId, string boreholeId, DateTime? modifiedDate)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/borehole/{boreholeId}/logs";
            // This is the only read that passes modifiedDate along and returns the result wrapped
            // in Cachable.
            return await _requestInterface.Request<IEnumerable<CoreLogDTO>>(url, modifiedDate);
        }

        public async Task<IdDTO> SaveCoreLog(string clientId, string projectId, string boreholeId, CoreLogDTO coreLog)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/borehole/{boreholeId}/logs";

            // The camel-case contract resolver turns a property such as CoreLogId into coreLogId
            // in the request body; the response is deserialized back into an IdDTO.
            using (
                var response =
                    await _requestInterface.SaveData(url, Newtonsoft.Json.JsonConvert.SerializeObject(coreLog, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() })))
            {
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IdDTO>(content);
            }

        }

        public async Task<CoreLogTypeDTO> SaveCoreLogType(CoreLogTypeDTO coreLogType)
        {
            var url = $"boreholemetadata/v1/corelogging/types";

            using (
                var response =
                    await _requestInterface.PutData(url, Newtonsoft.Json.JsonConvert.SerializeObject(coreLogType, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() }), null, true))
            {
                var content = await response.Content.ReadAsStringAsync();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CoreLogTypeDTO>(content);
            }
        }

        public async Task<IEnumerable<CoreLogInfo>> SameLogsInProject(string logName, string projectId)
        {
            // The log name is inserted into the URL path unescaped.
            var url = $"boreholemetadata/v1/corelogging/project/{projectId}/loginfo/{logName}";
            return await _requestInterface.Request<IEnumerable<CoreLogInfo>>(url);
        }

        public async Task<IEnumerable<string>> ProjectLogNames(string projectId)
        {
            var url = $"boreholemetadata/v1/corelogging/project/{projectId}";
            return await _requestInterface.Request<IEnumerable<string>>(url);
        }

        public async Task<CoreLogDTO> GetCoreLog(string clientId, string projectId, string boreholeId, string coreLogId)
        {
            var url = $"boreholemetadata/v1/corelogging/client/{clientId}/project/{projectId}/borehole/{boreholeId}/logs/{coreLogId}";
            return await _requestInterface.Request<CoreLogDTO>(url);
        }

        public async Task<IEnumerable<CoreLogInfo>> UpdateAllLogsInProject(ShareProjectLogsDTO shareLogRequest, string projectId)
        {
            var url = $"boreholemetadata/v1/corelogging/project/{projectId}/shareLogs";

            // Sends the share request for the whole project and returns the CoreLogInfo list from
            // the response; a non-success status throws before the body is read.
            using (var response = await _requestInterface.SaveData(url, Newtonsoft.Json.JsonConvert.SerializeObject(shareLogRequest, new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() })))
            {
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<CoreLogInfo>>(content);
            }
        }
    }
}
