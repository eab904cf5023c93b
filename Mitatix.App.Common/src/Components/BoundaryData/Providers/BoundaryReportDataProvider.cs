/*
 * Turns a borehole's boundary report into depth-ranged display items and schema entries for a
 * boundary layer, reading project data from the shared store. The first Refresh picks a source
 * once, either an imported report or a downloaded report file found by sensor and file type, and
 * asks the report factory for a BoundaryReportViewModel. Each Refresh then updates that view model
 * until it yields boundaries, copies them into display items and builds one schema entry per
 * distinct title. HoverAtDepth hit-tests those items and dispatches a store message only when the
 * hovered item changes. Disconnect stops further Refresh work.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Lithology;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ReportManagement;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Components.BoundaryData.Providers
{
    public class BoundaryReportDataProvider : IBoundaryDataProvider
    {
        public const string ImportedReportProp = "importedReport";
        /// <summary>
        /// Only appended to, in Refresh, and only once, because _hasLoaded is set in the same step.
        /// </summary>
        private readonly List<CrossReportDisplayItem> _displayItems = new List<CrossReportDisplayItem>();
        private readonly IStore<AppState> _store;
        private readonly IReportViewModelFactory _reportFactory;
        private readonly List<SchemaDisplayItem> _schemaItems = new List<SchemaDisplayItem>();
        /// <summary>
        /// Set on the first Refresh so the source lookup runs once; _hasLoaded is what stops later
        /// updates.
        /// </summary>
        private bool _startedLoading;
        private bool _hasLoaded;
        private BoundaryReportViewModel _boundaryReportViewModel;
        private bool _disconnected;
        private CrossReportDisplayItem _lastHoverItem;

        /// <summary>
        /// The report factory comes from the MvvmCross container, not from the caller; the imported
        /// flag is read from the config's props under ImportedReportProp.
        /// </summary>
        public BoundaryReportDataProvider(IStore<AppState> store, BoundaryViewConfig config, string projectId, string boreholeId)
        {
            _reportFactory = Mvx.Resolve<IReportViewModelFactory>();
            _store = store;
            ProjectId = projectId;
            BoreholeId = boreholeId;
            Config = config;
            Title = Config.Title;
            IsImportedReport = Config.GetProp<bool>(ImportedReportProp);
        }

        public double Opacity { get; private set; }
        private bool IsImportedReport { get; }
        public bool IsEditing { get; private set; } = false;
        public string ProjectId { get; }
        public string BoreholeId { get; }
        public string Title { get; private set; }
        private BoundaryViewConfig Config { get; }
        public IEnumerable<CrossReportDisplayItem> Boundaries { get { return _displayItems; } }
        public IEnumerable<SchemaDisplayItem> SchemaItems { get { return _schemaItems; } }
        public DateTime ChangedDate { get; private set; } = DateTime.MinValue;
        public Exception LoadException { get; private set; }
        public Action<IMvxViewModel> ShowDialogAction { get; set; }
        public bool HasData { get; private set; }

        public void CreateZone(double from, double to, Action<bool> createdAction)
        {
        }

        public void ShowProperties(CrossReportDisplayItem zone)
        {
        }

        public void Refresh()
        {
            if (_disconnected)
            {
                return;
            }

            var project = _store.State.GetProject(ProjectId);
            // Falls back to 0.5 when the project, workspace or boundary layer config is missing.
            Opacity = project?.SelectedWorkspace?.BoundaryLayerConfig?.Opacity ?? 0.5;
            if (!_hasLoaded)
            {
                if (!_startedLoading)
                {
                    _startedLoading = true;
                    if (IsImportedReport)
                    {
                        LoadImportedReport();
                    }
                    else
                    {
                        LoadReport();
                    }
                }

                // Null here means no report was found yet. The loaders set _hasLoaded only when a
                // lookup finished without a usable view model, so such a provider skips this block
                // on later calls.
                if (_boundaryReportViewModel == null)
                {
                    return;
                }
                // Blocks until the update finishes so Boundaries is read after it is filled. The
                // update runs off the main thread, so its reads do not wait for this blocked one.
                Task.Run(() => _boundaryReportViewModel.UpdateAsync(_store.State)).Wait();
              
                // If the update gives no boundaries, _hasLoaded stays false and the next Refresh
                // runs the update again.
                if (_boundaryReportViewModel.Boundaries != null && _boundaryReportViewModel.Boundaries.Any())
                {
                    _hasLoaded = true;
                    _displayItems.AddRange(_boundaryReportViewModel.Boundaries.Select(x => new CrossReportDisplayItem(x.From, x.To)
                    {
                        SourceId = x.Title,
                        SchemaId = x.Title,
                        BackgroundColour = x.BackgroundColour,
                        Title = x.Title
                    }));
                    _schemaItems.Clear();
                    // Schema ids are titles, so repeated titles share one entry: boundaries titled
                    // A, B, A give schema items A and B, in first-seen order.
                    var added = new HashSet<string>();
                    foreach (var item in _displayItems)
                    {
                        if (added.Contains(item.SchemaId))
                        {
                            continue;
                        }
                        _schemaItems.Add(new SchemaDisplayItem(item));
                        added.Add(item.SchemaId);
                    }
                    HasData = true;
                }
            }
        }

        private void LoadImportedReport()
        {
            var project = _store.State.GetProject(ProjectId);
            if (project == null || !project.Boreholes.ContainsKey(BoreholeId))
            {
                return;
            }

            // The report is matched by its Name against Config.ProviderId; the first match is
            // used.
            var reports = project.Boreholes[BoreholeId]?.Reports?.ImportedReports;
            var report = reports?.FirstOrDefault(x => x.Name == Config.ProviderId);
            if (report != null)
            {
                _boundaryReportViewModel = _reportFactory.GetViewModelForReport(null, report) as BoundaryReportViewModel;
                // A report the factory maps to another view model type is final, so marking it
                // loaded stops Refresh from retrying.
                if (_boundaryReportViewModel == null)
                {
                    _hasLoaded = true;
                    return;
                }
                _boundaryReportViewModel.IsImportedReport = true;
                _boundaryReportViewModel.InstanceId = Config.ProviderId;
            }
        }

        private void LoadReport()
        {
            var project = _store.State.GetProject(ProjectId);
            if (project == null || !project.Boreholes.ContainsKey(BoreholeId))
            {
                return;
            }

            // For non-imported reports ProviderId must parse as an integer file type id. If it
            // does not, no view model is built and the method ends by marking the provider loaded.
            var categories = project.Boreholes[BoreholeId].Reports.Categories ?? Enumerable.Empty<ReportCategory>();
            // A missing sensor becomes its default value and is then compared as an int against
            // each file's SensorId.
            var sensor = Config.Sensor.GetValueOrDefault();
            if (int.TryParse(Config.ProviderId, out int fileTypeId))
            {
                // Every category and report type is scanned without stopping, so when several
                // report types hold a matching file, the view model from the last one replaces
                // earlier ones.
                foreach (var cat in categories)
                {
                    foreach (var rt in cat.Reports)
                    {
                        var records = new List<BoreholeReportModel>();
                        foreach (var ri in rt.Intervals)
                        {
                            records.AddRange(ri.ReportFileGroups.Where(x => x.File.SensorId == (int) sensor && x.File.FileTypeId == fileTypeId));
                            foreach (var group in ri.ReportFileGroups)
                            {
                                // The interval is copied onto every group, matches included,
                                // before the sort below, so ThenBy(Interval) orders by the values
                                // set here.
                                group.Interval = ri.Interval;
                            }
                        }

                        // Among matching files, the lowest sensor name wins, then the lowest
                        // interval; the view model is built for that single file.
                        var file = records
                            .OrderBy(x => x.ReportSensorName)
                            .ThenBy(x => x.Interval)
                            .FirstOrDefault();
                        if (file != null)
                        {
                            _boundaryReportViewModel = _reportFactory.GetViewModelForReport(file, null, new List<BoreholeReportModel>
                                    {
                                        file
                                    }) as BoundaryReportViewModel;
                            if (_boundaryReportViewModel != null)
                            {
                                _boundaryReportViewModel.IsImportedReport = false;
                                _boundaryReportViewModel.InstanceId = Config.ProviderId;
                            }
                        }
                    }
                }

                // Fallback when no local file matched: if the project's report status counts as
                // downloaded, a default retrieval request is built from the product entry keyed by
                // ProviderId.
                if (_boundaryReportViewModel == null && project.ProjectReportStatus.Downloaded())
                {
                    var proj = project.ProjectReportStatus.ProductDictionary.ContainsKey(Config.ProviderId) ? project.ProjectReportStatus.ProductDictionary[Config.ProviderId] : null;
                    // Only the first interval entry is searched, for a key with the configured
                    // sensor and this borehole; missing levels give null and skip the fallback.
                    var info = proj?.Intervals?.FirstOrDefault().Value?.FirstOrDefault(x => x.SensorId == sensor && x.BoreholeId == BoreholeId);
                    if (info != null)
                    {
                        // Requests the Boundary report type for the found key. The display options
                        // carry the parsed file type id and use the provider's title as the name.
                        var defaultRequest = new DefaultRetrievalRequest()
                        {
                            FileKey = info,
                            ReportType = ReportType.Boundary
                        };

                        var options = new ReportDisplayOptions()
                        {
                            Key = info,
                            Name = Title,
                            Type = defaultRequest.ReportType,
                            SensorId = info.SensorId,
                            FileTypeId = fileTypeId,
                            BoreholeId = info.BoreholeId,
                            RetrievalRequest = defaultRequest
                        };
                        _boundaryReportViewModel = _reportFactory.GetViewModelForReport(options) as BoundaryReportViewModel;
                        if (_boundaryReportViewModel != null)
                        {
                            _boundaryReportViewModel.IsImportedReport = false;
                            _boundaryReportViewModel.InstanceId = Config.ProviderId;
                        }
                    }
                }
            }

            // Marks the provider loaded whenever no view model came out of either lookup, so
            // Refresh does not try again.
            if (_boundaryReportViewModel == null)
            {
                _hasLoaded = true;
            }
        }

        /// <summary>
        /// After this, Refresh returns at once; HoverAtDepth still runs.
        /// </summary>
        public void Disconnect()
        {
            _disconnected = true;
        }

        public void BulkUpdate(IEnumerable<CrossReportDisplayItem> toInsert, IEnumerable<CrossReportDisplayItem> toUpdate, IEnumerable<CrossReportDisplayItem> toDelete)
        {
        }

        public void HoverAtDepth(double depth)
        {
            CrossReportDisplayItem hoveredItem = null;
            // An invalid depth leaves hoveredItem null, which clears any current hover.
            if (depth != ServiceConstants.InvalidDepth)
            {
                var source = _boundaryReportViewModel?.Boundaries?.FirstOrDefault(x => x.From > depth && x.To < depth);
                // Bounds are strict: for an item from 10 to 20, depth 15 is a hit, but depths 10
                // and 20 are not, so a depth on a shared edge selects nothing.
                hoveredItem = Boundaries.FirstOrDefault(x => x.From < depth && x.To > depth);
            }
            // Items are compared by reference, so moving within the same item or staying outside
            // all items sends no message.
            if (hoveredItem == _lastHoverItem)
            {
                return;
            }

            _lastHoverItem = hoveredItem;
            // The message carries the config's UniqueId so receivers can tell which layer the
            // hover came from.
            _store.Dispatch(new HoverOverProductItemMessage(Config.UniqueId, hoveredItem));
        }
    }
}
