/*
 * Reads and writes lithology rock types and per-project core log schemas through an injected
 * IMicroServiceRequestInterface. Reads use its generic Request call. Writes serialize a body with
 * JsonResponseParser, post it with SaveData, throw on a non-success status and parse the reply
 * with the same parser. Rock types travel wrapped in RockTypeHolder in both directions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;

namespace IXTADOR.Shared.Services.Lithology
{
    public class RockTypeReadModel : IRockTypeReadModel
    {
        /// <summary>
        /// Supplied by the constructor; every request in this class goes through it.
        /// </summary>
        private IMicroServiceRequestInterface _requestInterface;

        public RockTypeReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        /// <summary>
        /// Get all rock types
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<RockType>> GetRockTypes()
        {
            // AddRockTypes posts to this same path.
            const string requestPath = "/boreholemetadata/v1/corelogging/type/lithology";
            var result = await _requestInterface
                .Request<RockTypeHolder>(requestPath);

            // Only the list is returned; the holder is discarded.
            return result.Items;
        }

        /// <summary>
        /// Get core log schema.
        /// </summary>
        /// <returns></returns>
        public async Task<CoreLogSchemaDTO> GetProjectSchema(string clientId, string projectId, DateTime? modifiedDate)
        {
            // IDs are joined into the path as given, so client "c1" and project "p1" give
            // .../client/c1/project/p1/schema/lithology.
            string requestPath = "/boreholemetadata/v1/corelogging/client/" + clientId + "/project/" + projectId + "/schema/lithology";
            var result = await _requestInterface
                .Request<CoreLogSchemaDTO>(requestPath);

            return result;
        }

        public async Task<CoreLogSchemaDTO> SaveProjectSchema(string clientId, string projectId, CoreLogSchemaDTO schema)
        {
            var path = "/boreholemetadata/v1/corelogging/client/" + clientId + "/project/" + projectId + "/schema/lithology";
            var jsonParser = new JsonResponseParser();
            // Serialized with the flags true, true, whereas AddRockTypes passes false, true.
            var postBody =
                jsonParser.SerializeData<CoreLogSchemaDTO>(
                    schema, true, true);
            // The using block disposes the response after its body has been read.
            using (var response = await _requestInterface.SaveData(path, postBody))
            {
                // Throws HttpRequestException on a non-success status, before any body is parsed.
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();

                return jsonParser.ParseData<CoreLogSchemaDTO>(responseBody);
            }
        }

        /// <summary>
        /// Adds a list of new rock types to the database. 
        /// </summary>
        /// <param name="rockTypes">List of new rock types to be added</param>
        /// <returns></returns>
        public async Task<IEnumerable<RockType>> AddRockTypes(IEnumerable<RockType> rockTypes)
        {
            const string path = "/boreholemetadata/v1/corelogging/type/lithology";
            // Wrapped so the posted body has the same RockTypeHolder shape that GetRockTypes
            // reads.
            var rockTypeHolder = new RockTypeHolder() { Items = rockTypes };
            var jsonParser = new JsonResponseParser();
            var postBody = jsonParser.SerializeData(rockTypeHolder, false, true);

            using (var response = await _requestInterface.SaveData(path, postBody))
            {
                response.EnsureSuccessStatusCode();
                var responseBody = await response.Content.ReadAsStringAsync();

                var result = jsonParser.ParseData<RockTypeHolder>(responseBody);
                // Returns the rock types parsed from the reply, not the objects that were passed
                // in.
                return result.Items;
            }
        }
    }
}
