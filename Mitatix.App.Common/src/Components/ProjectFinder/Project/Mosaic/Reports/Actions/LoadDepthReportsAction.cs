/*
 * Loads reports that a composition refers to but that are not yet shown. For each missing
 * ReportComposition, Execute searches the borehole's state for a report file group whose load
 * title equals the composition's title and hands each match to the report configuration view
 * model. Compositions with no match are skipped. The callback receives null when the loop
 * finishes, or the exception that stopped it; reports added before that exception stay added.
 */
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions
{
    public class LoadDepthReportsAction : AsyncAction<AppState>
    {
        public const string Type = nameof(LoadDepthReportsAction);

        private List<ReportComposition> missingReports;
        private string projectId;
        private string boreholeId;
        private Action<Exception> callback;

        public LoadDepthReportsAction(
            List<ReportComposition> missingReports,
            string projectId,
            string boreholeId,
            Action<Exception> callback) : base(Type)
        {
            this.missingReports = missingReports;
            this.projectId = projectId;
            this.boreholeId = boreholeId;
            this.callback = callback;
        }

        public override async Task Execute(Action<Redux.Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            try
            {
                // getState is called once, so every lookup in the loop works on the same state
                // object.
                var boreholeState = AppStateSelectors.GetBorehole(getState(), projectId, boreholeId);
                foreach (var missingReport in missingReports)
                {
                    var boreholeReportModel = GetBoreholeReportModelForMissingReport(missingReport, boreholeState);

                    if (boreholeReportModel != null)
                    {
                        AddReport(boreholeReportModel);
                    }
                }
                callback(null);
            }
            catch (Exception e)
            {
                callback(e);
            }
        }

        private void AddReport(BoreholeReportModel boreholeReportModel)
        {
            // The report type comes from the model itself, and the single model is wrapped in a
            // list because the add call takes a collection.
            var type = boreholeReportModel.GetCorrectReportType();
            var models = new List<BoreholeReportModel>
            {
                boreholeReportModel
            };

            // If no configuration view model is current, the report is dropped silently and the
            // caller still receives a null callback.
            ReportConfigurationViewModel.GetCurrent()?.AddReportFromBackgroundThread(models, type);
        }

        /// <summary>
        /// Walks categories, reports, intervals and file groups in order and returns the first
        /// group whose load title equals the missing report's title, so with duplicate titles the
        /// earliest wins. Null entries at any level are skipped, and a null input or missing
        /// categories yield null.
        /// </summary>
        private static BoreholeReportModel GetBoreholeReportModelForMissingReport(
            ReportComposition missingReport,
            BoreholeState boreholeState)
        {
            if (missingReport == null || boreholeState?.Reports?.Categories == null)
            {
                return null;
            }

            foreach (var category in boreholeState.Reports.Categories)
            {
                if (category == null)
                {
                    continue;
                }

                foreach (var report in category.Reports)
                {
                    if (report == null)
                    {
                        continue;
                    }

                    foreach (var interval in report.Intervals)
                    {
                        if (interval == null)
                        {
                            continue;
                        }

                        foreach (var model in interval.ReportFileGroups)
                        {
                            if (model != null && model.GetLoadTitle() == missingReport.Title)
                            {
                                return model;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
