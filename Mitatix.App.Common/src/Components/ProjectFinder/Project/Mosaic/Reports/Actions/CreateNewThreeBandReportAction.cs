/*
 * Creates a three-band (RGB) report beside an existing depth report and seeds its red, green and
 * blue channels from that report's series. Execute asks the factory for a view model for ThreeBand
 * display options and gives it a lazy source of linkable depth reports. It then fills the channels
 * from the current container's depth report list and adds the new report to the container. The
 * depth report is found by matching, by reference, the BaseReportViewModel passed to the
 * constructor.
 */
using IXTADOR.Shared.Services.Report;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions
{
    public class CreateNewThreeBandReportAction : AsyncAction<AppState>
    {
        public const string Type = nameof(CreateNewThreeBandReportAction);

        private string reportName;
        private string projectId;
        private string boreholeId;
        private string boreholeName;
        private List<BoundaryDisplay> boundaries;
        private readonly IReportViewModelFactory factory;
        /// <summary>
        /// Identifies, by reference, the depth report whose series seed the three channels.
        /// </summary>
        private readonly BaseReportViewModel baseViewModel;

        public CreateNewThreeBandReportAction(
            string projectId,
            string boreholeId,
            IReportViewModelFactory reportViewModelFactory,
            BaseReportViewModel baseViewModel) : base(Type)
        {
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.factory = reportViewModelFactory;
            this.baseViewModel = baseViewModel;
        }

        public override async Task Execute(Action<Redux.Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            var reportDisplayOptions = new ReportDisplayOptions
            {
                Name = "RGB Plot",
                Type = ReportType.ThreeBand,
                BoreholeId = boreholeId
            };

            // The as cast yields null for any other view model type, so the factory must return a
            // ThreeBandReportViewModel for ThreeBand options.
            var userReport = factory.GetViewModelForReport(reportDisplayOptions) as ThreeBandReportViewModel;

            // Passed as a delegate so the channel pickers read the container's list at the moment
            // they ask, not a snapshot taken here.
            userReport.SetLinkableDepthReports(() => BoreholeItemsContainerViewModel.GetCurrent()?.AllSciChartReportDisplayModels);

            PopulateReportViewModel(userReport, baseViewModel, BoreholeItemsContainerViewModel.GetCurrent()?.AllSciChartReportDisplayModels);                

            BoreholeItemsContainerViewModel.GetCurrent().AddItemFromBackgroundThread(userReport);
        }

        private void PopulateReportViewModel(
            ThreeBandReportViewModel reportViewModel,
            BaseReportViewModel baseViewModel,
            ObservableCollection<DepthReportDisplayModel> depthReportDisplayModels)
        {
            // No matching depth report leaves selectedReport null, and then every channel below
            // gets a null report and a null series.
            var selectedReport = depthReportDisplayModels?.FirstOrDefault(x => x.BaseReportViewModel == baseViewModel);
            var selectedSeries = selectedReport?.DepthReport?.VisibleSeries?.FirstOrDefault(x => x.IsSelected);

            reportViewModel.Red.SelectedLinkableDepthReport = selectedReport;
            reportViewModel.Green.SelectedLinkableDepthReport = selectedReport;
            reportViewModel.Blue.SelectedLinkableDepthReport = selectedReport;

            // Red takes the user-selected visible series, else the first visible one. Green and
            // blue take the first visible series not already used, else the first such series from
            // all series. Example: visible A and B, all series A, B and C, none selected: red is
            // A, green is B, and blue is C.
            var red = selectedSeries ?? selectedReport?.DepthReport.VisibleSeries?.FirstOrDefault();
            var green = selectedReport?.DepthReport.VisibleSeries?.FirstOrDefault(x => x != red)
                        ?? selectedReport?.DepthReport.Series.FirstOrDefault(x => x != red);

            var blue = selectedReport?.DepthReport.VisibleSeries?.FirstOrDefault(x => x != red && x != green)
                       ?? selectedReport?.DepthReport.Series.FirstOrDefault(x => x != red && x != green);

            reportViewModel.Red.SelectedSeries = red;
            reportViewModel.Green.SelectedSeries = green;
            reportViewModel.Blue.SelectedSeries = blue;
        }
    }
}
