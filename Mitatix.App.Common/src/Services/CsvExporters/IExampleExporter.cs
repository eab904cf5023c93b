/*
 * Exports CSV templates and filled examples for four formats: single series, stacked series,
 * lithology and boundary report. There is one method for each template and each example.
 */
namespace Mitatix.App.Common.Services.CsvExporters
{
    public interface IExampleExporter
    {
        void ExportSingleSeriesTemplate();
        void ExportStackedSeriesTemplate();
        void ExportLithologyTemplate();
        void ExportBoundaryReportTemplate();
        void ExportSingleSeriesExample();
        void ExportStackedSeriesExample();
        void ExportLithologyExample();
        void ExportBoundaryReportExample();
    }
}
