/*
 * Lists what the information step of the cluster report wizard must supply: name, description,
 * whether to import into an existing or new report group, and the external report collections
 * involved.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    public interface IClusterReportCreatorInformationStepRequirements
    {
        bool ImportIntoExistingReportGroup { get; }
        bool ImportIntoNewReportGroup { get; }
        ExternalReportCollection SelectedExternalReportCollection { get; }
        string ReportDescription { get; }
        ExternalReportCollection ExternalReportCollection { get; }
        string ReportName { get; }
    }
}
