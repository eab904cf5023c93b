/*
 * Presents a depth report one series at a time. DepthReportChanged rebuilds the selectable series
 * and picks one; the SelectedSeries setter swaps visibility and calls RefreshGraphDisplay, which
 * recomputes the X range and step. Update and UpdateFromWorkspace pull titles, descriptions,
 * series names and order from the project's selected workspace in the app store. The displayed X
 * range is layered: a global range wins over a project range, which wins over the range computed
 * for the selected series. A private flag is cleared around every selection the code makes itself,
 * so only user choices are dispatched to the store.
 */
using Mitatix.App.Common.General.Factories;
using Mitatix.App.Common.Services.Report;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.File;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using IXTADOR.Shared.Services.General.Extensions;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public abstract class SpectralReportViewModel : BaseReportViewModel, IDisposable
    {
        /// <summary>
        /// Changed only through the SelectedSeries setter, which keeps the Selected, Visible and
        /// IsSelected flags in step.
        /// </summary>
        private SelectableSeries _selectedSeries;
        /// <summary>
        /// Computed X bounds from the selected graph type; they start at 0..1 so XRange has a span
        /// before any series is measured.
        /// </summary>
        private double _minXValue;
        private double _maxXValue = 1;
        private bool _canConfigure;
        private ReportRange _globalXRange;
        private ReportRange _projectRange;
        /// <summary>
        /// While false, the SelectedSeries setter skips dispatching; it stays false until the first
        /// DepthReportChanged completes.
        /// </summary>
        private bool _selectedByUser;

        protected abstract void UpdateAvailableGraphTypes();

        private static readonly Regex SeriesRangeRegex = new Regex(@"^([a-zA-Z]+)(\d+):(\d+)$");

        public BoreholeItemsContainerViewModel Parent { get; set; }
        public double MinXValue => _minXValue;
        public double MaxXValue => _maxXValue;

        public override ReportRange XRange
        {
            get
            {
                // A global range beats a project range, which beats the computed bounds.
                if (_globalXRange != null) return _globalXRange;
                if (_projectRange != null) return _projectRange;

                return new ReportRange
                {
                    From = _minXValue,
                    To = _maxXValue
                };
            }
            // Assignments are ignored; the range changes only through SetGlobalXRange,
            // SetProjectXRange and CalculateMinMaxXValues.
            set { }
        }
        public override ReportRange SeriesAbsoluteRange { get; set; }

        /// <summary>
        /// Sets the range shared across boreholes; while set it wins in XRange. Null clears it.
        /// </summary>
        public void SetGlobalXRange(ReportRange range)
        {
            _globalXRange = range;
            RaisePropertyChanged(() => XRange);
            RaisePropertyChanged(() => DisplayModel);
        }

        /// <summary>
        /// Sets the project's range; it is used in XRange when no global range is set. Null
        /// clears it.
        /// </summary>
        public void SetProjectXRange(ReportRange range)
        {
            _projectRange = range;
            RaisePropertyChanged(() => XRange);
            RaisePropertyChanged(() => DisplayModel);
        }
        public double XStep { get; set; }

        /// <summary>
        /// Every legend-related property depends on the override flag, so each is re-raised for
        /// bindings.
        /// </summary>
        protected override void HandleOverrideLegendChanged(bool value)
        {
            RaisePropertyChanged(() => ShowLegend);
            RaisePropertyChanged(() => ShowLegendOverride);
            RaisePropertyChanged(() => HasLegend);
            RaisePropertyChanged(() => CanOverrideGraphColours);
            RaisePropertyChanged(() => ShowLinkedLegend);
            RaisePropertyChanged(() => ShowLinkedHeatmapLegend);
            RaisePropertyChanged(() => ShowStatisticsLegend);
            RaisePropertyChanged(() => DepthReport);
        }

        public override bool CanConfigure => _canConfigure;

        /// <summary>
        /// After each width change, the legend visibility properties are re-raised so bound views
        /// re-evaluate them.
        /// </summary>
        public int Width
        {
            get => base.Width;
            set
            {
                base.Width = value;
                RaisePropertyChanged(() => ShowLegend);
                RaisePropertyChanged(() => ShowLinkedLegend);
                RaisePropertyChanged(() => ShowLinkedHeatmapLegend);
                RaisePropertyChanged(() => ShowStatisticsLegend);
            }
        }

        public SpectralReportViewModel(IMvxFileStore fileStore,
            IDepthReportRetriever reportRetriever,
            ICsvReportRetriever csvReportRetriever,
            Redux.IStore<AppState> store,
            IReportExporter reportExporter,
            IMvxViewModelLoader viewModelLoader,
            IMineralColorResolverFactory mineralColorResolverFactory) : base(
                fileStore,
                reportRetriever,
                csvReportRetriever,
                store,
                reportExporter,
                viewModelLoader,
                mineralColorResolverFactory)
        {
            // X labels show at most two decimals: 3.14159 becomes "3.14" and 2.0 becomes "2".
            XFormatter = val => val.ToString("0.##");
        }

        public override void OnClose()
        {
            base.OnClose();
            Dispose();
        }

        public override SelectableSeries SelectedSeries
        {
            get => _selectedSeries;
            // One series is shown at a time: the old selection is hidden before the new one is
            // made visible, and only a user's choice is dispatched to the store.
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

                _selectedSeries = value;

                if (_selectedSeries != null)
                {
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

                // The graph is refreshed before the delegate and visibility notifications run, so
                // listeners see the recomputed X range.
                RaisePropertyChanged(() => SelectedSeries);
                RefreshGraphDisplay();

                if (_selectedSeries != null)
                {
                    Delegate?.SeriesSelected(this, _selectedSeries.OriginalName);
                    NotifySeriesVisibilityChanged(_selectedSeries);
                }

                RaisePropertyChanged(() => DisplayModel);
            }
        }

        /// <summary>
        /// Follows a linked master report's selection, but only when both reports have a selection.
        /// Their titles must also share more than three leading characters by
        /// CountSameStartingCharacters, and one title must mention depth while the other mentions
        /// wavelength.
        /// </summary>
        private void MasterLinkSelectedSeriesChanged(SpectralReportViewModel master, SelectableSeries masterSelectedSeries)
        {
            if (masterSelectedSeries == null) return;
            if (_selectedSeries == null) return;

            var charCount = master.Title.CountSameStartingCharacters(Title);
            if (charCount <= 3) return;

            if (!((master.Title.ToLowerInvariant().Contains("depth") &&
                  Title.ToLowerInvariant().Contains("wavelength")) ||
                  (master.Title.ToLowerInvariant().Contains("wavelength") &&
                   Title.ToLowerInvariant().Contains("depth")))) return;

            // Names reduce to their numeric part: letters, digits, then an optional ":digits" or
            // "_digits" suffix. For example, "abc1200:1300" becomes "1200:1300" and "abc7_2"
            // becomes "7_2"; names that don't match are compared whole.
            var pattern = @"^([a-zA-Z]+)(\d+)(?::(\d+)|_(\d+))?$";

            var masterMatch = Regex.Match(masterSelectedSeries.Name, pattern);
            var matchingMatch = Regex.Match(_selectedSeries.Name, pattern);

            var masterSeriesName = masterSelectedSeries.Name;
            var myMatchingSeriesName = _selectedSeries.Name;

            if (masterMatch.Success)
            {
                var value = masterMatch.Groups[2].Value;
                var extra = masterMatch.Groups[3].Success ? ":" + masterMatch.Groups[3].Value :
                    (masterMatch.Groups[4].Success ? "_" + masterMatch.Groups[4].Value : "");
                masterSeriesName = value + extra;
            }

            if (matchingMatch.Success)
            {
                var value = matchingMatch.Groups[2].Value;
                var extra = matchingMatch.Groups[3].Success ? ":" + matchingMatch.Groups[3].Value :
                    (matchingMatch.Groups[4].Success ? "_" + matchingMatch.Groups[4].Value : "");
                myMatchingSeriesName = value + extra;
            }

            // Already on the equivalent series, so nothing changes.
            if (masterSeriesName == myMatchingSeriesName) return;

            // Matching is a substring test on display names, taken in the collection's current
            // order.
            var matchingSeries = AllSeries.FirstOrDefault(x => x.Name.Contains(masterSeriesName));

            if (matchingSeries == null) return;

            // Goes through the setter, so the selection is dispatched whenever _selectedByUser is
            // true.
            SelectedSeries = matchingSeries;
        }

        protected override List<IMineralColour> MineralLegend()
        {
            return null;
        }

        public override Action<string> OpenSeriesCallback
        {
            get => base.OpenSeriesCallback;
            set
            {
                base.OpenSeriesCallback = value;
                // Each existing series takes the current CanOpenSeriesReport value once the
                // callback changes.
                if (AllSeries == null) return;
                foreach (var series in AllSeries)
                {
                    series.OpenSeriesEnabled = CanOpenSeriesReport;
                }
            }
        }

        protected override void DepthReportChanged(AppState state, Action updateDepths)
        {
            // Selections made while rebuilding must not be dispatched as user choices; the flag is
            // set back to true at the end.
            _selectedByUser = false;

            // Clearing first hides the previous series before AllSeries is replaced.
            SelectedSeries = null;

            var projectId = state.NavigationState.ProjectId;
            WorkspaceDTO workspace = null;
            // Without a project id, the workspace stays null and is passed that way to
            // GetWorkspaceName.
            if (projectId != null)
            {
                var project = AppStateSelectors.GetProject(state, projectId);
                workspace = project?.SelectedWorkspace;
            }

            if (DepthReport?.Series != null)
            {
                var allSelectableSeries = new List<SelectableSeries>(DepthReport.Series.Count());

                // Series with blank names are skipped, so AllSeries can be shorter than
                // DepthReport.Series.
                foreach (var depthReportSeries in DepthReport.Series.Where(x => !string.IsNullOrWhiteSpace(x.Name)))
                {
                    var selectableSeries = new SelectableSeries
                    {
                        OriginalName = depthReportSeries.Name,
                        Name = workspace.GetWorkspaceName(depthReportSeries.Name, SensorTitle, ReportName),
                        Series = depthReportSeries,
                        OpenSeriesEnabled = CanOpenSeriesReport,
                        OpenNewReport = new MvxCommand(() => OpenSeriesCallback?.Invoke(depthReportSeries.Name))
                    };

                    // After a visibility toggle, the delegate is told first, then the graph is
                    // redrawn.
                    selectableSeries.PostChangeVisibility = () =>
                    {
                        Delegate?.SeriesVisibilityChanged(this, depthReportSeries.Name, selectableSeries.IsVisible);
                        RefreshGraphDisplay();
                        NotifySeriesVisibilityChanged(selectableSeries);
                    };


                    // Every series starts hidden; only the selected one is made visible.
                    selectableSeries.Series.Visible = false;
                    allSelectableSeries.Add(selectableSeries);
                }

                // Sorted by Order, then by display Name, the same key that OrderAllSeriesByName
                // uses.
                AllSeries = new ObservableCollection<SelectableSeries>(allSelectableSeries.OrderBy(x => x.Order).ThenBy(x => x.Name));

                // A pending SeriesToSelect, matched exactly by original name, takes precedence.
                // updateDepths runs before the selection, and the request is cleared once used.
                var requestedSeries = AllSeries.FirstOrDefault(x => x.OriginalName == SeriesToSelect);
                if (requestedSeries != null)
                {
                    updateDepths();
                    SelectedSeries = requestedSeries;
                    SeriesToSelect = null;
                    RaisePropertyChanged(() => SelectedSeries);
                }

                RaisePropertyChanged(() => AllSeries);
            }

            // Falls back to the first series when nothing was requested or the request matched no
            // series.
            if (DepthReport != null && SelectedSeries == null)
            {
                SelectFirstSeries();
            }

            _selectedByUser = true;
        }

        protected override void RefreshGraphDisplay()
        {
            // With no selected series there is nothing to draw or measure, so even the base
            // refresh is skipped.
            if (_selectedSeries == null) return;

            base.RefreshGraphDisplay();

            // CalculateMinMaxXValues asks SelectedGraphType for its ranges, so the available graph
            // types are refreshed first.
            UpdateAvailableGraphTypes();
            CalculateMinMaxXValues(_selectedSeries.Series);
            RaisePropertyChanged(() => DisplayModel);
            RaisePropertyChanged(() => DepthReport);
        }

        /// <summary>
        /// Hides every series, then walks AllSeries. The first item becomes SelectedSeries and
        /// visible; once SelectedSeries is set, the null test fails for every later item, which
        /// stays hidden.
        /// </summary>
        private void SelectFirstSeries()
        {
            foreach (var series in AllSeries)
            {
                series.Series.Visible = false;
            }

            SelectedSeries = null;

            foreach (var series in AllSeries)
            {
                if (SelectedSeries == null)
                {
                    series.Series.Visible = true;
                    SelectedSeries = series;
                }
                else
                {
                    series.Series.Visible = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the graph type yields an X or absolute range that differs from
        /// the current one. A series with no values sets ErrorMessage, disables retry and returns
        /// false.
        /// </summary>
        private bool CalculateMinMaxXValues(DepthSeries series)
        {
            if (series.CalculateRange() == null)
            {
                ErrorMessage = "The series does not contain any values.";
                CanRetry = false;
                RaisePropertyChanged(() => CanRetry);
                return false;
            }
            // A measurable series clears any earlier error.
            ErrorMessage = null;

            var ranges = SelectedGraphType.GetRanges(DepthReport);

            if (ranges == null)
                return false;

            var hasRange = false;

            // Compared with XRange, which may be a global or project range. If one is set and
            // differs, the computed bounds are still stored, but XRange keeps returning the set
            // range.
            if (ranges.XRange != null && !ranges.XRange.Equals(XRange))
            {
                _minXValue = ranges.XRange.From;
                _maxXValue = ranges.XRange.To;

                RaisePropertyChanged(() => XRange);
                UpdateXAxisStepSize();
                hasRange = true;
            }

            if (ranges.SeriesAbsoluteRange != null && !ranges.SeriesAbsoluteRange.Equals(SeriesAbsoluteRange))
            {
                SeriesAbsoluteRange = ranges.SeriesAbsoluteRange;
                RaisePropertyChanged(() => SeriesAbsoluteRange);
                hasRange = true;
            }

            return hasRange;
        }

        /// <summary>
        /// Splits the range into four steps; steps above 2 are rounded to whole numbers using
        /// Math.Round's default to-even rule. A range of 0..10 gives 2.5, which rounds to 2; a
        /// range of 0..3 keeps 0.75.
        /// </summary>
        private void UpdateXAxisStepSize()
        {
            var diff = XRange.Diff;

            XStep = diff / 4;

            if (XStep > 2)
            {
                XStep = Math.Round(XStep);
            }

            RaisePropertyChanged(() => XStep);
        }

        /// <summary>
        /// Runs on store updates and returns early until a project, a series list and a depth
        /// report all exist.
        /// </summary>
        protected override void Update(AppState state)
        {
            base.Update(state);

            var projectId = state.NavigationState?.ProjectId;

            if (projectId == null) return;
            if (AllSeries == null) return;
            if (DepthReport == null) return;

            var project = AppStateSelectors.GetProject(state, projectId);
            if (project == null) return;

            UpdateGraphTypeFromFutureSelect();

            // Configuring is allowed only while the project is editing its workspace.
            _canConfigure = project.IsEditingWorkspace;
            RaisePropertyChanged(() => CanConfigure);

            // A project without a selected workspace has no workspace entry for this report.
            var myWSRep = project.SelectedWorkspace?.Graphs.FirstOrDefault(x => x.UniqueId == InstanceId);

            // Workspace settings are reapplied only when DidChange reports a change under the
            // "WorkspaceChanged" key, not on every store update.
            if (myWSRep != null && DidChange(project.WorkspacesChanged, "WorkspaceChanged"))
                UpdateFromWorkspace(project, myWSRep);
        }

        /// <summary>
        /// A missing description becomes an empty string and a missing title falls back to
        /// ResetTitle, then the series names are refreshed from the workspace.
        /// </summary>
        protected override void UpdateFromWorkspace(ProjectState project, WorkspaceReport myWSRep)
        {
            base.UpdateFromWorkspace(project, myWSRep);
            Order = myWSRep.Order;

            if (myWSRep?.ReportDescription != null)
            {
                ReportDescription = myWSRep.ReportDescription;
            }
            else
            {
                ReportDescription = "";
            }

            if (myWSRep?.Title != null)
            {
                Title = myWSRep.Title;
            }
            else
            {
                ResetTitle();
            }

            WorkspacesChangedHandler(project);

            RaisePropertyChanged(() => DisplayModel);
        }

        /// <summary>
        /// Looks up each series in the workspace's series map by its lower-cased original name. A
        /// hit supplies the display name and description; a miss reverts to the original name with
        /// no description.
        /// </summary>
        private void WorkspacesChangedHandler(ProjectState project)
        {
            var ws = project.SelectedWorkspace;
            if (ws == null) return;

            foreach (var series in AllSeries)
            {
                var originalName = series.OriginalName?.ToLowerInvariant();
                if (originalName == null) continue;

                var exists = ws.Series?.ContainsKey(originalName) ?? false;

                if (exists)
                {
                    var newSeries = ws.Series[originalName];
                    series.Name = ws.GetWorkspaceName(series.OriginalName, SensorTitle, ReportName);
                    series.Description = newSeries.Description;

                    series.RaisePropertyChanged(() => series.Name);
                    series.RaisePropertyChanged(() => series.Description);
                    series.RaisePropertyChanged(() => series.Series);
                }
                else
                {
                    series.Name = series.OriginalName;
                    series.Description = null;

                    series.RaisePropertyChanged(() => series.Name);
                    series.RaisePropertyChanged(() => series.Description);
                    series.RaisePropertyChanged(() => series.Series);
                }
            }

            // Renaming can change the sort position, so the list is reordered and the X range is
            // recomputed.
            OrderAllSeriesByName();

            UpdateXRange();
        }

        /// <summary>
        /// Reorders AllSeries in place with Move, keeping the same collection instance for bound
        /// views; nothing happens while no series is selected. After step i, the first i+1 items
        /// match the sorted list: with equal Order, [C,A,B] becomes [A,C,B], then [A,B,C].
        /// </summary>
        private void OrderAllSeriesByName()
        {
            if (AllSeries == null) return;
            if (SelectedSeries == null) return;

            var orderedSeries = AllSeries.OrderBy(x => x.Order).ThenBy(x => x.Name).ToList();

            if (AllSeries.SequenceEqual(orderedSeries)) return;

            for (var i = 0; i < AllSeries.Count; i++)
            {
                AllSeries.Move(AllSeries.IndexOf(orderedSeries[i]), i);
            }
        }

        /// <summary>
        /// Selects by original name, ignoring case, without dispatching. A null name clears the
        /// selection, and an unknown name also leaves nothing selected.
        /// </summary>
        public override void SelectNamedData(string dataName)
        {
            if (AllSeries == null) return;
            if (SelectedSeries?.OriginalName == dataName)
                return;

            _selectedByUser = false;

            if (SelectedSeries != null && dataName == null)
                SelectedSeries = null;
            else
            {
                var series = AllSeries?.FirstOrDefault(x =>
                    x.OriginalName.Equals(dataName, StringComparison.OrdinalIgnoreCase));
                SelectedSeries = series;
            }

            _selectedByUser = true;
        }

        public override void ChangeNamedDataVisibility(string dataName, bool isVisible)
        {
            var series = AllSeries?.FirstOrDefault(x => x.OriginalName.Equals(dataName, StringComparison.OrdinalIgnoreCase));
            // Only a real change of visibility triggers a redraw; unknown names and repeated
            // values do nothing.
            if (series?.Series != null && series.Series.Visible != isVisible)
            {
                series.Series.Visible = isVisible;
                RaisePropertyChanged(() => DisplayModel);
                RaisePropertyChanged(() => DepthReport);
            }
        }

        /// <summary>
        /// Raises DisplayModel only when a range actually changed.
        /// </summary>
        public override void UpdateXRange()
        {
            if (_selectedSeries == null) return;

            if (CalculateMinMaxXValues(_selectedSeries.Series))
                RaisePropertyChanged(() => DisplayModel);
        }

        /// <summary>
        /// The raw range of the selected series' values, ignoring any global or project range; null
        /// when nothing is selected.
        /// </summary>
        internal SeriesRange GetOriginalXRange()
        {
            return SelectedSeries?.Series?.CalculateRange();
        }

        /// <summary>
        /// Each 120 units of delta shrink the visible window by 10% around the hover depth, or
        /// around the window centre when the hover depth is NaN. The size is clamped between
        /// GlobalSmallestZoomDepth and the full DepthRange. Example: a window of 100..200 with
        /// pivot 150 and delta 120 gives size 90 and window 105..195.
        /// </summary>
        public void Zoom(int delta)
        {
            var prevMin = VisibleRange.From;
            var prevMax = VisibleRange.To;
            var sizeRange = prevMax - prevMin;
            var depthRange = DepthRange.To - DepthRange.From;
            var zoomFactor = delta / 120.0;
            var zoomAmount = 0.1 * zoomFactor;

            var pivotDepth = HoverDepth;
            if (double.IsNaN(pivotDepth))
                pivotDepth = (prevMin + prevMax) / 2;

            // A negative delta grows the window: delta -120 turns a size of 100 into 110.
            var newRange = sizeRange * (1 - zoomAmount);
            if (newRange < GlobalSmallestZoomDepth)
                newRange = GlobalSmallestZoomDepth;

            if (newRange > depthRange)
                newRange = depthRange;

            // Both sides scale by the same ratio, so the pivot keeps its relative position in the
            // window.
            var newMin = pivotDepth - (pivotDepth - prevMin) * (newRange / sizeRange);
            var newMax = pivotDepth + (prevMax - pivotDepth) * (newRange / sizeRange);

            // A window pushed past either end is shifted back inside rather than clipped, so its
            // size stays newRange.
            if (newMin < DepthRange.From)
            {
                newMin = DepthRange.From;
                newMax = newMin + newRange;
            }

            if (newMax > DepthRange.To)
            {
                newMax = DepthRange.To;
                newMin = newMax - newRange;
            }

            VisibleRange = new ReportRange(newMin, newMax);
        }
    }
}
