/*
 * Bundles the read-only inputs for fetching a depth report: a file key, a report type and two
 * flags.
 */
using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report
{
    public interface IReportRetrievalRequest
    {
        IFileKey FileKey { get; }

        ReportType ReportType { get; }

        bool IsZeroNull { get; }
        
        bool IsChipReport { get; }
    }
}
