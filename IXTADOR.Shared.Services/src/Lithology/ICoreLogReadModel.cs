/*
 * Declares the core log service calls. These cover log types, project schemas keyed by client,
 * project and type key, and adding items. They also cover per-borehole core logs, which can be
 * listed, fetched, saved and deleted, and project-wide lookups by log name.
 */
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Lithology
{
    public interface ICoreLogReadModel
    {
        Task<IEnumerable<CoreLogTypeDTO>> GetCoreLogTypes();
        Task<CoreLogTypeDTO> SaveCoreLogType(CoreLogTypeDTO coreLogType);
        Task<CoreLogSchemaDTO> GetProjectSchema(string clientId, string projectId, string typeKey, DateTime? modifiedDate);
        Task<CoreLogSchemaDTO> SaveProjectSchema(string clientId, string projectId, string typeKey, CoreLogSchemaDTO schema);
        Task<IEnumerable<CoreLogItemDTO>> AddItems(string typeKey, IEnumerable<ICoreLogItem> items, string projectId);
        /// <summary>
        /// Only this list is wrapped in Cachable and takes a modified date; GetCoreLog for a single
        /// log does neither.
        /// </summary>
        Task<Cachable<IEnumerable<CoreLogDTO>>> GetCoreLogs(string clientId, string projectId, string boreholeId, DateTime? modifiedDate);
        Task<IdDTO> SaveCoreLog(string clientId, string projectId, string boreholeId, CoreLogDTO coreLog);
        Task<bool> DeleteCoreLog(string clientId, string projectId, string boreholeId, string coreLogId);
        Task<IEnumerable<CoreLogInfo>> SameLogsInProject(string logName, string projectId);
        Task<IEnumerable<string>> ProjectLogNames(string projectId);
        Task<CoreLogDTO> GetCoreLog(string clientId, string projectId, string boreholeId, string coreLogId);
        Task<IEnumerable<CoreLogInfo>> UpdateAllLogsInProject(ShareProjectLogsDTO coreLog, string projectId);
    }
}
