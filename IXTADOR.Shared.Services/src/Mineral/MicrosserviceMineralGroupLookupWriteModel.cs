/*
 * Saves a new mineral group for a project. It converts the group to its save format, PUTs it to a
 * project-specific URL and returns the group that the service sends back.
 */
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Mineral
{
    internal class MicrosserviceMineralGroupLookupWriteModel : IMineralGroupLookupWriteModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicrosserviceMineralGroupLookupWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<MineralGroup> AddMineralGroup(string projectId, MineralGroup mineralGroup)
        {
            string url = MineralUrlResolver.GetAddMineralGroupUrl(projectId);
            MineralGroupSaveFormat format = mineralGroup.ToSaveFormat();

            var response = await _requestInterface.PutData(url, format);

            // A non-success status throws HttpRequestException before the body is read, so a group
            // is never built from an error response.
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<MineralGroup>(content);
        }
    }
}
