/*
 * Shared state passed between the boundary wizard pages: import mode flags, the chosen existing
 * collection and the boundary list. The report data is built from those boundaries, and no report
 * construction is supplied.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using IXTADOR.Shared.Services.Report;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.BoundaryReportCreatorWizard
{
    public class BoundaryReportCreatorWizardContext : ConstructedReportContext, IBoundaryReportCreatorInformationStepRequirements
    {
        public bool ImportIntoExistingReportGroup { get; internal set; }
        public bool ImportIntoNewReportGroup { get; internal set; }
        public ExternalReportCollection SelectedExternalReportCollection { get; internal set; }
        public List<BoundaryDisplay> Boundaries { get; set; }

        public override string GetReportData()
        {
            // Delegates to the base helper with this context's boundary list.
            return GetReportData(Boundaries);
        }

        public override ReportConstruction GetReportConstruction()
        {
            // Returns null; callers must handle a missing construction for boundary reports.
            return null;
        }
    }
}
