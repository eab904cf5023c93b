/*
 * Starts spectral classification and mineral product generation for a whole project and queries
 * generation status; both start calls return a list of strings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    public interface IClassificationProductModel
    {
        Task<List<string>> StartProjectSpectralClassificationProductGeneration(string projectId);
        /// <summary>
        /// includeChanges is optional and defaults to null, leaving that choice to the
        /// implementation.
        /// </summary>
        Task<List<ClassificationProductStatus>> GetProjectSpectralClassificationProductStatus(string projectId, bool? includeChanges = null);
        Task<List<string>> StartProjectMineralProductGeneration(string projectId);
    }
}
