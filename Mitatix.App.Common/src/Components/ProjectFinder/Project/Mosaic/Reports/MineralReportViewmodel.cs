/*
 * Abstract view model for a mineral depth report chart. It turns each series of the current
 * DepthReport into a selectable entry behind a synthetic "All" entry, and gives every series a
 * legend colour through a chain of lookups. It also keeps the X axis fixed at 0 to at least 100
 * and zooms the visible depth window around the hovered depth. Selection changes send a
 * ChangeSelectedSeriesForReportMessage to the store only when _selectedByUser is true.
 * DepthReportChanged and SelectNamedData clear that flag while they pick a series in code, so the
 * store is not written back while the view model is being rebuilt from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Services.Report;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services.Mineral;
using Mitatix.App.Common.General.Factories;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Subclasses must supply UpdateAvailableGraphTypes, which RefreshGraphDisplay calls on every
    /// redraw after the base refresh.
    /// </summary>
    public abstract class MineralReportViewModel : BaseReportViewModel, IBoreholeItem, IBoreholeDepthItem
    {
        protected abstract void UpdateAvailableGraphTypes();

        /// <summary>
        /// Pseudo entry with no Series that is always first in AllSeries. The SelectedSeries setter
        /// matches its Name "All" to show or hide every DepthReport series at once, and the
        /// constructor makes it the initial selection.
        /// </summary>
        private readonly SelectableSeries AllSeriesHeader = new SelectableSeries
        {
            Name = "All",
            OriginalName = "All"
        };

        /// <summary>
        /// Closure created in DepthReportChanged that captures the AppState of that moment. Running
        /// it colours series against that snapshot, not against the store's current state.
        /// </summary>
        private Action<bool> _updateColoursAction;

        /// <summary>
        /// Hides the base Width so that every width change also raises ShowLegend for bindings that
        /// depend on it.
        /// </summary>
        public int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                RaisePropertyChanged(() => ShowLegend);
            }
        }

        private bool _canConfigure;

        /// <summary>
        /// Starts false and is set true only at the end of DepthReportChanged, so selections made
        /// during construction and the first report load are never dispatched.
        /// </summary>
        private bool _selectedByUser = false;

        /// <summary>
        /// Mirrors the project's IsEditingWorkspace, copied into _canConfigure by Update.
        /// </summary>
        public override bool CanConfigure
        {
            get { return _canConfigure; }
        }

        private readonly IStore<AppState> _store;
        private readonly IMineralColorResolverFactory _mineralColorResolverFactory;

        /// <summary>
        /// Re-evaluates CanOpenSeriesReport on every existing entry, the All header included, so
        /// open buttons follow the new callback without rebuilding the list.
        /// </summary>
        public override Action<string> OpenSeriesCallback
        {
            get { return base.OpenSeriesCallback; }
            set
            {
                base.OpenSeriesCallback = value;
                if (AllSeries == null) return;
                foreach (var series in AllSeries)
                {
                    series.OpenSeriesEnabled = CanOpenSeriesReport;
                }
            }
        }

        /// <summary>
        /// Rebuilds the entry list from scratch with new SelectableSeries objects. With no
        /// DepthReport the list holds only the All header.
        /// </summary>
        private void UpdateSeriesToFilter()
        {
            var seriesList = new ObservableCollection<SelectableSeries>();
            // The list is assigned before it is filled; bindings are told about it once, by the
            // RaisePropertyChanged at the end.
            AllSeries = seriesList;

            seriesList.Add(AllSeriesHeader);

            if (DepthReport != null)
            {
                foreach (var depthReportSeries in DepthReport.Series)
                {
                    var selectableSeries = new SelectableSeries
                    {
                        Name = depthReportSeries.Name,
                        Series = depthReportSeries,
                        OriginalName = depthReportSeries.Name,
                        OpenNewReport = new MvxCommand(() => OpenSeriesCallback?.Invoke(depthReportSeries.Name)),
                        OpenSeriesEnabled = CanOpenSeriesReport
                    };

                    // Runs after the user toggles visibility. It notifies the delegate, then the
                    // visibility listeners, then redraws the graph, so the redraw sees the new
                    // state.
                    selectableSeries.PostChangeVisibility = () =>
                    {
                        Delegate?.SeriesVisibilityChanged(this, depthReportSeries.Name, selectableSeries.IsVisible);
                        NotifySeriesVisibilityChanged(selectableSeries);

                        RefreshGraphDisplay();
                    };

                    // Assigning goes through the full setter: the old instance is deselected and
                    // its series hidden, and the new instance's series is shown. From
                    // DepthReportChanged no message is dispatched, because _selectedByUser is
                    // false there.
                    if (SelectedSeries != null && depthReportSeries.Name == SelectedSeries.Name)
                    {
                        // This lets us keep our selected series between resource changes.
                        SelectedSeries = selectableSeries;
                        RaisePropertyChanged(() => SelectedSeries);
                    }

                    seriesList.Add(selectableSeries);
                }

                // A pending name is applied only after the whole list exists, and is then cleared
                // so it takes effect once.
                if (SeriesToSelect != null)
                {
                    SelectNamedData(SeriesToSelect);
                    SeriesToSelect = null;
                }
            }

            RaisePropertyChanged(() => AllSeries);
        }

        private SelectableSeries _selectedSeries;
        private double _minXValue;
        private double _maxXValue = 100;

        /// <summary>
        /// Order matters: the old selection is cleared first, then the new one is applied. X ranges
        /// are recalculated before the redraw, so the graph draws with the new range. A null value
        /// leaves nothing selected, and RefreshGraphDisplay then does nothing.
        /// </summary>
        public override SelectableSeries SelectedSeries
        {
            get { return _selectedSeries; }

            set
            {
                if (_selectedSeries != null)
                {
                    _selectedSeries.Selected = false;
                    if (_selectedSeries.Series != null)
                    {
                        _selectedSeries.Series.Visible = false;
                        _selectedSeries.Series.IsSelected = false;
                    }
                }

                if (DepthReport != null)
                {
                    // Leaving "All" hides and deselects every series, so switching from All to one
                    // series leaves only that series visible.
                    if (_selectedSeries?.Name == "All")
                    {
                        foreach (var series in DepthReport.Series)
                        {
                            series.Visible = false;
                            series.IsSelected = false;
                        }
                    }
                }

                _selectedSeries = value;

                if (_selectedSeries != null)
                {
                    // Only selections made by the user reach the store.
                    if (_selectedByUser)
                    {
                        Dispatch(new ChangeSelectedSeriesForReportMessage(InstanceId, _selectedSeries.Name));
                    }

                    _selectedSeries.Selected = true;
                    if (_selectedSeries.Series != null)
                    {
                        _selectedSeries.Series.Visible = true;
                        _selectedSeries.Series.IsSelected = true;
                    }
                }

                if (DepthReport != null)
                {
                    // Entering "All" makes every series visible but does not mark them IsSelected.
                    if (_selectedSeries?.Name == "All")
                    {
                        foreach (var series in DepthReport.Series)
                        {
                            series.Visible = true;
                        }
                    }
                }

                CalculateMinMaxXValues();

                RaisePropertyChanged(() => SelectedSeries);
                RefreshGraphDisplay();


                // The delegate gets OriginalName, the same key that SelectNamedData later matches
                // on.
                if (_selectedSeries != null)
                {
                    Delegate?.SeriesSelected(this, _selectedSeries?.OriginalName);
                    NotifySeriesVisibilityChanged(_selectedSeries);
                }

                RaisePropertyChanged(() => DisplayModel);
            }
        }


        public MineralReportViewModel(IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever,
            ICsvReportRetriever csvReportRetriever,
            IStore<AppState> store,
            IReportExporter reportExporter,
            IMvxViewModelLoader viewModelLoader,
            IMineralColorResolverFactory mineralColorResolverFactory)
            : base(fileStore, reportRetriever, csvReportRetriever, store, reportExporter, viewModelLoader, mineralColorResolverFactory)
        {
            _store = store;
            _mineralColorResolverFactory = mineralColorResolverFactory;
            // Set on the field directly, bypassing the setter, so construction dispatches nothing
            // and computes no range.
            _selectedSeries = AllSeriesHeader;

            // X labels keep at most two decimals, so 12.345 shows as 12.35. Y uses the percent
            // format with no decimals, so 0.5 shows as fifty percent, with spacing that follows
            // the current culture.
            XFormatter = val => val.ToString("0.##");
            YFormatter = val => val.ToString("P0");
        }

        /// <summary>
        /// Clears the user flag for the whole rebuild so the code-driven reselection in
        /// UpdateSeriesToFilter does not dispatch. The flag is restored at the end.
        /// </summary>
        protected override void DepthReportChanged(AppState state, Action updateDepths)
        {
            _selectedByUser = false;

            UpdateSeriesToFilter();

            if (DepthReport != null)
            {
                _updateColoursAction = unique =>
                {
                    var projectMineralLookupList =
                        AppStateSelectors.GetProject(state, state.NavigationState.ProjectId)?.SpectralClassification?.ProjectMineralGroups.Object;

                    // CanOverrideGraphColours is passed in as the earlier fallback flag. The
                    // unique argument comes from OverrideGraphColours on the first call.
                    UpdateLegendColours(Model, DepthReport, projectMineralLookupList, state.MineralState.Minerals, state.MineralState.MineralGroups, unique, CanOverrideGraphColours);
                    RaisePropertyChanged(() => CanOverrideGraphColours);
                };
                _updateColoursAction(OverrideGraphColours);
            }

            _selectedByUser = true;
        }

        protected override void HandleOverrideLegendChanged(bool value)
        {
            // Every legend-related property is raised so all legend bindings refresh together.
            // DepthReport is raised last without recolouring any series.
            RaisePropertyChanged(() => ShowLegend);
            RaisePropertyChanged(() => ShowLegendOverride);
            RaisePropertyChanged(() => HasLegend);
            RaisePropertyChanged(() => CanOverrideGraphColours);
            RaisePropertyChanged(() => ShowLinkedLegend);
            RaisePropertyChanged(() => ShowLinkedHeatmapLegend);
            RaisePropertyChanged(() => ShowStatisticsLegend);

            // if we use a different colour in characterisation then we want to  update the colours
            // in the report here but, when we change a legend we will hit this part, which makes 
            // project resources havocous so we do not want to reset it

            RaisePropertyChanged(() => DepthReport);
        }

        /// <summary>
        /// Only raises Model so bindings re-read it. No colour is recomputed here.
        /// </summary>
        public override void UpdateCanOverrideGraphColours()
        {
            var state = _store.State;

            var projectMineralLookupList =
                AppStateSelectors.GetProject(state, state.NavigationState.ProjectId)?.SpectralClassification?.ProjectMineralGroups.Object;

            RaisePropertyChanged(() => Model);
        }


        /// <summary>
        /// cycle through the legend mineral lists and adjust the colours of 
        /// all the charts to match the mineral shortcode
        /// </summary>
        private bool UpdateLegendColours(
            BoreholeReportModel model,
            DefaultDepthReport depthReport,
            IEnumerable<MineralGroup> projectMineralLookupList,
            IReadOnlyCollection<Mineral> globalMineralLookupList,
            IReadOnlyCollection<MineralGroup> globalMineralGroups,
            bool unique,
            bool? didPreviouslyFallback)
        {
            // Starts from the earlier flag, so once it is true it stays true. If it was null and
            // no series fell back, the method returns false.
            var hasFallen = didPreviouslyFallback;

            // The count includes series without values, matching the loop below.
            LegendHolder.SetUseUniqueColours(unique, depthReport.SeriesIncludingNoValues.Count());

            foreach (var series in depthReport.SeriesIncludingNoValues)
            {
                // A zero or negative total counts as a series with no values.
                var isNoValue = series.Total <= 0;

                // Normalises the shortcode for key lookups, so "White Mica" and "white_mica" both
                // become "whitemica".
                var formattedTitle = series.ShortCode
                    .Replace(" ", "")
                    .Replace("_", "")
                    .ToLower();

                // A colour already assigned to this normalised code is reused first, so series
                // with the same code share one colour.
                if (LegendHolder.LegendInUse.ContainsKey(formattedTitle))
                {
                    var legendMineral = LegendHolder.LegendInUse[formattedTitle];
                    series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                }
                else if (LegendHolder.ReservedLegends.ContainsKey(formattedTitle))
                {
                    var legendMineral = LegendHolder.ReservedLegends[formattedTitle];
                    series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                    // A reserved colour is marked as in use only when the series actually has
                    // values.
                    if (!isNoValue)
                    {
                        LegendHolder.UseColourFor(formattedTitle, series, isNoValue);
                    }
                }
                else
                {
                    {
                        // Fallback chain, in order: the model legend, the defined legends, the
                        // project mineral groups, the global minerals, the global mineral groups,
                        // and finally the next free colour. The first match wins.
                        var found = false;
                        if (model?.Legend != null)
                        {
                            // Unlike the later steps, the model legend is matched on raw names and
                            // shortcodes, without normalising.
                            var legendMineral = model.Legend.Mineral.FirstOrDefault(
                                x => x.Shortcode == series.Name || x.Shortcode == series.ShortCode ||
                                     x.Name == series.Name);
                            if (legendMineral != null)
                            {
                                series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            var legendMineral = LegendHolder.DefinedLegends.Where(mli => mli.ShortCode == series.Name || mli.Title == series.Name || mli.Title == series.Title).FirstOrDefault();
                            if (legendMineral != null)
                            {
                                series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                                found = true;
                            }
                        }

                        if (!found && projectMineralLookupList != null)
                        {
                            var legendMineral = projectMineralLookupList.FirstOrDefault(
                                x => x.Title == series.Name ||
                                     x.ShortCode.Replace(" ", "").Replace("_", "").ToLower() == formattedTitle);
                            if (legendMineral != null)
                            {
                                series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            // Global minerals are matched by their normalised Title against the
                            // normalised shortcode, so "Kaolinite_WX" matches a title of
                            // "kaolinite wx".
                            var legendMineral =
                                globalMineralLookupList.FirstOrDefault(
                                    x =>
                                        x.Title.Replace(" ", "").Replace("_", "").ToLower() ==
                                        formattedTitle);
                            if (legendMineral != null)
                            {
                                series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            var legendMineral = globalMineralGroups.FirstOrDefault(
                                x => x.Title == series.Name ||
                                     x.ShortCode.Replace(" ", "").Replace("_", "").ToLower() ==
                                     formattedTitle);
                            if (legendMineral != null)
                            {
                                series.SetColour(legendMineral, () => _mineralColorResolverFactory.GetResolver(ProjectId));
                                found = true;
                            }
                        }

                        // Nothing matched, so the series takes a generated colour and the method
                        // will report a fallback.
                        if (!found)
                        {
                            hasFallen = true;

                            series.SetColour(LegendHolder.GetNextAvailableColour(), () => _mineralColorResolverFactory.GetResolver(ProjectId));
                        }

                        // Records the colour so a later series with the same normalised code hits
                        // the first branch. Unlike the reserved branch, this also happens for
                        // series with no values.
                        LegendHolder.UseColourFor(formattedTitle, series, series.Total <= 0);
                    }
                }
            }

            return hasFallen.GetValueOrDefault();
        }

        /// <summary>
        /// Returns early, in order, if there is no report, no workspace graphs, or no workspace
        /// entry for this InstanceId. CanConfigure is refreshed only when the graphs exist, and
        /// workspace settings are applied only when DidChange reports a change.
        /// </summary>
        protected override void Update(AppState state)
        {
            base.Update(state);
            if (AllSeriesHeader == null) return;
            if (DepthReport == null) return;

            var project = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
            if (project?.SelectedWorkspace?.Graphs == null) return;
            if (project == null) return;
            UpdateGraphTypeFromFutureSelect();


            _canConfigure = project?.IsEditingWorkspace ?? false;
            RaisePropertyChanged(() => CanConfigure);

            var myWSRep = project.SelectedWorkspace.Graphs.FirstOrDefault(x => x.UniqueId == InstanceId);
            if (myWSRep == null) return;
            if (DidChange(project.WorkspacesChanged, "WorkspaceChanged"))
            {
                UpdateFromWorkspace(project, myWSRep);
            }
        }

        /// <summary>
        /// A missing visibility defaults to visible, a null description becomes an empty string,
        /// and a null title falls back to ResetTitle.
        /// </summary>
        protected override void UpdateFromWorkspace(ProjectState project, WorkspaceReport myWSRep)
        {
            base.UpdateFromWorkspace(project, myWSRep);

            Order = myWSRep.Order;
            IsVisible = myWSRep.IsVisible.GetValueOrDefault(true);
            if(myWSRep?.ReportDescription != null)
                ReportDescription = myWSRep.ReportDescription;
            else
                ReportDescription = "";
            if (myWSRep?.Title != null)
                Title = myWSRep.Title;
            else
                ResetTitle();

            RaisePropertyChanged(() => DisplayModel);
        }

        /// <summary>
        /// Does nothing if the name is already selected. A name with no case-sensitive match sets
        /// SelectedSeries to null, which clears the selection. The flag keeps this code-driven
        /// change out of the store.
        /// </summary>
        public override void SelectNamedData(string dataName)
        {
            if (SelectedSeries?.OriginalName == dataName) return;

            _selectedByUser = false;
            var dataToSelect = AllSeries.FirstOrDefault(x => x.OriginalName == dataName);
            SelectedSeries = dataToSelect;
            _selectedByUser = true;
        }

        /// <summary>
        /// Matches names ignoring case. The All header has no Series, so it is never changed here.
        /// Notifications fire only when visibility actually changes.
        /// </summary>
        public override void ChangeNamedDataVisibility(string dataName, bool isVisible)
        {
            var dataToView = AllSeries.FirstOrDefault(x => x.OriginalName.Equals(dataName, StringComparison.OrdinalIgnoreCase));
            if (dataToView?.Series != null && dataToView.Series.Visible != isVisible)
            {
                dataToView.Series.Visible = isVisible;

                RaisePropertyChanged(() => DisplayModel);
                RaisePropertyChanged(() => DepthReport);
            }
        }

        /// <summary>
        /// With no selection the whole refresh is skipped, including the base redraw.
        /// </summary>
        protected override void RefreshGraphDisplay()
        {
            if (_selectedSeries == null) return;

            base.RefreshGraphDisplay();

            UpdateAvailableGraphTypes();
            CalculateMinMaxXValues();

            RaisePropertyChanged(() => DisplayModel);
            RaisePropertyChanged(() => DepthReport);
        }

        public override ReportRange SeriesAbsoluteRange { get; set; }

        public double MinXValue { get { return _minXValue; } }
        public double MaxXValue { get { return _maxXValue; } }

        /// <summary>
        /// A global range wins over a project range, and both win over the computed min and max.
        /// Assignments are ignored.
        /// </summary>
        public override ReportRange XRange
        {
            get
            {
                if (_globalXRange != null)
                    return _globalXRange;

                if (_projectRange != null)
                    return _projectRange;

                return new ReportRange { From = _minXValue, To = _maxXValue };
            }
            set { /* do nothing */ }
        }
        private ReportRange _globalXRange;
        private ReportRange _projectRange;

        /// <summary>
        /// Each 120 units of delta shrink the visible length by 10%. For example, with the range 0
        /// to 800, the hover at 200 and a delta of 120, the new length is 720, from becomes 200 −
        /// 200×0.9 = 20 and to becomes 200 + 600×0.9 = 740, keeping the hover point's relative
        /// position. A negative delta zooms out.
        /// </summary>
        public void Zoom(int delta)
        {
            var from = VisibleRange.From;
            var to = VisibleRange.To;
            var length = to - from;

            var fullLength = DepthRange.To - DepthRange.From;

            // For every 120 of delta we change the zoom by 10% closer
            var normalisedScrollChange = delta / 120d;
            var scrollChange = 0.1 * normalisedScrollChange;

            // With no hover depth (NaN) the zoom centres on the middle of the visible window.
            double zoomDepth = HoverDepth;
            if (double.IsNaN(zoomDepth))
            {
                zoomDepth = (from + to) / 2;
            }

            // Work out the zoom change
            var newLength = length * (1 - scrollChange);
            // The length is clamped between the global smallest zoom depth and the full depth
            // range, so zooming out never goes past the whole report.
            if (newLength < GlobalSmallestZoomDepth)
            {
                newLength = GlobalSmallestZoomDepth;
            }
            if (newLength > fullLength)
            {
                newLength = fullLength;
            }

            // Update the from/to so it always keeps the selected depth in the center of the zoom region
            // So if scrolling with the mouse over 400, and the to/from are at 0/800
            // then they will both move in the same direction, leaving the new length
            // positioned at from: 190 to: 590
            // So 400 is always in the center
            var newFrom = zoomDepth - ((zoomDepth - from) * (newLength / length));
            var newTo = zoomDepth + ((to - zoomDepth) * (newLength / length));

            // A window pushed past either end is shifted back inside while keeping its length.
            // When the length equals the full range, both clamps give exactly DepthRange.
            if (newFrom < DepthRange.From)
            {
                newFrom = DepthRange.From;
                newTo = newFrom + newLength;
            }

            if (newTo > DepthRange.To)
            {
                newTo = DepthRange.To;
                newFrom = newTo - newLength;
            }

            VisibleRange = new ReportRange(newFrom, newTo);
        }

        /// <summary>
        /// Notifies DisplayModel only when a series is selected and a range actually changed.
        /// </summary>
        public override void UpdateXRange()
        {
            if (_selectedSeries != null && CalculateMinMaxXValues())
            {
                RaisePropertyChanged(() => DisplayModel);
            }
        }

        /// <summary>
        /// Returns true if the X range or the series absolute range changed. The X range is forced
        /// to start at 0 and end at no less than 100, so a computed 0–65 becomes 0–100 while 0–140
        /// stays as it is. It is compared against XRange, which may be an overriding global or
        /// project range, not only the stored min and max.
        /// </summary>
        private bool CalculateMinMaxXValues()
        {
            var graphRanges = SelectedGraphType.GetRanges(DepthReport);
            if (graphRanges == null)
            {
                return false;
            }

            // normalisation of the graph ranges to make min always 0% 
            // and to make sure the graph does not adapt to negative values
            // as this lead to having the 0% value under the axis
            // this condition prevents 0-100 to be changed for any other range
            // followed by Math.Max which ensures that minimum range is always 0-100
            graphRanges.XRange.From = 0;
            graphRanges.XRange.To = Math.Max(graphRanges.XRange.To, 100);

            var hasChanged = false;
            if (graphRanges.XRange != null && !graphRanges.XRange.Equals(XRange))
            {
                _minXValue = graphRanges.XRange.From;
                _maxXValue = graphRanges.XRange.To;
                RaisePropertyChanged(() => XRange);

                // Runs after the min and max are stored, because the step is derived from XRange.
                UpdateXAxisStepSize();

                hasChanged = true;
            }

            if (graphRanges.SeriesAbsoluteRange != null && !graphRanges.SeriesAbsoluteRange.Equals(SeriesAbsoluteRange))
            {
                SeriesAbsoluteRange = graphRanges.SeriesAbsoluteRange;
                RaisePropertyChanged(() => SeriesAbsoluteRange);

                hasChanged = true;
            }

            return hasChanged;
        }

        public double XStep { get; set; }

        /// <summary>
        /// The step is a quarter of XRange.Diff, rounded to a whole number when above 2. For
        /// example, 0–100 gives 25, 0–130 gives 32.5, which Math.Round turns into 32, and 0–6 keeps
        /// 1.5.
        /// </summary>
        private void UpdateXAxisStepSize()
        {
            // This used to have -1 on the from, just because
            // the original data had 0 as the first value
            // but it makes the graph look weird
            var diff = XRange.Diff;
            XStep = diff / 4;
            if (XStep > 2)
            {
                XStep = Math.Round(XStep);
            }
            RaisePropertyChanged(() => XStep);
        }
    }
}
