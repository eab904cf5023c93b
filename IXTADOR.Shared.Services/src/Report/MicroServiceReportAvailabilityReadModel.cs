/*
 * Fetches which reports are available for a project: ReportUrlResolver builds the path, and the
 * injected request interface performs the call and deserializes the list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report;

public class MicroServiceReportAvailabilityReadModel(IMicroServiceRequestInterface requestInterface) : IReportAvailabilityReadModel
{
    public Task<List<ReportAvailabilityModel>> ForProject(string projectId)
    {
        var url = ReportUrlResolver.GetReportAvailabilityUrl(projectId);
        return requestInterface.Request<List<ReportAvailabilityModel>>(url);
    }
}
