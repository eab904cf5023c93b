/*
 * Creates and deletes report interval settings at project or borehole scope through the injected
 * request interface. The create calls pass the path and DTO to SaveData and return its list
 * unchanged. The delete calls send the DTO with DeleteData, then check the status and deserialize
 * the response body here, so an error status becomes an exception at this layer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Newtonsoft.Json;

namespace IXTADOR.Shared.Services.Report;

public class MicroServiceReportIntervalWriteModel(IMicroServiceRequestInterface requestInterface) : IReportIntervalWriteModel
{
    public Task<List<ReportIntervalSettingDto>> CreateForBorehole(string projectId, string boreholeId, ReportIntervalSettingDto saveModel)
    {
        var url = ReportUrlResolver.PostReportIntervalUrl(projectId, boreholeId);
        return requestInterface.SaveData<ReportIntervalSettingDto>(url, saveModel, false);
    }

    public Task<List<ReportIntervalSettingDto>> CreateForProject(string projectId, ReportIntervalSettingDto saveModel)
    {
        var url = ReportUrlResolver.PostReportIntervalUrl(projectId);
        return requestInterface.SaveData<ReportIntervalSettingDto>(url, saveModel, false);
    }

    /// <summary>
    /// The path is identical to the create path for the same ids, so which operation runs depends
    /// only on calling DeleteData rather than SaveData.
    /// </summary>
    public async Task<List<ReportIntervalSettingDto>> DeleteForBorehole(string projectId, string boreholeId, ReportIntervalSettingDto model)
    {
        var url = ReportUrlResolver.DeleteReportIntervalUrl(projectId, boreholeId);

        var response = await requestInterface.DeleteData<ReportIntervalSettingDto>(url, model);

        // Throws HttpRequestException on a non-success status, so an error body is never parsed as
        // a setting list.
        response.EnsureSuccessStatusCode();

        var content = await response.Content.ReadAsStringAsync();

        return JsonConvert.DeserializeObject<List<ReportIntervalSettingDto>>(content)!;
    }

    /// <summary>
    /// Same flow as DeleteForBorehole, with the project-wide path that omits the borehole segment.
    /// </summary>
    public async Task<List<ReportIntervalSettingDto>> DeleteForProject(string projectId, ReportIntervalSettingDto model)
    {
        var url = ReportUrlResolver.DeleteReportIntervalUrl(projectId);

        var response = await requestInterface.DeleteData<ReportIntervalSettingDto>(url, model);

        response.EnsureSuccessStatusCode();

        var content = await response.Content.ReadAsStringAsync();

        return JsonConvert.DeserializeObject<List<ReportIntervalSettingDto>>(content)!;
    }
}
