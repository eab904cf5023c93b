/*
 * Holds the state of the information step in the three-band report wizard: ids, name, description,
 * report group import choice, selected report type, and the collections involved.
 */
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ReportManagement.Imports;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    public interface IThreeBandReportInformationRequirements
    {
        string ProjectId { get; }
        string BoreholeId { get; }
        string ReportName { get; }
        string ReportDescription { get; }
        ExternalReportCollection ExternalReportCollection { get; set; }
        bool ImportIntoExistingReportGroup { get; set; }
        bool ImportIntoNewReportGroup { get; set; }
        ExternalReportCollection SelectedExternalReportCollection { get; set; }
        /// <summary>
        /// Name validation is written back here together with HasReportNameError, so the step can
        /// show a message and an error flag.
        /// </summary>
        string ReportNameValidation { get; set; }
        bool HasReportNameError { get; set; }

        SelectableReportType SelectedReportType { get; set; }
    }
}
