/*
 * Builds report view models for borehole reports. For each report type it asks the MvvmCross
 * loader for a view model of the matching class, passing null as the parameter bundle, then
 * initialises that view model. The first public overload takes a report model or an imported
 * report and goes through private builders that may set a series to preselect and then call Init.
 * The second overload takes display options and calls ManualInit instead. The boundary-data
 * builder skips Init and assigns the borehole id and config directly.
 */
using System.Collections.Generic;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class ReportViewModelFactory : IReportViewModelFactory
    {
        /// <summary>
        /// Creates every view model this factory returns.
        /// </summary>
        private readonly IMvxViewModelLoader _loader;
        private readonly IStore<AppState> _store;


        public ReportViewModelFactory(IMvxViewModelLoader loader, IStore<AppState> store)
        {
            _loader = loader;
            _store = store;
        }

        /// <summary>
        /// Loads a BoundaryReportViewModel and calls Init with the report model, the imported
        /// report and the intervals. If the loaded object is not of that class, the as cast yields
        /// null, Init is skipped and null is returned.
        /// </summary>
        BoundaryReportViewModel BoundaryReportViewModel(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<BoundaryReportViewModel>(), null) as BoundaryReportViewModel;

            reportVm?.Init(boreholeReportModel, importedReport, intervals);

            return reportVm;
        }

        /// <summary>
        /// Same steps as the boundary builder, for the three-band report view model.
        /// </summary>
        ThreeBandReportViewModel ThreeBandReportViewModel(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportViewModel>(), null) as ThreeBandReportViewModel;

            reportVm?.Init(boreholeReportModel, importedReport, intervals);

            return reportVm;
        }

        /// <summary>
        /// selectedSeries is assigned to SeriesToSelect before Init runs. A null, empty or
        /// whitespace-only series leaves SeriesToSelect as the loaded view model holds it.
        /// </summary>
        SegmentReportViewModel SegmentReportViewModel(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals, string selectedSeries)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<SegmentReportViewModel>(), null) as SegmentReportViewModel;

            if (!string.IsNullOrWhiteSpace(selectedSeries))
            {
                reportVm.SeriesToSelect = selectedSeries;
            }

            reportVm?.Init(boreholeReportModel, importedReport, intervals);

            return reportVm;
        }

        /// <summary>
        /// Unlike the other builders, this one calls no Init. It sets BoreholeId and Config on the
        /// loaded instance and returns it.
        /// </summary>
        public BoundaryDataReportViewModel BoundaryDataReportViewModel(BoundaryViewConfig config, string boreholeId)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<BoundaryDataReportViewModel>(), null) as BoundaryDataReportViewModel;

            reportVm.BoreholeId = boreholeId;
            reportVm.Config = config;

            return reportVm;

        }

        /// <summary>
        /// Requests the SciMineralReportViewModel class but returns the result typed as
        /// MineralReportViewModel. Series handling and the order relative to Init match the segment
        /// builder.
        /// </summary>
        MineralReportViewModel MineralReportViewModel(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals, string selectedSeries)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<SciMineralReportViewModel>(), null) as MineralReportViewModel;

            if (!string.IsNullOrWhiteSpace(selectedSeries))
            {
                reportVm.SeriesToSelect = selectedSeries;
            }

            reportVm?.Init(boreholeReportModel, importedReport, intervals);

            return reportVm;
        }

        /// <summary>
        /// Requests SciSpectralReportViewModel and returns it typed as SpectralReportViewModel,
        /// with the same series-then-Init order as the mineral builder.
        /// </summary>
        SpectralReportViewModel SpectralReportViewModel(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> intervals, string selectedSeries)
        {
            var reportVm = _loader.LoadViewModel(new MvxViewModelRequest<SciSpectralReportViewModel>(), null) as SpectralReportViewModel;

            if (!string.IsNullOrWhiteSpace(selectedSeries))
            {
                reportVm.SeriesToSelect = selectedSeries;
            }

            reportVm?.Init(boreholeReportModel, importedReport, intervals);

            return reportVm;
        }

        /// <summary>
        /// Returns null when the resolved type matches none of the cases.
        /// </summary>
        public IBoreholeItem GetViewModelForReport(BoreholeReportModel boreholeReportModel, ImportedReport importedReport, IEnumerable<BoreholeReportModel> boreholeReportModels = null, string selectedSeries = null)
        {
            IBoreholeItem returnVm = null;


            // When a report model is given, the type comes from its GetCorrectReportType;
            // otherwise it comes from importedReport.Type, so at least one of the two must be
            // non-null. Example: a null report model with an imported report of type Boundary
            // takes the Boundary case, and Init receives a null report model.
            switch (boreholeReportModel != null ? boreholeReportModel.GetCorrectReportType() : importedReport.Type)
            {
                // Only the spectral, mineral and segment builders receive selectedSeries; the
                // boundary and three-band builders ignore it.
                case ReportType.SingleSeriesSelection:
                    returnVm = SpectralReportViewModel(boreholeReportModel, importedReport, boreholeReportModels, selectedSeries);
                    break;
                case ReportType.MultiSeriesSelection:
                    returnVm = MineralReportViewModel(boreholeReportModel, importedReport, boreholeReportModels, selectedSeries);
                    break;
                // ClusteredCoreLog falls through to Boundary, so both types get a
                // BoundaryReportViewModel.
                case ReportType.ClusteredCoreLog:
                case ReportType.Boundary:
                    returnVm = BoundaryReportViewModel(boreholeReportModel, importedReport, boreholeReportModels);
                    break;
                case ReportType.ThreeBand:
                    returnVm = ThreeBandReportViewModel(boreholeReportModel, importedReport, boreholeReportModels);
                    break;
                case ReportType.SegmentReport:
                    returnVm = SegmentReportViewModel(boreholeReportModel, importedReport, boreholeReportModels, selectedSeries);
                    break;
            }

            return returnVm;
        }

        /// <summary>
        /// Chooses the view model class from reportOptions.Type using the same mapping as the
        /// overload above, but hands the whole options object to ManualInit instead of calling
        /// Init.
        /// </summary>
        public IBoreholeItem GetViewModelForReport(ReportDisplayOptions  reportOptions)
        {

            // Typed as IBoreholeItemStartup so that ManualInit can be called on whichever view
            // model is loaded; it is converted to IBoreholeItem on return.
            IBoreholeItemStartup returnVm = null;

            switch (reportOptions.Type)
            {
                case ReportType.SingleSeriesSelection:
                    returnVm = _loader.LoadViewModel(new MvxViewModelRequest<SciSpectralReportViewModel>(), null) as SciSpectralReportViewModel;
                    break;
                case ReportType.MultiSeriesSelection:
                    returnVm = _loader.LoadViewModel(new MvxViewModelRequest<SciMineralReportViewModel>(), null) as SciMineralReportViewModel;
                    break;
                case ReportType.ClusteredCoreLog:
                case ReportType.Boundary:
                    returnVm = _loader.LoadViewModel(new MvxViewModelRequest<BoundaryReportViewModel>(), null) as BoundaryReportViewModel;
                    break;
                case ReportType.ThreeBand:
                    returnVm = _loader.LoadViewModel(new MvxViewModelRequest<ThreeBandReportViewModel>(), null) as ThreeBandReportViewModel;
                    break;
                case ReportType.SegmentReport:
                    returnVm = _loader.LoadViewModel(new MvxViewModelRequest<SegmentReportViewModel>(), null) as SegmentReportViewModel;
                    break;
            }

            // Skipped when no case matched or the loaded object was not of the requested class; in
            // that case the method returns null.
            returnVm?.ManualInit(reportOptions);

            return returnVm as IBoreholeItem;
        }
    }
}
