/*
 * Redux message announcing that an external report collection was renamed; it carries the updated
 * collection and takes its ProjectId from that collection, so reading ProjectId needs a non-null
 * collection.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class ExternalReportCollectionRenamedMessage: Message, IProjectSpecific
    {
        public const string Type = "ExternalReportCollectionRenamedMessage";

        public string ProjectId => ExternalReportCollection.ProjectId;

        public ExternalReportCollection ExternalReportCollection { get; }

        public ExternalReportCollectionRenamedMessage(
            ExternalReportCollection externalReportCollection) : base(Type)
        {
            ExternalReportCollection = externalReportCollection;
        }
    }
}
