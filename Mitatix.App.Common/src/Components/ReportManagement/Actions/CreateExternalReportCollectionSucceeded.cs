/*
 * Defines the message dispatched after the service has created an external report collection. It
 * carries both the id the caller sent and the collection the service returned, and takes its
 * project id from the returned collection.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateExternalReportCollectionSucceeded : Message, IProjectSpecific, IExternalReportCollectionSucceeded
    {
        public const string Type = "CreateExternalReportCollectionSucceeded";

        public CreateExternalReportCollectionSucceeded(string externalReportCollectionId, 
                                                       ExternalReportCollection externalReportType) : base(Type)
        {
            OriginalId = externalReportCollectionId;
            ExternalReportCollection = externalReportType;
        }

        /// <summary>
        /// Kept separately because ExternalReportCollection holds the service's returned
        /// collection, not the one whose id this is.
        /// </summary>
        public string OriginalId { get; }

        public ExternalReportCollection ExternalReportCollection { get; }


        public string ProjectId => ExternalReportCollection.ProjectId;
    }
}
