using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report
{
    /// <summary>
    /// Carries what a report fetch needs: file, report type, zero-as-missing and chip mode.
    /// </summary>
    public class DefaultRetrievalRequest : IReportRetrievalRequest
    {
        public IFileKey FileKey { get; set; }

        public ReportType ReportType { get; set; }
        public bool IsZeroNull { get; set; }
        public bool IsChipReport { get; set; }
    }
}
