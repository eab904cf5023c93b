/*
 * Message that carries an external report collection together with the reports imported into it,
 * so that a handler can add them to borehole items. It is marked as project-specific through
 * IProjectSpecific.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages {
    class AddExternalReportToBoreholeItems : Message, IProjectSpecific {
        public const string Type = nameof(AddExternalReportToBoreholeItems);

        public AddExternalReportToBoreholeItems(
            ExternalReportCollection externalReportCollection,
            IEnumerable<ImportedReport> importedReports)
            : base(Type) {
            ExternalReportCollection = externalReportCollection;
            ImportedReports = importedReports;
        }

        public ExternalReportCollection ExternalReportCollection { get; }
        public IEnumerable<ImportedReport> ImportedReports { get; }

        /// <summary>
        /// This value is read from the collection on every access instead of being stored, so it
        /// always matches that object's ProjectId and needs a non-null collection.
        /// </summary>
        public string ProjectId => ExternalReportCollection.ProjectId;
    }
}
