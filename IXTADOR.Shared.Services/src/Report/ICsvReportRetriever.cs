/*
 * Declares three asynchronous reads from one file key: the report file, a CSV parser for a
 * borehole, and a string for export that also takes a borehole name.
 */
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Files;

namespace IXTADOR.Shared.Services.Report
{
    public interface ICsvReportRetriever
    {
        Task<IFile> ReportFileFor(IFileKey fileKey);
        Task<CsvParser> ForBorehole(IFileKey fileKey);

        Task<string> ForBoreholeToBeExported(IFileKey fileKey, string boreholeName);
    }
}
