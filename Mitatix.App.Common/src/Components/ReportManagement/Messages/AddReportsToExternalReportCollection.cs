/*
 * Message pairing an external report collection with the imported reports meant for it, scoped by
 * project through IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public class AddReportsToExternalReportCollection : Message, IProjectSpecific
    {
        public const string Type = "AddReportsToExternalReportCollection";
        public AddReportsToExternalReportCollection(
            IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection externalReportCollection,
            System.Collections.Generic.IEnumerable<ImportedReport> importedReports) : base(Type)
        {
            ExternalReportCollection = externalReportCollection;
            ImportedReports = importedReports;
        }
        public IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection ExternalReportCollection { get; }
        public System.Collections.Generic.IEnumerable<ImportedReport> ImportedReports { get; }
        /// <summary>
        /// Reads the project id from the collection on every access rather than storing it, so the
        /// collection must be non-null whenever ProjectId is read. ImportedReports is kept as the
        /// given enumerable reference, not copied into a list.
        /// </summary>
        public string ProjectId
        {
            get
            {
                return ExternalReportCollection.ProjectId;
            }
        }
    }
}
