/*
 * Exposes a read-only pairing of a report file type id and a report name.
 */
namespace IXTADOR.Shared.Services.Report.DataTransferObjects
{
    public interface IReportTypeAssociation
    {
        int ReportFileTypeId { get; }

        string ReportName { get; }
    }
}
