/*
 * Message asking for one external report collection to be removed, scoped by project through
 * IProjectSpecific.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ReportManagement.Messages
{
    public class DeleteExternalReportCollection : Message, IProjectSpecific
    {
        public const string Type = "DeleteExternalReportCollection";
        public DeleteExternalReportCollection(IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection reportGroup): base(Type)
        {

            ExternalReportCollection = reportGroup;
        }
        public IXTADOR.Shared.Services.BoreholeMetadataService.ExternalReportCollection ExternalReportCollection { get; }
        /// <summary>
        /// Derived from the stored collection at each read, so a message built with a null
        /// collection throws here rather than at construction.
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
