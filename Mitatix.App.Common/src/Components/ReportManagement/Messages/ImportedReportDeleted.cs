/*
 * Message confirming an imported report is gone, dispatched by DeleteImportedReport. Like
 * AddImportedReport, it exposes the report's borehole id as a derived, JSON-ignored property for
 * IBoreholeSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public class ImportedReportDeleted : Message, IBoreholeSpecific
    {
        public const string Type = "ImportedReportDeleted";

        public ImportedReportDeleted(ImportedReport importedReport) : base(Type)
        {
            ImportedReport = importedReport;
        }
        [JsonIgnore]
        public string BoreholeId => ImportedReport.BoreholeId;

        public ImportedReport ImportedReport { get; }
    }
}
