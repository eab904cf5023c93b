/*
 * Declares an asynchronous read of the report availability entries for one project id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public interface IReportAvailabilityReadModel
    {
        Task<List<ReportAvailabilityModel>> ForProject(string projectId);
    }
}
