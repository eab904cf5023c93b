/*
 * Defines the message dispatched after one borehole's report has been deleted from a shared
 * external report collection. It exposes both the project id and the borehole id through the
 * project- and borehole-specific interfaces.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public class SingleExternalReportDeletedMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        public const string Type = "SingleExternalReportDeletedMessage";

        public SingleExternalReportDeletedMessage(ExternalReportCollection externalReportCollection, string boreholeId) : base(Type)
        {
            // Copied at construction, so a null collection throws here rather than on a later
            // read.
            ProjectId = externalReportCollection.ProjectId;
            ExternalReportCollection = externalReportCollection;
            BoreholeId = boreholeId;
        }

        public string ProjectId { get;  }

        public string BoreholeId { get; } 

        public ExternalReportCollection ExternalReportCollection { get;  }
    }
}
