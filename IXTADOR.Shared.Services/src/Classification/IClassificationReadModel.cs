/*
 * Reads classification mappings for one borehole, or through the overload without a borehole id,
 * for a whole project.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;

namespace IXTADOR.Shared.Services.Classification
{
    public interface IClassificationReadModel
    {
        Task<List<ClassificationMapping>> GetClassification(string projectId, string boreholeId);
        Task<List<ClassificationMapping>> GetClassification(string projectId);
    }
}
