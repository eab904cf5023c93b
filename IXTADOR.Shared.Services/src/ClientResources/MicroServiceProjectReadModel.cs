/*
 * Fetches clients, projects, project trees, permission sets and project stats by building relative
 * service paths and handing them to the injected request interface, which returns the deserialized
 * result. Most methods make a single request and return its result unchanged. GetAreasForClient
 * builds on GetProjectsForClientInArea, which filters through ProjectIsValidForArea. The only
 * state is the request interface supplied to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public class MicroServiceProjectReadModel : IProjectReadModel
    {
        private readonly IMicroServiceRequestInterface _requestInterface;

        /// <summary>
        /// An area filter whose Id equals this value is treated like a null filter by
        /// ProjectIsValidForArea, so every project passes.
        /// </summary>
        private const long InvalidId = -1;

        public MicroServiceProjectReadModel(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }

        public async Task<IList<AreaLegacyData>> GetAreasForClient(Client client)
        {
            // Passing null as the area keeps every project of the client.
            var projects = await GetProjectsForClientInArea(client, null);

            var areas = new List<AreaLegacyData>();
            // Areas are deduplicated by ServerId, keeping the first project's area object and the
            // order in which projects arrived; for example, projects in areas with ServerIds 5, 7,
            // 5 give two areas, 5 then 7.
            var foundId = new HashSet<long>();
            foreach (var project in projects)
            {
                var area = project.Area;
                if (foundId.Contains(area.ServerId)) continue;
                foundId.Add(area.ServerId);
                areas.Add(area);
            }

            return areas;
        }

        public async Task<IList<Client>> GetClients()
        {
            const string microServiceUrl = "clientresources/v1/client";
            var clients = await _requestInterface.Request<IList<Client>>(microServiceUrl);
            // Clients without legacy data are collected first and removed in a second loop, so the
            // list is not changed while the first loop enumerates it.
            var toRemove = new List<Client>();
            foreach (var client in clients)
            {
                if (client.LegacyData == null)
                {
                    toRemove.Add(client);
                }
            }
            foreach (var client in toRemove)
            {
                clients.Remove(client);
            }
            return clients;
        }

        public async Task<IList<Project>> GetProjectsForClientInArea(Client client, AreaLegacyData areaToFilter)
        {
            var microServiceUrl = $"clientresources/v1/client/{client._id}/project";
            var projects = await _requestInterface.Request<IList<Project>>(microServiceUrl);
            var filteredProjects = new List<Project>();
            foreach(var project in projects)
            {
                if(ProjectIsValidForArea(project, areaToFilter))
                {
                    // Each kept project gets the passed client object set on it, replacing
                    // whatever client it came with.
                    project.Client = client;
                    filteredProjects.Add(project);
                }
            }
            return filteredProjects;
        }

        private bool ProjectIsValidForArea(Project project, AreaLegacyData area)
        {
            // A project matches when no filter is given, when the filter's Id is InvalidId, or
            // when its area's ServerId equals the filter's ServerId; the wildcard check reads Id
            // while the match compares ServerId.
            return area == null || area.Id == InvalidId || project.Area.ServerId == area.ServerId;
        }

        public async Task<IList<Project>> GetProjects()
        {
            const string microServiceUrl = "clientresources/v1/project";
            return await _requestInterface.Request<IList<Project>>(microServiceUrl);
        }

        public async Task<IList<Project>> GetProjectsWithClientDetails()
        {
            const string microServiceUrl = "clientresources/v1/project/clientDetail";
            return await _requestInterface.Request<IList<Project>>(microServiceUrl);

        }

        public async Task<Project> GetProject(string projectId)
        {
            var microServiceUrl = $"clientresources/v1/project/{projectId}";
            return await _requestInterface.Request<Project>(microServiceUrl);
        }

        public async Task<Project> GetProject(int legacyProjectId)
        {
            // Looks up by the legacy numeric ProjectID through a $filter query; the response is a
            // list, and only its first element is returned, or null when nothing matches.
            var microServiceUrl = $"clientresources/v1/project?$filter=eq(legacyData.ProjectID,{legacyProjectId})";
            var project = (await _requestInterface.Request<List<Project>>(microServiceUrl)).FirstOrDefault();
            return project;
        }


        public async Task<ProjectTree> GetProjectTree(string projectId)
        {
            var microServiceUrl = $"clientresources/v1/project/{projectId}/tree";
            var projectList = await _requestInterface.Request<List<ProjectTree>>(microServiceUrl);
            // The tree endpoint answers with a list; only the first entry is returned, and a null
            // response gives null instead of throwing.
            return projectList?.FirstOrDefault();
        }

        public async Task<ProjectPermissionSet> GetPermissionSet(string projectId)
        {
            var microServiceUrl = $"clientresources/v1/project/{projectId}/permissionset";
            return await _requestInterface.Request<ProjectPermissionSet>(microServiceUrl);
        }

        public async Task<IList<BoreholeInformation>> GetProjectInformation(string projectId)
        {
            // Unlike the other methods, this calls the filemanagement service instead of
            // clientresources.
            var microServiceUrl = $"filemanagement/v1/project/{projectId}/stats";
            var stats = await _requestInterface.Request<IList<BoreholeInformation>>(microServiceUrl);
            return stats;
        }

    }
}
