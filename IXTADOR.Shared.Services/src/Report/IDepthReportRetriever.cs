/*
 * Declares depth-report building in two forms: synchronously from a data string and a report type,
 * or asynchronously from a retrieval request. IntervalsForData takes the same inputs as the first
 * form but returns interval models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report.DataTransferObjects;

namespace IXTADOR.Shared.Services.Report
{
    public interface IDepthReportRetriever
    {
        DefaultDepthReport ReportForData(string data, ReportType reportType);

        Task<DefaultDepthReport> ReportForBorehole(IReportRetrievalRequest retrievalRequest);

        List<SpecificIntervalModel> IntervalsForData(string data, ReportType reportType);
    }
}
