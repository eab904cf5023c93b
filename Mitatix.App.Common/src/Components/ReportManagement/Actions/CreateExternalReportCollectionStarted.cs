/*
 * Defines the started and failed messages that bracket the creation of an external report
 * collection. Both messages carry the collection and implement IProjectSpecific by exposing its
 * ProjectId. The failed message also carries the exception that caused the failure.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class CreateExternalReportCollectionStarted : Message, IProjectSpecific
    {
        public const string Type = "CreateExternalReportCollectionStarted";
        

        public CreateExternalReportCollectionStarted(ExternalReportCollection externalReportCollection) : base(Type)
        {
            ExternalReportCollection = externalReportCollection;
        }


        public ExternalReportCollection ExternalReportCollection { get; }

        /// <summary>
        /// Read from the wrapped collection on each access rather than stored, so a null collection
        /// throws only when ProjectId is read.
        /// </summary>
        public string ProjectId => ExternalReportCollection.ProjectId;
    }

    public class CreateExternalReportCollectionFailed : Message, IProjectSpecific
    {
        public const string Type = "CreateExternalReportCollectionFailed";


        public CreateExternalReportCollectionFailed(ExternalReportCollection externalReportCollection, System.Exception exception) : base(Type)
        {
            ExternalReportCollection = externalReportCollection;
            Exception = exception;
        }


        public ExternalReportCollection ExternalReportCollection { get; }
        /// <summary>
        /// Either a service error or the exception raised when no FileTypeId was allocated.
        /// </summary>
        public System.Exception Exception { get; }

        public string ProjectId => ExternalReportCollection.ProjectId;
    }
}
