/*
 * Message announcing one imported report. Its borehole id for IBoreholeSpecific is read from the
 * report on each access and kept out of JSON by JsonIgnore, so a null report makes BoreholeId
 * throw when read.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public class AddImportedReport : Message, IBoreholeSpecific
    {
        public const string Type = "AddImportedReport";

        public AddImportedReport(ImportedReport importedReport) : base(Type)
        {
            ImportedReport = importedReport;
        }

        [JsonIgnore]
        public string BoreholeId => ImportedReport.BoreholeId;

        public ImportedReport ImportedReport { get; }
    }
}
