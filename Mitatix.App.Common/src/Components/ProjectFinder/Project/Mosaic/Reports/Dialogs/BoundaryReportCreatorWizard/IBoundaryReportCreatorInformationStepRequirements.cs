/*
 * Lists what the information step of the boundary report wizard must supply. That is the report
 * name and description, whether to import into an existing or a new report group, and two external
 * report collection values, ExternalReportCollection and SelectedExternalReportCollection.
 */
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard
{
    public interface IBoundaryReportCreatorInformationStepRequirements
    {
        bool ImportIntoExistingReportGroup { get; }
        bool ImportIntoNewReportGroup { get; }
        ExternalReportCollection SelectedExternalReportCollection { get; }
        string ReportDescription { get; }
        ExternalReportCollection ExternalReportCollection { get; }
        string ReportName { get; }
    }
}
