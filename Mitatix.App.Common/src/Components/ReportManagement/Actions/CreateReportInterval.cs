/*
 * Creates report interval settings for a single borehole or for a whole project, and reports
 * progress by dispatching started, success and failure messages around each write-model call.
 * Execute picks the path from whether the wizard context carries a borehole id. The borehole path
 * builds one DTO whose specific intervals come from an imported report file or from lithology
 * boundaries. The project path either sends one project-wide DTO or, for a private external
 * report, creates settings for each borehole in parallel. After either path, two one-shot timers
 * dispatch later refreshes of the intervals and of the reports.
 */
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Lithology.Logging;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ReportManagement.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ReportManagement.ReportIntervalWizard;

namespace Mitatix.App.Common.Components.ReportManagement.Actions
{
    using Mitatix.App.Common.Services.Caching;

    /// <summary>
    /// Keeps the wizard context and the ids given at construction; before saving, both paths check
    /// the context's ids against these.
    /// </summary>
    public class CreateReportInterval : AsyncAction<AppState>
    {
        /// <summary>
        /// Hides the base Type member so that base(Type) receives this action's own identifier.
        /// </summary>
        public new const string Type = "CreateReportInterval";

        private readonly ReportIntervalWizardContext _reportIntervalContext;
        private readonly IReportIntervalWriteModel _writeModel;
        private readonly IDepthReportRetriever _reportRetriever;
        private readonly IMvxFileStore _fileStore;
        private readonly string _projectId;
        private readonly string _boreholeId;

        /// <summary>
        /// Kept in fields so the timers stay referenced after Execute returns; a
        /// System.Threading.Timer with no live reference can be collected before it fires.
        /// </summary>
        private Timer _refreshReportIntervalsTimer;
        private Timer _refreshReportsTimer;

        /// <summary>
        /// Rock type titles that mark a boundary as having no usable lithology; Contains matches
        /// them exactly and case-sensitively.
        /// </summary>
        private static readonly string[] NotLithology = new[]
        {
            "To be determined",
            "No Lithology"
        };

        public CreateReportInterval(string projectId, string boreholeId, ReportIntervalWizardContext reportInterval,
            IReportIntervalWriteModel writeModel,
            IDepthReportRetriever reportRetriever,
            IMvxFileStore fileStore)
            : base(Type)
        {
            _writeModel = writeModel;
            _reportIntervalContext = reportInterval;
            _projectId = projectId;
            _boreholeId = boreholeId;
            _reportRetriever = reportRetriever;
            _fileStore = fileStore;
        }

        /// <summary>
        /// ForProject and ForBorehole catch their own exceptions and dispatch failure messages, so
        /// both refresh timers are scheduled whether creation succeeded or not.
        /// </summary>
        public override async Task Execute(Action<Message> dispatch, Func<AppState> getState, CancellationToken cancellationToken)
        {
            // A null borehole id in the context selects the project-wide path; otherwise
            // ForBorehole also requires that id to equal _boreholeId.
            if (_reportIntervalContext.BoreholeId == null)
            {
                var projectState = AppStateSelectors.GetProject(getState(), _projectId);
                await ForProject(dispatch, projectState);
            }
            else
            {
                await ForBorehole(dispatch);
            }

            // The timer fires once after 30 seconds (period Infinite) and dispatches from a
            // thread-pool thread, forcing a refetch; on the project path _boreholeId may be null
            // here.
            void scheduleReportIntervalRefresh(object _) => dispatch(ActionCreator.FetchReportIntervals(_projectId, _boreholeId, force: true));
            _refreshReportIntervalsTimer = new Timer(scheduleReportIntervalRefresh, null, 30000, Timeout.Infinite);

            // Fires once after 300000 ms, i.e. five minutes, to refresh the active borehole's
            // reports.
            void scheduleReportRefresh(object _) => dispatch(new RefreshActiveBoreholeReportsMessage(_projectId, _boreholeId));
            _refreshReportsTimer = new Timer(scheduleReportRefresh, null, 300000, Timeout.Infinite);
        }

        /// <summary>
        /// A boundary qualifies only with both depths set and a rock type whose title is not in
        /// NotLithology.
        /// </summary>
        private bool CanAddBoundary(BoundaryLog boundary)
        {
            if (boundary == null || !boundary.StartDepth.HasValue || !boundary.EndDepth.HasValue || boundary.RockType == null)
            {
                return false;
            }

            return !NotLithology.Contains(boundary.RockType.Title);
        }

        /// <summary>
        /// Keeps the order of BoundaryLogs and copies depths unchanged; MaxInterval is not applied
        /// to lithology intervals.
        /// </summary>
        private List<SpecificIntervalModel> ToSpecificIntervals(CoreLogState selectedLithology)
        {
            var intervals = new List<SpecificIntervalModel>();

            foreach (var boundary in selectedLithology.BoundaryLogs)
            {
                if (CanAddBoundary(boundary))
                {
                    intervals.Add(new SpecificIntervalModel
                    {
                        From = boundary.StartDepth.Value,
                        To = boundary.EndDepth.Value
                    });
                }
            }

            return intervals;
        }

        /// <summary>
        /// Both scalar-line types share one conversion. Any other type throws before a task is
        /// returned, inside the callers' try blocks, so it ends as a failure message.
        /// </summary>
        private Task<List<SpecificIntervalModel>> ToSpecificIntervals(ImportedReport imported, double? maxInterval)
        {
            switch (imported.Type)
            {
                case ReportType.ScalarLine_WithConstantNaNGaps:
                case ReportType.ScalarLine_WithoutNaNGaps:
                    return this.GetLineSpecificIntervals(imported, maxInterval);
                case ReportType.Class:
                    return this.GetClassSpecificIntervals(imported, maxInterval);
                default:
                    throw new InvalidOperationException("Imported report not supported");
            }
        }

        /// <summary>
        /// Reads only the first series; First throws if the report has none. Chip items, when
        /// present, give the intervals directly and ignore maxInterval.
        /// </summary>
        private async Task<List<SpecificIntervalModel>> GetLineSpecificIntervals(ImportedReport imported, double? maxInterval)
        {
            var report = await this.LoadImportedReport(imported);

            var series = report.Series.First();
            SpecificIntervalModel[] intervals = null;

            if (series.ChipReportItems.Count() > 0)
            {
                var chipIntervals = series.ChipReportItems.ToArray();
                intervals = new SpecificIntervalModel[chipIntervals.Length];

                for (int i = 0; i < chipIntervals.Length; ++i)
                {
                    intervals[i] = new SpecificIntervalModel
                    {
                        From = (double)chipIntervals[i].FromDepth,
                        To = (double)chipIntervals[i].ToDepth
                    };
                }
            }
            else
            {
                // The sample depths are sorted ascending because ConvertToIntervals places
                // boundaries at midpoints between neighbours and relies on that order.
                var itemsGapsAsNanIntervals = ConvertToIntervals(series.ItemsGapsAsNaN.Select(x => x.Key).OrderBy(x => x).ToArray(), maxInterval);
                intervals = itemsGapsAsNanIntervals;
            }

            return intervals.ToList();
        }

        /// <summary>
        /// Gives each sample depth the span between the midpoints to its neighbours; the first span
        /// starts at the first depth and the last ends at the last depth. Depths [10, 12, 16] give
        /// boundaries 11 and 14 and intervals [10,11], [11,14], [14,16]. A single depth or
        /// duplicate depths produce zero-length spans, which AddInterval drops.
        /// </summary>
        private static SpecificIntervalModel[] ConvertToIntervals(double[] depths, double? maxInterval = null)
        {
            if (depths == null || depths.Length == 0)
            {
                return new SpecificIntervalModel[0];
            }

            var result = new List<SpecificIntervalModel>();
            int count = depths.Length;

            if (count == 1)
            {
                AddInterval(result, depths[0], depths[0], maxInterval);
                return result.ToArray();
            }

            // With exactly two depths the loop below does not run, and the result is [d0, mid] and
            // [mid, d1].
            double firstBoundary = (depths[0] + depths[1]) / 2.0;
            AddInterval(result, depths[0], firstBoundary, maxInterval);

            for (int i = 1; i < count - 1; i++)
            {
                double fromBoundary = (depths[i - 1] + depths[i]) / 2.0;
                double toBoundary = (depths[i] + depths[i + 1]) / 2.0;
                AddInterval(result, fromBoundary, toBoundary, maxInterval);
            }

            double lastBoundary = (depths[count - 2] + depths[count - 1]) / 2.0;
            AddInterval(result, lastBoundary, depths[count - 1], maxInterval);

            return result.ToArray();
        }

        /// <summary>
        /// Drops spans of zero or negative width. Without a maximum, the span is added whole;
        /// otherwise it is split into ceil(width / max) equal parts, which assumes max is positive.
        /// From 0 to 2.5 with max 1 gives 3 segments of about 0.833 each.
        /// </summary>
        private static void AddInterval(List<SpecificIntervalModel> result, double from, double to, double? maxInterval)
        {
            double totalInterval = to - from;

            if (totalInterval <= 0)
            {
                return;
            }

            if (!maxInterval.HasValue)
            {
                result.Add(new SpecificIntervalModel { From = from, To = to });
                return;
            }

            double max = maxInterval.Value;

            if (totalInterval <= max)
            {
                result.Add(new SpecificIntervalModel { From = from, To = to });
            }
            else
            {
                int segments = (int)Math.Ceiling(totalInterval / max);
                double segmentSize = totalInterval / segments;

                double currentFrom = from;
                for (int i = 0; i < segments; i++)
                {
                    double currentTo = currentFrom + segmentSize;

                    // Pins the last segment's end to the exact input end, so repeated additions of
                    // segmentSize cannot leave a tiny gap or overshoot.
                    if (i == segments - 1)
                    {
                        currentTo = to;
                    }

                    result.Add(new SpecificIntervalModel { From = currentFrom, To = currentTo });
                    currentFrom = currentTo;
                }
            }
        }

        /// <summary>
        /// Class reports come back as ready-made intervals. A null result throws so that the caller
        /// dispatches a failure. The intervals are sorted by From before any limit is applied.
        /// </summary>
        private async Task<List<SpecificIntervalModel>> GetClassSpecificIntervals(ImportedReport imported, double? maxInterval)
        {
            var loaded = await this.LoadIntervals(imported);

            if (loaded == null)
            {
                throw new Exception("Unable to load intervals");
            }

            var intervals = loaded.OrderBy(x => x.From).ToList();

            if (!maxInterval.HasValue)
            {
                return intervals;
            }

            double max = maxInterval.Value;
            var limited = new List<SpecificIntervalModel>();

            foreach (var interval in intervals)
            {
                // Unlike the line path, oversize intervals are truncated rather than split: [5,9]
                // with max 3 becomes [5,8], and 8–9 is dropped.
                if (interval.To - interval.From > max)
                {
                    limited.Add(new SpecificIntervalModel { From = interval.From, To = interval.From + max });
                }
                else
                {
                    limited.Add(interval);
                }
            }

            return limited.ToList();
        }

        /// <summary>
        /// Reads the stored text at the imported report's path through the file store and parses it
        /// as a full depth report of the given type.
        /// </summary>
        private async Task<DefaultDepthReport> LoadImportedReport(ImportedReport importedReport)
        {
            var file = new FileOnDisk(_fileStore, importedReport.Path);
            var data = await file.ReadAsString();
            return this._reportRetriever.ReportForData(data, importedReport.Type);
        }

        /// <summary>
        /// Same file read as LoadImportedReport, but the retriever turns the text directly into a
        /// list of intervals.
        /// </summary>
        private async Task<List<SpecificIntervalModel>> LoadIntervals(ImportedReport importedReport)
        {
            var file = new FileOnDisk(_fileStore, importedReport.Path);
            var data = await file.ReadAsString();
            return this._reportRetriever.IntervalsForData(data, importedReport.Type);
        }

        /// <summary>
        /// The started message is sent before validation, so every failure, including an id
        /// mismatch, follows a started message.
        /// </summary>
        private async Task ForBorehole(Action<Message> dispatch)
        {
            dispatch(new CreateReportIntervalForBoreholeStarted(_projectId, _boreholeId));

            try
            {
                // A mismatch throws into the catch below and becomes a failure message rather than
                // escaping Execute.
                if (_reportIntervalContext.ProjectId != _projectId)
                {
                    throw new ArgumentException("ProjectId mismatch");
                }
                if (_reportIntervalContext.BoreholeId != _boreholeId)
                {
                    throw new ArgumentException("BoreholeId mismatch");
                }

                var save = new ReportIntervalSettingDto
                {
                    ProjectId = _reportIntervalContext.ProjectId,
                    BoreholeId = _reportIntervalContext.BoreholeId,
                    Description = _reportIntervalContext.Description,
                    Name = _reportIntervalContext.Name,
                    Interval = _reportIntervalContext.Interval,
                    ApplyToSpecificReports = _reportIntervalContext.ApplyToSpecificReports,
                    IntervalHandling = _reportIntervalContext.ConflictResolution,
                    SourceInfo = _reportIntervalContext.SelectedExternalReport.ToSourceInfo(),
                    Version = 1
                };

                // Only ImportedReport and Lithology fill SpecificIntervals; for other interval
                // types the field keeps its default value.
                if (_reportIntervalContext.IntervalType is IntervalConfigurationType.ImportedReport)
                {
                    save.SpecificIntervals = await ToSpecificIntervals(_reportIntervalContext.SelectedReport, _reportIntervalContext.MaxInterval);
                }

                if (_reportIntervalContext.IntervalType is IntervalConfigurationType.Lithology)
                {
                    save.SpecificIntervals = ToSpecificIntervals(_reportIntervalContext.SelectedLithology);
                }

                // The write model's result is passed unchanged in the success message.
                var result = await this._writeModel.CreateForBorehole(_projectId, _boreholeId, save);

                dispatch(new CreateReportIntervalForBoreholeSuccess(_projectId, _boreholeId, result));
            }
            catch (Exception ex)
            {
                dispatch(new CreateReportIntervalForBoreholeFailure(_projectId, _boreholeId, ex));
            }
        }

        /// <summary>
        /// Creates Report Intervals for all boreholes within a project.
        /// </summary>
        private async Task ForProject(Action<Message> dispatch, ProjectState projectState)
        {
            dispatch(new CreateReportIntervalForProjectStarted(_projectId));

            try
            {
                if (_reportIntervalContext.ProjectId != _projectId)
                {
                    throw new ArgumentException("ProjectId mismatch");
                }

                List<ReportIntervalSettingDto> save = null;

                // The condition reduces to "no external report, or one that is not private"; only
                // a private external report takes the per-borehole path.
                if (_reportIntervalContext.SelectedExternalReport == null ||
                    (_reportIntervalContext.SelectedExternalReport != null && !_reportIntervalContext.SelectedExternalReport.IsPrivate))
                {
                    save = await ForPublicProject(dispatch);
                }
                else if (_reportIntervalContext?.SelectedExternalReport.IsPrivate ?? false)
                {
                    save = await ForPrivateProject(dispatch, projectState);
                }

                // A null here includes the private path where no borehole had a matching imported
                // report, which ends in a project failure message.
                if (save == null)
                {
                    throw new Exception("Unable to create report interval");
                }

                dispatch(new CreateReportIntervalForProjectSuccess(_projectId, save));
            }
            catch (Exception ex)
            {
                dispatch(new CreateReportIntervalForProjectFailure(_projectId, ex));
            }
        }

        /// <summary>
        /// Sends one DTO with no borehole id and computes no intervals locally. The external report
        /// is attached only for ImportedReport or Lithology types, and CreateForProject returns the
        /// resulting list.
        /// </summary>
        private async Task<List<ReportIntervalSettingDto>> ForPublicProject(Action<Message> dispatch)
        {
            var save = new ReportIntervalSettingDto
            {
                ProjectId = _reportIntervalContext.ProjectId,
                BoreholeId = null,
                Description = _reportIntervalContext.Description,
                Name = _reportIntervalContext.Name,
                Interval = _reportIntervalContext.Interval,
                IntervalHandling = _reportIntervalContext.ConflictResolution,
                ApplyToSpecificReports = _reportIntervalContext.ApplyToSpecificReports,
                ExternalReport = null,
                SourceInfo = _reportIntervalContext.SelectedExternalReport.ToSourceInfo(),
                Version = 1
            };

            if (_reportIntervalContext.IntervalType is IntervalConfigurationType.ImportedReport
                || _reportIntervalContext.IntervalType is IntervalConfigurationType.Lithology)
            {
                save.ExternalReport = _reportIntervalContext.SelectedExternalReport;
            }

            var result = await this._writeModel.CreateForProject(_projectId, save);
            return result;
        }

        /// <summary>
        /// Builds a template DTO, then processes each borehole concurrently. Each borehole gets its
        /// own DTO with intervals read from its own imported report file.
        /// </summary>
        private async Task<List<ReportIntervalSettingDto>> ForPrivateProject(Action<Message> dispatch, ProjectState project)
        {
            List<ReportIntervalSettingDto> result = null;

            ReportIntervalSettingDto save = new ReportIntervalSettingDto
            {
                ProjectId = _reportIntervalContext.ProjectId,
                BoreholeId = null,
                Description = _reportIntervalContext.Description,
                Name = _reportIntervalContext.Name,
                Interval = _reportIntervalContext.Interval,
                ApplyToSpecificReports = _reportIntervalContext.ApplyToSpecificReports,
                ExternalReport = null,
                IntervalHandling = _reportIntervalContext.ConflictResolution,
                SourceInfo = _reportIntervalContext.SelectedExternalReport.ToSourceInfo(),
                Version = 1
            };

            // Separate counters and locks are needed because the per-borehole lambdas run
            // concurrently and their continuations can resume on different threads.
            int successCount = 0;
            int failureCount = 0;
            var successCountLock = new object();
            var failureCountLock = new object();
            var resultLock = new object();
            // Keyed by the borehole object itself. The dictionary is locked on itself while nested
            // under failureCountLock.
            var failedBoreholes = new Dictionary<object, Exception>();

            // A null SelectedBoreholes means every borehole in the project state.
            var boreholes = _reportIntervalContext.SelectedBoreholes ?? project.Boreholes.Values.ToList();

            await Task.WhenAll(boreholes.Select(async borehole =>
            {
                try
                {
                    // Each borehole's imported report is matched by name against the external
                    // report's display name. Boreholes without a match are skipped and count
                    // neither as a success nor as a failure.
                    var importedReport = borehole.Reports.ImportedReports
                        .FirstOrDefault(x => x.Name == _reportIntervalContext.SelectedExternalReport.DisplayName);

                    if (importedReport == null)
                    {
                        return;
                    }

                    List<ReportIntervalSettingDto> boreholeResult = null;

                    try
                    {
                        // Per-borehole started, success and failure messages are the same ones the
                        // single-borehole path uses, so each borehole's state is updated
                        // individually.
                        dispatch(new CreateReportIntervalForBoreholeStarted(_projectId, borehole._id));

                        var boreholeSave = new ReportIntervalSettingDto
                        {
                            ProjectId = save.ProjectId,
                            Description = save.Description,
                            Name = save.Name,
                            Interval = save.Interval,
                            IntervalHandling = save.IntervalHandling,
                            ApplyToSpecificReports = save.ApplyToSpecificReports,
                            ExternalReport = null,
                            BoreholeId = borehole._id,
                            SpecificIntervals = await ToSpecificIntervals(importedReport, _reportIntervalContext.MaxInterval),
                            SourceInfo = save.SourceInfo,
                            Version = save.Version
                        };

                        boreholeResult = await this._writeModel.CreateForBorehole(_projectId, borehole._id, boreholeSave);

                        dispatch(new CreateReportIntervalForBoreholeSuccess(_projectId, borehole._id, boreholeResult));
                    }
                    catch (Exception ex)
                    {
                        dispatch(new CreateReportIntervalForBoreholeFailure(_projectId, borehole._id, ex));
                        // Rethrows so the outer catch counts the failure; the failure message has
                        // already been dispatched above.
                        throw;
                    }

                    lock (resultLock)
                    {
                        // The first borehole to finish supplies the result unless a later one has
                        // the action's _boreholeId, which always wins. With completions A then B
                        // and _boreholeId B, B's result is returned. Without such a match,
                        // completion order decides.
                        if (result == null || borehole._id == _boreholeId)
                        {
                            result = boreholeResult;
                        }
                    }

                    lock (successCountLock)
                    {
                        successCount++;
                    }
                }
                catch (Exception ex)
                {
                    lock (failureCountLock)
                    {
                        failureCount++;

                        lock (failedBoreholes)
                        {
                            failedBoreholes.Add(borehole, ex);
                        }
                    }
                }
            }));

            // Throws only when every attempted borehole failed, e.g. 3 failures and no success
            // gives "for all 3 borehole(s)". ForProject then turns this into a project failure.
            if (successCount == 0 && failureCount > 0)
            {
                throw new MultipleExceptionsException(
                    string.Format("Failed to create report intervals for all {0} borehole(s).", failureCount),
                    failedBoreholes.Values);
            }

            // On partial failure the partial message is dispatched and the result is still
            // returned, so ForProject also dispatches success.
            if (failureCount > 0)
            {
                dispatch(new CreateReportIntervalForPartialFailure(_projectId, failedBoreholes));
            }

            // Null when no borehole had a matching imported report.
            return result;
        }
    }
}
