/*
 * Read side for borehole groups; it fetches the groups of one project asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;

namespace IXTADOR.Shared.Services.ClientResources
{
    public interface IBoreholeGroupReadModel
    {
        Task<IList<BoreholeGroups>> GetBoreholeGroups(string projectId);
    }
}
