/*
 * Declares asynchronous reads of report interval settings, either as a flat list for one borehole
 * within a project or as grouped entries for a whole project.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public interface IReportIntervalReadModel
    {
        Task<List<ReportIntervalSettingDto>> GetReportIntervalSettings(
            string projectId, string boreholeId);

        Task<List<GroupedReportIntervalSetting>> GetGroupedReportIntervals(
            string projectId);
    }
}
