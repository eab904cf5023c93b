/*
 * Reads report products for one borehole, or for a whole project as a dictionary keyed by string.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Files
{
    public interface IBoreholeProductReadModel
    {
        Task<BoreholeReportProductModel> GetReportsForBorehole(string boreholeId);
        Task<Dictionary<string, ProjectReportProducts>> GetReportsForProject(string projectId);
    }
}
