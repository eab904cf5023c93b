/*
 * Creates, updates and deletes a project's workspaces through the request interface. Each method
 * resolves its URL, sends the call, and lets EnsureSuccessStatusCode throw HttpRequestException on
 * a non-success status before any body is read. Create and update return the workspace
 * deserialized from the response, not the object passed in.
 */
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using static IXTADOR.Shared.Services.General.Parsing.JsonSerializerSettingOptions;

namespace IXTADOR.Shared.Services.Workspace
{
    internal class MicroserviceWorkspaceWriteModel :
        IWorkspaceWriteModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        public MicroserviceWorkspaceWriteModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<WorkspaceDTO> CreateWorkspace(string projectId, WorkspaceDTO workspace)
        {
            var url = WorkspaceUrlResolver.CreateWorkspace(projectId);
            // Create serializes the workspace itself with camelCase property names and the
            // persistor converters; update instead passes the object to PutData.
            var settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();
            settings.Converters = JsonSerializerSettingOptions.JsonPersistorSettings.Converters;
            // JsonIgnore members such as ImportedReports are left out of the sent JSON.
            var resp = await _requestInterface.SaveData(url, JsonConvert.SerializeObject(workspace, settings));
            resp.EnsureSuccessStatusCode();
            var content = await resp.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<WorkspaceDTO>(content, JsonSerializerSettingOptions.JsonResponseDeserializeSettings);
        }

        public async Task<WorkspaceDTO> UpdateWorkspace(string projectId, string workspaceId, WorkspaceDTO workspace)
        {
            var url = WorkspaceUrlResolver.UpdateWorkspace(projectId, workspaceId);
            var resp = await _requestInterface.PutData(url, workspace);
            resp.EnsureSuccessStatusCode();
            var content = await resp.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<WorkspaceDTO>(content, JsonSerializerSettingOptions.JsonResponseDeserializeSettings);
        }

        public async Task DeleteWorkspace(string projectId, string workspaceId)
        {
            var url = WorkspaceUrlResolver.DeleteWorkspace(projectId, workspaceId);

            // Delete is the only one of these calls that asks the request interface to retry.
            var resp = await _requestInterface.DeleteData(url, retry: true);
            resp.EnsureSuccessStatusCode();
        }
    }
}
