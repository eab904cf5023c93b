/*
 * Declares listing and bulk-adding rock types, plus reading and saving a project's core log schema
 * by client and project id, without the type key that ICoreLogReadModel uses.
 */
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Lithology
{
    public interface IRockTypeReadModel
    {
        Task<IEnumerable<RockType>> GetRockTypes();
        Task<CoreLogSchemaDTO> GetProjectSchema(string clientId, string projectId, DateTime? modifiedDate);
        Task<CoreLogSchemaDTO> SaveProjectSchema(string clientId, string projectId, CoreLogSchemaDTO schema);
        Task<IEnumerable<RockType>> AddRockTypes(IEnumerable<RockType> rockTypes);
    }
}
