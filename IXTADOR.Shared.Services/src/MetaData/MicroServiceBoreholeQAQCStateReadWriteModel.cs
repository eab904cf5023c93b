/*
 * Wraps the borehole QA/QC state endpoints of a metadata microservice: reading one borehole's
 * state, reading every state in a project, and marking depth-point editing as complete. Each
 * method builds a relative URL from its ids and awaits the shared request interface, returning the
 * deserialized result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;

namespace IXTADOR.Shared.Services.MetaData
{
    public class MicroServiceBoreholeQAQCStateReadWriteModel : IBoreholeQAQCStateReadWriteModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroServiceBoreholeQAQCStateReadWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<BoreholeQAQCStateDto> BoreholeQAQCState(string projectId, string boreholeId)
        {
            var url = "boreholemetadata/v1/project/" + projectId + "/borehole/" + boreholeId + "/qaqcstate";
            return await _requestInterface.Request<BoreholeQAQCStateDto>(url);
        }

        public async Task<string> CompleteBoreholeDepthPointEditing(string projectId, string boreholeId)
        {
            var url = "boreholemetadata/v1/project/" + projectId + "/borehole/" + boreholeId + "/qaqcstate/completedepthpoints";
            // The body is a literal empty JSON object, and the response comes back as a string.
            return await _requestInterface.Post<string>(url, "{}");
        }

        public async Task<List<BoreholeQAQCStateDto>> ProjectQAQCState(string projectId)
        {
            // The project-wide query puts qaqcstate before the project id, unlike the per-borehole
            // path, and returns a list.
            var url = "boreholemetadata/v1/qaqcstate/projectId/" + projectId;
            return await _requestInterface.Request<List<BoreholeQAQCStateDto>>(url);      
        }
    }
}
