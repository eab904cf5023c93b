/*
 * Reads borehole records from the client-resources service through the injected request interface.
 * It can return all boreholes of a project, or one borehole looked up either by its string ID or
 * by its legacy integer ID.
 */
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class MicroserviceBoreholeReadModel : IBoreholeReadModel
    {
        private IMicroServiceRequestInterface _requestInterface;

        public MicroserviceBoreholeReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IEnumerable<Borehole>> BoreholesForProject(string projectId)
        {
            return await _requestInterface.Request<IList<Borehole>>($@"clientresources/v1/project/{projectId}/borehole");
        }

        public async Task<Borehole> GetBorehole(int legacyBoreholeId)
        {
            // A legacy ID has no direct resource path, so the lookup runs a filtered list query on
            // legacyData.boreholeID and the reply comes back as a list.
            string path = $@"clientresources/v1/borehole?$filter=eq(legacyData.boreholeID,{legacyBoreholeId})";
            var bh = await _requestInterface.Request<List<Borehole>>(path);

            // Takes the first match, or null when the filter matches nothing.
            return bh.FirstOrDefault();
        }

        public async Task<Borehole> GetBorehole(string boreHoleId)
        {
            return await _requestInterface.Request<Borehole>($@"clientresources/v1/borehole/{boreHoleId}");
        } 
    }
}
