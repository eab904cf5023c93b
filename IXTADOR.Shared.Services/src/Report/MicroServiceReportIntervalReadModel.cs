/*
 * Reads report interval settings through the injected request interface, either all intervals for
 * one borehole or the project's intervals in grouped form, with each path built by
 * ReportUrlResolver.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report;

public class MicroServiceReportIntervalReadModel(IMicroServiceRequestInterface requestInterface) : IReportIntervalReadModel
{
    public Task<List<ReportIntervalSettingDto>> GetReportIntervalSettings(string projectId, string boreholeId)
    {
        var url = ReportUrlResolver.GetReportIntervalUrl(projectId, boreholeId);
        return requestInterface.Request<List<ReportIntervalSettingDto>>(url);
    }

    /// <summary>
    /// No grouping happens in this class; the list is returned in the shape the service sends.
    /// </summary>
    public Task<List<GroupedReportIntervalSetting>> GetGroupedReportIntervals(string projectId)
    {
        var url = ReportUrlResolver.GetGroupedReportIntervalUrl(projectId);
        return requestInterface.Request<List<GroupedReportIntervalSetting>>(url);
    }
}
