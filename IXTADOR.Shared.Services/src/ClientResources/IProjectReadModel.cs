/*
 * Read-only project queries: clients and their areas, projects filtered by client and area, single
 * projects by string or legacy integer id, and the project tree, permission set and per-borehole
 * information.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IProjectReadModel
    {
        Task<IList<Project>> GetProjectsForClientInArea(Client client, AreaLegacyData area);

        Task<IList<Client>> GetClients();

        Task<IList<AreaLegacyData>> GetAreasForClient(Client client);

        Task<IList<Project>> GetProjects();

        /// <summary>
        /// Variant of GetProjects whose results also carry client details.
        /// </summary>
        Task<IList<Project>> GetProjectsWithClientDetails();

        Task<Project> GetProject(string projectId);

        Task<Project> GetProject(int legacyProjectId);

        Task<ProjectTree> GetProjectTree(string projectId);

        Task<ProjectPermissionSet> GetPermissionSet(string projectId);

        Task<IList<BoreholeInformation>> GetProjectInformation(string projectId);
    }
}
