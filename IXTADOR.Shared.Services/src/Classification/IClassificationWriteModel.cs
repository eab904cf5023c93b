/*
 * Writes classification mappings at project or borehole level and deletes downstream products;
 * each call reports its outcome as a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    public interface IClassificationWriteModel
    {
        Task<bool> SetProjectClassification(string projectId, List<ClassificationMapping> classifications);
        Task<bool> SetClassification(string projectId, string boreholeId, List<ClassificationMapping> classifications);
        /// <summary>
        /// Narrows the deletion by borehole, Sensor and an integer library file type id.
        /// </summary>
        Task<bool> DeleteDownStreamProducts(string projectId, string boreholeId, Sensor sensor, int libraryFileTypeId);
    }
}
