/*
 * Declares creation and deletion of report interval settings at borehole or project scope.
 * Borehole calls take both a project id and a borehole id. Each call takes the setting to act on
 * and returns a list of settings rather than nothing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public interface IReportIntervalWriteModel
    {
        Task<List<ReportIntervalSettingDto>> CreateForBorehole(
            string projectId, string boreholeId, ReportIntervalSettingDto saveModel);

        Task<List<ReportIntervalSettingDto>> CreateForProject(
            string projectId, ReportIntervalSettingDto saveModel);

        Task<List<ReportIntervalSettingDto>> DeleteForBorehole(
            string projectId, string boreholeId, ReportIntervalSettingDto saveModel);

        Task<List<ReportIntervalSettingDto>> DeleteForProject(
            string projectId, ReportIntervalSettingDto saveModel);
    }
}
