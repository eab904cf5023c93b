/*
 * Project-scoped message that delivers an external report collection after a successful request,
 * together with the id it came from.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    public interface IExternalReportCollectionSucceeded : IProjectSpecific
    {
        ExternalReportCollection ExternalReportCollection { get; }

        /// <remarks>May be null for backwards compatibility.</remarks>
        string OriginalId { get; }
    }
}
