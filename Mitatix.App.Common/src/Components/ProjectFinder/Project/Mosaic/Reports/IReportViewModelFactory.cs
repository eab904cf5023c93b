/*
 * Chooses and builds the right borehole item view model for a report. It can start from a report
 * model with its imported report, from display options, or from a boundary view config for one
 * borehole.
 */
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Components.ReportManagement.Imports;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using System.Collections.Generic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// A factory for creating the correct type of view model for a report
    /// </summary>
    public interface IReportViewModelFactory
    {

        /// <summary>
        /// The sibling report models and the name of a series to select are optional and default to
        /// null.
        /// </summary>
        IBoreholeItem GetViewModelForReport(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> boreholeReportModels = null, string selectedSeries = null);

        IBoreholeItem GetViewModelForReport(ReportDisplayOptions reportOptions);

        BoundaryDataReportViewModel BoundaryDataReportViewModel(BoundaryViewConfig config, string boreholeId);
    }
}
