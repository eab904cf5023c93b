/*
 * Report export entry points, overloaded by input: request params, imported reports with legend
 * colours, a borehole report model with a formatter pipeline, or a boundary view config. Overloads
 * that return Task<string> hand back a string. The ones that return a plain Task give the caller
 * no value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mitatix.App.Common.Components.ReportManagement;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Lithology.DataTransferObject;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Services.Report
{
    public interface IReportExporter
    {
        Task<string> Export(ReportExportRequestParams exportParams);
        Task<string> ExportImportedReport(ImportedReport importedReport, List<IMineralColour> legendItems);
        /// <summary>
        /// Exports several imported reports together, sharing one list of legend colours.
        /// </summary>
        Task<string> ExportImportedReports(IEnumerable<ImportedReport> importedReport, List<IMineralColour> legendItems);
        Task<string> Export(BoreholeReportModel boreholeReportModel, ReportFormatterPipeLine pipeLine);
        Task<string> Export(BoundaryViewConfig boundaryView);
        /// <summary>
        /// Takes several borehole ids together with one boundary view config and returns no string.
        /// </summary>
        Task Export(string projectId, IEnumerable<string> boreholes, BoundaryViewConfig boundaryViews);
        /// <summary>
        /// The parameter order differs from the next overload: here the sensor comes before
        /// fileTypeId. Check the order when calling, because the two take similar arguments.
        /// </summary>
        Task Export(string projectId, Sensor sensor, string fileTypeId, string interval, ReportFormatterPipeLine pipeLine, List<IMineralColour> legendItems);
        /// <summary>
        /// Covers many boreholes for one sensor, file type and interval, and takes no legend items.
        /// </summary>
        Task Export(string projectId, string fileTypeId, string interval, Sensor sensor, IEnumerable<string> boreholeIds, ReportFormatterPipeLine pipeline);
    }
}
