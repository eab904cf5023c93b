/*
 * Keeps a set of borehole charts stacked along one depth axis and holds them all on a shared depth
 * window. Graph charts go in Items and boundary charts in BoundaryItems, with one cross report as
 * a child. Store updates, chart additions and removals, and loaded data all end in the same
 * refresh chain: UpdateAllDataDepth works out the limits, UpdateSubviewsDepths pushes the limits
 * and window to every chart, UpdateIndicatorPositions turns depths into fractions of the window,
 * and NotifyOfAvailableActionChanges raises the derived flags. Charts call back through the
 * IBoreholeItemDelegate methods, which update sibling charts, dispatch workspace changes to the
 * store or publish messenger messages. Depth fields use double.MinValue and double.MaxValue to
 * mean no range is known yet.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Extensions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using Mitatix.App.Common.Components.Settings.Messages;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public partial class BoreholeItemsContainerViewModel : MvxComponent<AppState>, IBoreholeItemDelegate
    {
        /// <summary>
        /// Set by the constructor, so GetCurrent returns the most recently constructed instance, or
        /// null before any exists.
        /// </summary>
        private static BoreholeItemsContainerViewModel _instance;

        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IMvxMessenger _messenger;

        private string _boreholeId;
        private string _projectId;

        /// <summary>
        /// Hover depths in absolute depth. The first entry is the primary one, and entries equal to
        /// -1 are skipped when indicators are built.
        /// </summary>
        private double[] _hoverDepths = new double[0];
        private readonly DepthIndicatorColourResolver _depthIndicatorColourResolver = new DepthIndicatorColourResolver();

        /// <summary>
        /// Highlight bounds in absolute depth. UpdateIndicatorPositions converts them to
        /// HighlightStartPercentage and HighlightEndPercentage, and MoveViewToFitHighlightBest
        /// reads them.
        /// </summary>
        private double _highlightDepthStart;
        private double _highlightDepthEnd;
        /// <summary>
        /// Raw width as set by the view. The DepthDisplayWidth getter reports 0 for any value of 34
        /// or less.
        /// </summary>
        private double _depthDisplayWidth;

        /// <summary>
        /// The borehole's own imaging range, taken from its StartDepth and EndDepth in Update. The
        /// sentinels stand for a missing value and are left out of the data range.
        /// </summary>
        private double _imagingStartDepth = double.MinValue;
        private double _imagingEndDepth = double.MaxValue;

        /// <summary>
        /// The union of the imaging range and the data range of every chart with data, computed in
        /// UpdateAllDataDepth. DepthIsFocused switches the limits between this range and the
        /// imaging range.
        /// </summary>
        private double _allStartDepth = double.MinValue;
        private double _allEndDepth = double.MaxValue;

        /// <summary>
        /// The current window shared by all charts, in absolute depth.
        /// </summary>
        private double _visibleStartDepth = double.MinValue;
        private double _visibleEndDepth = double.MaxValue;

        private bool _depthIsFocused;
        private bool _hideDragDropHint;

        /// <summary>
        /// Copied onto each chart in AddItem and onto all current charts whenever AllowExport is
        /// set.
        /// </summary>
        private bool _allowExport = true;
        /// <summary>
        /// ShowDragAndDropHint requires at least 300, so the default of 800 allows the hint until
        /// the view reports a smaller width.
        /// </summary>
        private double _width = 800;
        /// <summary>
        /// The workspace whose stored report settings DataLoaded and SetLinkedReports apply to
        /// matching charts, looked up by InstanceId.
        /// </summary>
        private WorkspaceDTO _currentWorkspace;

        public static BoreholeItemsContainerViewModel GetCurrent()
        {
            return _instance;
        }

        /// <summary>
        /// Formats a depth with at most two decimals and no trailing zeros, e.g. 1.234 becomes
        /// "1.23" and 3.0 becomes "3".
        /// </summary>
        public Func<double, string> YFormatter { get; set; } = val =>
        {
            return val.ToString("0.##");
        };

        #region Alerters
        /// <summary>
        /// AddItem places any IBoundaryItem here and any IGraphItem in Items. Both collections take
        /// part in the data range, the window push and RemoveAll.
        /// </summary>
        public ObservableCollection<IBoundaryItem> BoundaryItems { get; } = new ObservableCollection<IBoundaryItem>();
        public ObservableCollection<IGraphItem> Items { get; } = new ObservableCollection<IGraphItem>();

        public CrossReportViewModel ZoneReportViewModel { get; set; }

        /// <summary>
        /// Builds a new object from the limits on every read. UpdateIndicatorPositions raises it
        /// together with VisibleRange.
        /// </summary>
        public ReportRange DepthRange => new ReportRange()
        {
            From = MinDepth,
            To = MaxDepth
        };

        public ReportRange VisibleRange => new ReportRange()
        {
            From = VisibleStartDepth,
            To = VisibleEndDepth
        };

        /// <summary>
        /// The limits handed to every chart through ChangeDepthLimits. They equal the full data
        /// range, or the imaging range while DepthIsFocused is true.
        /// </summary>
        public double MinDepth { get; private set; } = double.MinValue;
        public double MaxDepth { get; private set; } = double.MaxValue;

        /// <summary>
        /// Highlight bounds as fractions of the visible window from GetDepthPercentage. They can
        /// fall below 0 or above 1 when the highlight lies outside the window.
        /// </summary>
        public double HighlightStartPercentage { get; private set; }
        public double HighlightEndPercentage { get; private set; }

        /// <summary>
        /// Stamped with the local time whenever charts are added, removed or all cleared.
        /// </summary>
        public DateTime ReportsChangedDateTime { get; set; }

        /// <summary>
        /// Gets or sets the visible start depth, expressed in absolute depth.
        /// </summary>
        public double VisibleStartDepth
        {
            get
            {
                return _visibleStartDepth;
            }
            set
            {
                _visibleStartDepth = value;
                // HasDepthActions and IsZoomed are raised as well because both are derived from
                // the window. The setter doesn't push the window to the charts; callers run
                // UpdateSubviewsDepths for that.
                RaisePropertyChanged(() => VisibleStartDepth);
                RaisePropertyChanged(() => HasDepthActions);
                RaisePropertyChanged(() => IsZoomed);
            }
        }
        public double VisibleEndDepth
        {
            get
            {
                return _visibleEndDepth;
            }
            set
            {
                _visibleEndDepth = value;
                RaisePropertyChanged(() => VisibleEndDepth);
                RaisePropertyChanged(() => HasDepthActions);
                RaisePropertyChanged(() => IsZoomed);
            }
        }
        /// <summary>
        /// The fraction of the first kept hover indicator, or NaN when there is none.
        /// </summary>
        public double DepthIndicatorPercentage { get; private set; }


        #region Interactive
        /// <summary>
        /// True when either the zoom can be reset or the focus toggle would change something.
        /// </summary>
        public bool HasDepthActions => IsZoomed || CanFocus;

        /// <summary>
        /// Indicators count only while the depth column itself is shown.
        /// </summary>
        public bool HasDepthIndicators => ShowDepth && DepthIndicators.Count > 0;
        /// <summary>
        /// True while there is a primary marker, i.e. DepthIndicatorPercentage is not NaN.
        /// </summary>
        public bool HasDepthIndicator => !double.IsNaN(DepthIndicatorPercentage);
        public bool HasMultipleDepthIndicators => DepthIndicators.Count > 1;

        public ObservableCollection<DepthIndicatorDisplayModel> DepthIndicators { get; } = new ObservableCollection<DepthIndicatorDisplayModel>();

        /// <summary>
        /// One hover marker: its position as a fraction of the visible window and the colour it is
        /// drawn in.
        /// </summary>
        public class DepthIndicatorDisplayModel
        {
            public double Percentage { get; set; }

            public IHaveColour Colour { get; set; }
        }

        /// <summary>
        /// Maps an indicator's index to a colour from a fixed palette of five entries, cycling
        /// round. A negative index is treated as 0, and index 7 gives 7 % 5 = 2, the third colour.
        /// </summary>
        internal class DepthIndicatorColourResolver
        {
            private static readonly IHaveColour[] Palette =
            {
                new HaveColour { R = 64, G = 64, B = 64 },
                new HaveColour { R = 32, G = 96, B = 128 },
                new HaveColour { R = 96, G = 32, B = 112 },
                new HaveColour { R = 32, G = 112, B = 32 },
                new HaveColour { R = 96, G = 80, B = 24 }
            };

            public IHaveColour ResolveColour(int index)
            {
                if (index < 0)
                {
                    index = 0;
                }
                return Palette[index % Palette.Length];
            }
        }

        /// <summary>
        /// True when either collection holds a chart. Most derived flags below require it.
        /// </summary>
        public bool HasItems => Items.Any() || BoundaryItems.Any();
        /// <summary>
        /// Setting the flag pushes it to every chart already present; later charts pick it up in
        /// AddItem.
        /// </summary>
        public bool AllowExport
        {
            get
            {
                return _allowExport;
            }
            set
            {
                _allowExport = value;
                foreach (var item in Items)
                    item.AllowExport = _allowExport;
                foreach (var item in BoundaryItems)
                    item.AllowExport = _allowExport;
                RaisePropertyChanged(() => AllowExport);
            }
        }

        /// <summary>
        /// Shown only when the hint hasn't been dismissed in settings, no chart is open, and the
        /// container is at least 300 wide.
        /// </summary>
        public bool ShowDragAndDropHint => !_hideDragDropHint && !HasItems && _width >= 300;

        /// <summary>
        /// Width feeds only the hint rule, so the setter raises just ShowDragAndDropHint.
        /// </summary>
        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                RaisePropertyChanged(() => ShowDragAndDropHint);
            }
        }
        /// <summary>
        /// Zoomed means that, with charts present, the window differs from the limits at either
        /// end, as judged by the IsEqual extension.
        /// </summary>
        public bool IsZoomed => HasItems &&
            !(VisibleStartDepth.IsEqual(MinDepth) && VisibleEndDepth.IsEqual(MaxDepth));
        /// <summary>
        /// Focusing is offered when the imaging range and the full data range differ by more than 1
        /// at either end. For example, imaging 100–500 with a chart starting at 90 gives |100 − 90|
        /// = 10, which is more than 1.
        /// </summary>
        public bool CanFocus => HasItems &&
            (Math.Abs(_imagingStartDepth - _allStartDepth) > 1 ||
            Math.Abs(_imagingEndDepth - _allEndDepth) > 1);

        /// <summary>
        /// DepthDisplayWidth already maps widths of 34 or less to 0, so this needs a real column
        /// width and a non-empty window.
        /// </summary>
        public bool ShowDepth => DepthDisplayWidth > 34 && VisibleStartDepth < VisibleEndDepth;
        #endregion
        /// <summary>
        /// Mirrors the project's IsEditingWorkspace on each Update.
        /// </summary>
        public bool IsConfiguring { get; set; }

        #endregion

        public BoreholeItemsContainerViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, IMvxMessenger messenger)
            : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _messenger = messenger;
            _instance = this;
        }

        /// <summary>
        /// Does nothing until navigation names a borehole whose state exists. The cross report is
        /// created and added as a child on the first such update only, and it is kept across
        /// borehole changes.
        /// </summary>
        protected override void Update(AppState state)
        {
            if (string.IsNullOrEmpty(state.NavigationState.BoreholeId))
            {
                return;
            }

            var borehole = AppStateSelectors.GetBoreholeState(state, state.NavigationState.BoreholeId);
            if (borehole == null)
            {
                return;
            }

            if (ZoneReportViewModel == null)
            {
                ZoneReportViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<CrossReportViewModel>(new MvxBundle(new Dictionary<string, string>()), null), null) as CrossReportViewModel;
                AddChild(ZoneReportViewModel);
            }

            // Handle changing boreholes
            if (_boreholeId != state.NavigationState.BoreholeId)
            {
                // Reset clears the charts without dispatching workspace removals, so the stored
                // workspace keeps its reports for the new borehole.
                _boreholeId = state.NavigationState.BoreholeId;
                _projectId = state.NavigationState.ProjectId;

                ZoneReportViewModel.BoreholeId = _boreholeId;

                Reset();
            }

            _hideDragDropHint = state.SettingsState.HideDragDropHint;

            var project = AppStateSelectors.GetProject(state, state.NavigationState.ProjectId);
            if (project.SelectedWorkspace != null)
            {
                if (_currentWorkspace != project.SelectedWorkspace)
                {
                    _currentWorkspace = project.SelectedWorkspace;
                }

                IsConfiguring = project.IsEditingWorkspace;
                RaisePropertyChanged(() => IsConfiguring);

                // When the workspace's report order changes, the layout is rerun after a 100 ms
                // delay. The continuation runs on the scheduler captured from the current
                // synchronization context, so UpdateReportPositions touches Items on that context.
                var reportOrderChanged = project.SelectedWorkspace?.ReportOrderChanged;

                if (DidChange(reportOrderChanged, "workspaceReportOrder"))
                {
                    var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
                    Task.Factory.StartNew(() =>
                    {
                        Task.Delay(100).ContinueWith(task =>
                        {
                            UpdateReportPositions();
                        }, taskScheduler);
                    });
                }
            }

            // A missing start or end falls back to the sentinel, which UpdateAllDataDepth leaves
            // out of the data range.
            _imagingStartDepth = borehole.StartDepth ?? double.MinValue;
            _imagingEndDepth = borehole.EndDepth ?? double.MaxValue;

            // The order matters. Limits come first because the window may follow them, the charts
            // then receive both, and the percentages are computed against the resulting window
            // before the flags are raised.
            UpdateAllDataDepth();
            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();
        }

        /// <summary>
        /// Each section's From and To are turned into fractions of the visible window on every
        /// UpdateIndicatorPositions.
        /// </summary>
        public IEnumerable<DepthDisplayItem> NoDataSections { get; set; } = Enumerable.Empty<DepthDisplayItem>();

        /// <summary>
        /// Skipped while MaxDepth is 0 or less. Otherwise, with a window of 100–200, a section from
        /// 150 to 250 gets 0.5 and 1.5.
        /// </summary>
        private void UpdateDepthPercentages(DepthDisplayItem display)
        {
            if (MaxDepth <= 0)
            {
                return;
            }

            display.StartPercentage = GetDepthPercentage(display.From);
            display.EndPercentage = GetDepthPercentage(display.To);
        }

        #region Add/Remove
        /// <summary>
        /// Both background variants queue the real call onto the main thread through the
        /// dispatcher.
        /// </summary>
        public void AddItemFromBackgroundThread(IBoreholeItem item)
        {
            Dispatcher.RequestMainThreadAction(() => AddItem(item), true);
        }
        public void RemoveItemFromBackgroundThread(IBoreholeItem item)
        {
            Dispatcher.RequestMainThreadAction(() => RemoveItem(item), true);
        }

        /// <summary>
        /// A null item is ignored. The chart receives the export flag, limits and window before it
        /// is placed. If its data is already loaded, the workspace settings are applied at once
        /// through DataLoaded.
        /// </summary>
        public void AddItem(IBoreholeItem item)
        {
            if (item == null)
            {
                return;
            }

            item.AllowExport = AllowExport;
            item.ChangeDepthLimits(MinDepth, MaxDepth);
            item.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);

            item.Delegate = this;
            if (item is IPausable pausable)
                AddChild(pausable);

            if (item is IBoundaryItem)
            {
                BoundaryItems.Add(item as IBoundaryItem);

                UpdateReportReferences();
            }

            if (item is IGraphItem graphItem)
            {
                // Appends the chart last in both orderings; for example, with two graph charts
                // present the new one gets Order 2 and DisplayOrder 2.
                graphItem.Order = Items.Count;
                graphItem.DisplayOrder = Items.Count;

                Items.Add(item as IGraphItem);
                // Widths are recomputed so the new chart takes an equal share before the link
                // lists are rebuilt.
                UpdateReportPositions();

                UpdateReportReferences();
            }

            if (item.DataLoaded)
            {
                DataLoaded(item);
            }

            ReportsChangedDateTime = DateTime.Now;
        }

        /// <summary>
        /// A report that other reports still link to is only hidden and stays in Items so the links
        /// remain valid; RemoveUnlinkedAndInvisibleReports removes it later once no links remain.
        /// Otherwise its settings panel is closed, it is detached from this delegate, and the
        /// workspace removal dispatched depends on its kind: the report's InstanceId when it has a
        /// Model, the imported report's name, or the boundary data's annotation group.
        /// </summary>
        public void RemoveItem(IBoreholeItem boreholeItem)
        {
            if (boreholeItem is BaseReportViewModel baseReport && baseReport.LinkedReferences.Count > 0)
            {
                baseReport.IsVisible = false;
                return;
            }

            Dispatch(new CloseReportSettingsMessage(boreholeItem.ProjectId, boreholeItem.BoreholeId, boreholeItem));

            boreholeItem.Delegate = null;
            boreholeItem.ShowTooltip = false;
            if (boreholeItem is IPausable pausable)
                RemoveChild(pausable);

            var importedReport = boreholeItem as IImportedReport;

            if (boreholeItem is IBoundaryItem)
            {
                var report = boreholeItem as IBoundaryItem;

                if (report?.Model != null)
                {
                    Dispatch(new RemoveReportFromWorkspace(report.InstanceId));
                }
                else if (importedReport?.ImportedReport != null)
                {
                    Dispatch(new RemoveImportedReportFromWorkspace(importedReport.ImportedReport.Name));
                }
                else if (boreholeItem is BoundaryDataReportViewModel boundaryDataReport)
                {
                    Dispatch(new RemoveAnnotationGroupFromWorkspaceMessage(_projectId, boundaryDataReport.Config));
                }

                BoundaryItems.Remove(report);
            }

            if (boreholeItem is IGraphItem)
            {
                var report = boreholeItem as IGraphItem;
                if (report?.Model != null)
                {
                    Dispatch(new RemoveReportFromWorkspace(report.InstanceId));
                }
                else if (importedReport?.ImportedReport != null)
                {
                    Dispatch(new RemoveImportedReportFromWorkspace(importedReport.ImportedReport.Name));
                }

                Items.Remove(report);
                UpdateReportPositions();
            }

            // Removing this chart may leave hidden charts with no links. This sweeps them out, and
            // each removal it makes runs the same sweep again.
            RemoveUnlinkedAndInvisibleReports();

            UpdateAllDataDepth();
            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();

            UpdateReportReferences();

            ReportsChangedDateTime = DateTime.Now;
        }

        public void RemoveUnlinkedAndInvisibleReports()
        {
            // Iterates a snapshot because RemoveItem changes Items during the loop.
            foreach (var report in Items.ToArray())
            {
                if (report is BaseReportViewModel baseReport && baseReport.LinkedReferences.Count == 0 &&
                    !baseReport.IsVisible)
                {
                    RemoveItem(baseReport);
                }
            }
        }

        /// <summary>
        /// A chart that isn't a BaseReportViewModel reaches CustomInit as null.
        /// </summary>
        public void ConfigureItem(IBoreholeItem boreholeItem)
        {
            var report = boreholeItem as BaseReportViewModel;
            var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ConfigureWorkspaceReportViewModel>(new MvxBundle(new Dictionary<string, string>()), null), null) as ConfigureWorkspaceReportViewModel;
            vm.CustomInit(report);
            ShowDialog(vm);
        }
        #endregion

        #region Depth, Hover and Order
        /// <summary>
        /// Each read of these command properties returns a new command instance.
        /// </summary>
        public ICommand HideHintCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Dispatch(new HideDragDropHintMessage());
                });
            }
        }

        public ICommand ConfigureReportCommand
        {
            get
            {
                return new MvxCommand<IBoreholeItem>(ConfigureItem);
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                return new MvxCommand<IBoreholeItem>(RemoveItem);
            }
        }

        public ICommand RemoveAllCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    CloseReports();
                });
            }
        }


        /// <summary>
        /// The local order changes at once. Widths are recomputed here only when an imported report
        /// takes part, and the store is told of the reorder by InstanceId either way.
        /// </summary>
        public void ChangeReportOrder(IBoreholeItem dragged, IBoreholeItem onto)
        {
            UpdateDisplayOrderOfReports(dragged, onto);
            if (dragged.IsImportedReport || onto.IsImportedReport)
            {
                UpdateReportPositions();
            }
            Dispatch(new ReorderReportsMessage(dragged.InstanceId, onto.InstanceId));
        }

        /// <summary>
        /// Widths of 34 or less read as 0, which also hides the depth column through ShowDepth.
        /// </summary>
        public double DepthDisplayWidth
        {
            get
            {
                return _depthDisplayWidth > 34d ? _depthDisplayWidth : 0d;
            }
            set
            {
                _depthDisplayWidth = value;
                RaisePropertyChanged(() => DepthDisplayWidth);
                RaisePropertyChanged(() => ShowDepth);
            }
        }

        /// <summary>
        /// Switches both the window and the limits between the imaging range (focused) and the full
        /// data range. Because the limits are then set equal to the window, the view is no longer
        /// zoomed afterwards. When the new window is empty or inverted, ShowDepth is raised before
        /// the depth values.
        /// </summary>
        public bool DepthIsFocused
        {
            get
            {
                return _depthIsFocused;
            }
            set
            {
                _depthIsFocused = value;
                if (_depthIsFocused)
                {
                    VisibleStartDepth = _imagingStartDepth;
                    VisibleEndDepth = _imagingEndDepth;
                }
                else
                {
                    VisibleStartDepth = _allStartDepth;
                    VisibleEndDepth = _allEndDepth;
                }
                if (VisibleStartDepth < VisibleEndDepth)
                {
                    RaisePropertyChanged(() => VisibleStartDepth);
                    RaisePropertyChanged(() => VisibleEndDepth);
                    RaisePropertyChanged(() => ShowDepth);
                }
                else
                {
                    RaisePropertyChanged(() => ShowDepth);
                    RaisePropertyChanged(() => VisibleStartDepth);
                    RaisePropertyChanged(() => VisibleEndDepth);
                }
                MinDepth = VisibleStartDepth;
                MaxDepth = VisibleEndDepth;

                UpdateSubviewsDepths();
                UpdateIndicatorPositions();
                NotifyOfAvailableActionChanges();

                RaisePropertyChanged(() => DepthIsFocused);
            }
        }

        /// <summary>
        /// Reads the primary hover depth, or -1 when there is none. Setting it replaces all hover
        /// depths with this single value.
        /// </summary>
        public double HoverDepth
        {
            get => GetPrimaryHoverDepth();
            set
            {
                _hoverDepths = new[] { value };
                UpdateIndicatorPositions();
            }
        }

        /// <summary>
        /// Setting null is stored as an empty array, so readers never see null through this setter.
        /// </summary>
        public double[] HoverDepths
        {
            get => _hoverDepths;
            set
            {
                _hoverDepths = value ?? new double[0];
                UpdateIndicatorPositions();
            }
        }
        #endregion

        #region Report Ordering
        private double _reportWidth;
        /// <summary>
        /// The total width that the visible graph charts share in UpdateReportPositions.
        /// </summary>
        public double ReportWidth => _reportWidth;

        /// <summary>
        /// Splits ReportWidth evenly across the visible graph charts in DisplayOrder, leaving a
        /// 1-unit gap after each. With a width of 600 and four visible charts, each share is 150,
        /// so each Width is 149 and the LeftMargins are 0, 150, 300 and 450. Hidden charts keep
        /// whatever width and margin they had.
        /// </summary>
        private void UpdateReportPositions()
        {
            if (Items.Count == 0)
            {
                return;
            }

            var visibleReports = Items.Where(x => x.IsVisible).ToList();
            var hiddenReports = Items.Where(x => !x.IsVisible).ToList();

            var defaultWidth = _reportWidth / visibleReports.Count;

            var lastLeftMargin = 0;
            foreach (var report in visibleReports.OrderBy(x => x.DisplayOrder))
            {
                report.Width = (int)defaultWidth - 1;
                report.LeftMargin = lastLeftMargin;
                lastLeftMargin += (report.Width + 1);
            }
        }

        /// <summary>
        /// Puts the dragged chart just before the target. Dragging index 1 onto 4 moves it to 3,
        /// where the target has shifted to 4; dragging index 4 onto 1 moves it to 1, pushing the
        /// target to 2. Charts that aren't in Items are ignored. DisplayOrder is then renumbered
        /// 0..n-1, while Order is left alone.
        /// </summary>
        private void UpdateDisplayOrderOfReports(IBoreholeItem dragged, IBoreholeItem onto)
        {
            var draggedIndex = Items.IndexOf(dragged as IGraphItem);
            var ontoIndex = Items.IndexOf(onto as IGraphItem);

            if (draggedIndex == -1 || ontoIndex == -1)
            {
                return;
            }

            if (draggedIndex < ontoIndex)
            {
                Items.Move(draggedIndex, ontoIndex - 1);
            }
            else
            {
                Items.Move(draggedIndex, ontoIndex);
            }

            var i = 0;
            foreach (var item in Items)
            {
                item.DisplayOrder = i;
                i++;
            }
        }

        /// <summary>
        /// Which reports a chart may link to depends on its visible series count, so a visibility
        /// change rebuilds the links and the layout.
        /// </summary>
        private void SeriesVisibilityChangedEventHandler(object sender, SelectableSeries e)
        {
            UpdateReportReferences();
            UpdateReportPositions();
        }

        /// <summary>
        /// The reports whose SeriesVisibilityChangedEvent this instance is attached to. They are
        /// detached before each rebuild so no handler is attached twice.
        /// </summary>
        private List<BaseReportViewModel> SubscribedReports = new List<BaseReportViewModel>();

        private void UnsubscribeReports()
        {
            foreach (BaseReportViewModel report in SubscribedReports)
            {
                report.SeriesVisibilityChangedEvent -= SeriesVisibilityChangedEventHandler;
            }
            SubscribedReports.Clear();
        }

        /// <summary>
        /// With no graph charts this returns early, leaving the existing subscriptions and
        /// AllSciChartReportDisplayModels unchanged. Otherwise it resubscribes every spectral and
        /// mineral chart, rebuilds each one's link list, and publishes the full list in Order with
        /// None first.
        /// </summary>
        private void UpdateReportReferences()
        {
            if (Items.Count == 0)
            {
                return;
            }

            UnsubscribeReports();

            var allDepthReports = new List<DepthReportDisplayModel>();

            foreach (var item in Items.OrderBy(x => x.Order))
            {
                if (item is SciSpectralReportViewModel report)
                {
                    UpdateBaseReport(report);
                    allDepthReports.Add(new DepthReportDisplayModel(report));
                }
                if (item is SciMineralReportViewModel report2)
                {
                    UpdateBaseReport(report2);
                    allDepthReports.Add(new DepthReportDisplayModel(report2));
                }
            }

            allDepthReports.Insert(0, None);
            AllSciChartReportDisplayModels.SynchronizeWith(allDepthReports);
        }

        /// <summary>
        /// The single shared entry that stands for no linked report. It is always first in every
        /// link list.
        /// </summary>
        private DepthReportDisplayModel None = new DepthReportDisplayModel();

        public ObservableCollection<DepthReportDisplayModel> AllSciChartReportDisplayModels = new ObservableCollection<DepthReportDisplayModel>();

        /// <summary>
        /// Builds the list of reports this chart can link to: None, then the boundary charts (only
        /// when the chart has exactly one visible series), then every other spectral or mineral
        /// chart in Order.
        /// </summary>
        private void UpdateBaseReport(BaseReportViewModel spectralOuterLoopItem)
        {
            spectralOuterLoopItem.SeriesVisibilityChangedEvent += SeriesVisibilityChangedEventHandler;
            SubscribedReports.Add(spectralOuterLoopItem);

            var thisDepthReports = new ObservableCollection<DepthReportDisplayModel>
            {
                None
            };

            if (spectralOuterLoopItem.DepthReport?.VisibleSeries.Count() == 1)
            {
                //add spectral data reports at the top
                foreach (var boxModel in BoundaryItems.OrderBy(x => x.Order))
                {
                    thisDepthReports.Add(new DepthReportDisplayModel(boxModel));
                }
            }

            foreach (var item in Items.OrderBy(x => x.Order))
            {
                if (spectralOuterLoopItem != item)
                {
                    if (item is SciSpectralReportViewModel otherReport)
                    {
                        thisDepthReports.Add(new DepthReportDisplayModel(otherReport));
                    }
                    if (item is SciMineralReportViewModel otherReport2)
                    {
                        thisDepthReports.Add(new DepthReportDisplayModel(otherReport2));
                    }
                }
            }

            var selected = spectralOuterLoopItem.SelectedLinkableDepthReport;

            spectralOuterLoopItem.LinkableDepthReports.SynchronizeWith(thisDepthReports);

            if (selected != null)
            {
                // The earlier choice is found again by its ViewModel, because the list now holds
                // entries created in this call. If that chart is gone, the selection falls back to
                // None.
                spectralOuterLoopItem.SelectedLinkableDepthReport = spectralOuterLoopItem.LinkableDepthReports.FirstOrDefault(x => x.ViewModel == selected?.ViewModel)
                    ?? None;
            }
            else
            {
                spectralOuterLoopItem.SelectedLinkableDepthReport = None;
            }
        }
        #endregion

        /// <summary>
        /// Raises every flag that depends on the charts, the limits or the window, so the view's
        /// available actions refresh together.
        /// </summary>
        private void NotifyOfAvailableActionChanges()
        {
            RaisePropertyChanged(() => HasItems);
            RaisePropertyChanged(() => CanFocus);
            RaisePropertyChanged(() => HasDepthActions);
            RaisePropertyChanged(() => IsZoomed);
            RaisePropertyChanged(() => ShowDepth);
            RaisePropertyChanged(() => ShowDragAndDropHint);
        }

        /// <summary>
        /// Keeps the window length and slides the window to show the highlight. If the highlight
        /// starts above the window or is longer than it, the top is aligned with the highlight
        /// start; else, if it ends below, the bottom is aligned with its end. For example, a window
        /// of 100–200 and a highlight of 180–230 gives a window of 130–230.
        /// </summary>
        private void MoveViewToFitHighlightBest()
        {
            var range = VisibleEndDepth - VisibleStartDepth;

            // If start is off screen on the left, move right -- Or if more than entire height, lock top
            if (_highlightDepthStart < VisibleStartDepth || range < (_highlightDepthEnd - _highlightDepthStart))
            {
                VisibleStartDepth = _highlightDepthStart;
                VisibleEndDepth = VisibleStartDepth + range;
            }

            // If end is off screen on the right, move left
            else if (_highlightDepthEnd > VisibleEndDepth)
            {
                VisibleEndDepth = _highlightDepthEnd;
                VisibleStartDepth = VisibleEndDepth - range;
            }

            UpdateSubviewsDepths();

            RaisePropertyChanged(() => VisibleStartDepth);
            RaisePropertyChanged(() => VisibleEndDepth);
        }

        /// <summary>
        /// Works out the full data range from the borehole's imaging range and the depths of every
        /// chart that has data, then sets the depth limits to it (to the imaging range while
        /// focused). A window that was not zoomed follows the new limits.
        /// </summary>
        private void UpdateAllDataDepth()
        {
            // Read before the limits change, so an unzoomed window can follow the new limits
            // below.
            var wasZoomed = IsZoomed;
            // Only charts whose range has positive length count, which leaves out charts with no
            // data yet.
            var depthItems = Items.Cast<IBoreholeDepthItem>().Concat(BoundaryItems)
                .Where(x => x.EndDepth > x.StartDepth).ToList();

            var starts = depthItems.Select(x => x.StartDepth).ToList();
            var ends = depthItems.Select(x => x.EndDepth).ToList();
            // The unbounded sentinels mean the borehole has no imaging depth of its own.
            if (_imagingStartDepth != double.MinValue)
                starts.Add(_imagingStartDepth);
            if (_imagingEndDepth != double.MaxValue)
                ends.Add(_imagingEndDepth);

            // For example, imaging 100–500 and a chart covering 90–450 give 90–500. With nothing
            // to measure, the sentinels remain.
            _allStartDepth = starts.Any() ? starts.Min() : double.MinValue;
            _allEndDepth = ends.Any() ? ends.Max() : double.MaxValue;

            // While focused, the limits are the imaging range, which may itself be the sentinels.
            MinDepth = _depthIsFocused ? _imagingStartDepth : _allStartDepth;
            MaxDepth = _depthIsFocused ? _imagingEndDepth : _allEndDepth;

            if (!wasZoomed)
            {
                VisibleStartDepth = MinDepth;
                VisibleEndDepth = MaxDepth;
            }
        }

        /// <summary>
        /// Limits go to every chart each time. The window is sent only to charts whose own window
        /// differs by exact comparison, so a chart that reported the change isn't sent its own
        /// values back.
        /// </summary>
        private void UpdateSubviewsDepths()
        {
            if (ZoneReportViewModel != null)
            {
                ZoneReportViewModel.ChangeDepthLimits(MinDepth, MaxDepth);
                if (ZoneReportViewModel.VisibleStartDepth != VisibleStartDepth ||
                    ZoneReportViewModel.VisibleEndDepth != VisibleEndDepth)
                {
                    ZoneReportViewModel.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);
                }
            }
            foreach (var report in BoundaryItems)
            {
                report.ChangeDepthLimits(MinDepth, MaxDepth);
                if (report.VisibleStartDepth != VisibleStartDepth ||
                    report.VisibleEndDepth != VisibleEndDepth)
                {
                    report.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);
                }
            }
            foreach (var report in Items)
            {
                report.ChangeDepthLimits(MinDepth, MaxDepth);
                if (report.VisibleStartDepth != VisibleStartDepth ||
                    report.VisibleEndDepth != VisibleEndDepth)
                {
                    report.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);
                }
            }
        }

        /// <summary>
        /// Entries of -1 are skipped, and the index counts only kept entries, so the colours stay
        /// consecutive. For example, [-1, 120, 150] draws 120 and 150 with palette colours 0 and 1.
        /// The cross report receives the first stored entry, while DepthIndicatorPercentage uses
        /// the first kept indicator.
        /// </summary>
        private void UpdateIndicatorPositions()
        {
            HighlightStartPercentage = GetDepthPercentage(_highlightDepthStart);
            HighlightEndPercentage = GetDepthPercentage(_highlightDepthEnd);

            DepthIndicators.Clear();
            if (_hoverDepths?.Length > 0)
            {
                var primaryHoverDepth = GetPrimaryHoverDepth();
                var index = 0;
                foreach (var hoverDepth in _hoverDepths)
                {
                    if (hoverDepth != -1)
                    {
                        DepthIndicators.Add(new DepthIndicatorDisplayModel
                        {
                            Percentage = GetDepthPercentage(hoverDepth),
                            Colour = _depthIndicatorColourResolver.ResolveColour(index)
                        });
                        index++;
                    }
                }

                DepthIndicatorPercentage = DepthIndicators.FirstOrDefault()?.Percentage ?? double.NaN;
                if (ZoneReportViewModel != null)
                {
                    ZoneReportViewModel.HoverDepth = primaryHoverDepth;
                }
            }
            else if (ZoneReportViewModel != null)
            {
                DepthIndicatorPercentage = double.NaN;
                ZoneReportViewModel.HoverDepth = -1;
            }

            foreach (var display in NoDataSections)
            {
                UpdateDepthPercentages(display);
            }

            RaisePropertyChanged(() => NoDataSections);

            RaisePropertyChanged(() => HighlightStartPercentage);
            RaisePropertyChanged(() => HighlightEndPercentage);
            RaisePropertyChanged(() => DepthIndicatorPercentage);
            RaisePropertyChanged(() => HasDepthIndicator);
            RaisePropertyChanged(() => HasDepthIndicators);
            RaisePropertyChanged(() => HasMultipleDepthIndicators);


            RaisePropertyChanged(() => DepthRange);
            RaisePropertyChanged(() => VisibleRange);
        }

        /// <summary>
        /// Returns the depth's position as a fraction of the window, or 0 for an empty or inverted
        /// window. With a window of 100–200, depth 125 gives 0.25 and depth 250 gives 1.5.
        /// </summary>
        private double GetDepthPercentage(double depth)
        {
            var range = VisibleEndDepth - VisibleStartDepth;
            if (range <= 0)
            {
                return 0;
            }

            return (depth - VisibleStartDepth) / range;
        }

        #region Change bore
        /// <summary>
        /// Records the newly selected workspace, then clears every chart without removing it from
        /// the workspace and restores all ranges to the sentinels.
        /// </summary>
        public void SoftReset(WorkspaceDTO selectedWorkspace)
        {
            _currentWorkspace = selectedWorkspace;

            RemoveAll();

            _imagingStartDepth = double.MinValue;
            _imagingEndDepth = double.MaxValue;

            _allStartDepth = double.MinValue;
            _allEndDepth = double.MaxValue;

            MinDepth = double.MinValue;
            MaxDepth = double.MaxValue;

            VisibleStartDepth = MinDepth;
            VisibleEndDepth = MaxDepth;
        }
        /// <summary>
        /// Clears the charts without workspace removals and restores the sentinel ranges; the
        /// current workspace is kept.
        /// </summary>
        public void Reset()
        {
            RemoveAll();

            _imagingStartDepth = double.MinValue;
            _imagingEndDepth = double.MaxValue;

            _allStartDepth = double.MinValue;
            _allEndDepth = double.MaxValue;

            MinDepth = double.MinValue;
            MaxDepth = double.MaxValue;

            VisibleStartDepth = MinDepth;
            VisibleEndDepth = MaxDepth;
        }

        /// <summary>
        /// Like Reset, except each chart is also removed from the stored workspace.
        /// </summary>
        public void CloseReports()
        {
            RemoveAll(true);

            _imagingStartDepth = double.MinValue;
            _imagingEndDepth = double.MaxValue;

            _allStartDepth = double.MinValue;
            _allEndDepth = double.MaxValue;

            MinDepth = double.MinValue;
            MaxDepth = double.MaxValue;

            VisibleStartDepth = MinDepth;
            VisibleEndDepth = MaxDepth;
        }

        /// <summary>
        /// Works on snapshots, handling each chart only if it is still in its collection when
        /// reached. Graph charts get their settings panel closed; boundary charts don't. When
        /// updateWorkspace is set, the same kind-based workspace removals as RemoveItem are
        /// dispatched. After both collections are cleared, UpdateReportReferences returns early
        /// because Items is empty.
        /// </summary>
        private void RemoveAll(bool updateWorkspace = false)
        {
            foreach (var report in Items.ToArray())
            {
                if (Items.Contains(report))
                {
                    report.Delegate = null;
                    if (report is IPausable pausable)
                        RemoveChild(pausable);
                    report.ShowTooltip = false;
                    Dispatch(new CloseReportSettingsMessage(_projectId, _boreholeId, report));

                    if (updateWorkspace)
                    {
                        var importedReport = report as IImportedReport;
                        if (report.Model != null)
                        {
                            Dispatch(new RemoveReportFromWorkspace(report.InstanceId));
                        }
                        //to remove imported Reports
                        else if (importedReport?.ImportedReport != null)
                        {
                            Dispatch(new RemoveImportedReportFromWorkspace(importedReport.ImportedReport.Name));
                        }
                    }
                }
            }
            foreach (var report in BoundaryItems.ToArray())
            {
                if (BoundaryItems.Contains(report))
                {
                    report.Delegate = null;
                    if (report is IPausable pausable)
                        RemoveChild(pausable);
                    report.ShowTooltip = false;

                    if (updateWorkspace)
                    {
                        var importedReport = report as IImportedReport;
                        if (report.Model != null)
                        {
                            Dispatch(new RemoveReportFromWorkspace(report.InstanceId));
                        }
                        //to remove imported Reports
                        else if (importedReport?.ImportedReport != null)
                        {
                            Dispatch(new RemoveImportedReportFromWorkspace(importedReport.ImportedReport.Name));
                        }
                        else if (report is BoundaryDataReportViewModel boundaryDataReport)
                        {
                            Dispatch(new RemoveAnnotationGroupFromWorkspaceMessage(_projectId, boundaryDataReport.Config));
                        }
                    }
                }
            }

            Items.Clear();
            BoundaryItems.Clear();

            UpdateAllDataDepth();
            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();
            UpdateReportReferences();
            ReportsChangedDateTime = DateTime.Now;
        }

        /// <summary>
        /// Restores the window to the limits and pushes it to every chart.
        /// </summary>
        public void ResetZoom()
        {
            VisibleStartDepth = MinDepth;
            VisibleEndDepth = MaxDepth;
            RaisePropertyChanged(() => VisibleStartDepth);
            RaisePropertyChanged(() => VisibleEndDepth);

            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();
        }
        #endregion

        #region Data Loaded
        /// <summary>
        /// Applies the current workspace's stored state to the chart whose UniqueId equals its
        /// InstanceId. Visible series are applied before hidden ones, so a name listed in both ends
        /// up hidden. Whether or not a match exists, the refresh chain runs because the chart's
        /// data range may have changed.
        /// </summary>
        public void DataLoaded(IBoreholeItem boreholeItem)
        {
            var workspaceReport = _currentWorkspace?.Graphs?.FirstOrDefault(x => x.UniqueId == boreholeItem.InstanceId);
            if (workspaceReport != null)
            {
                foreach (var name in workspaceReport.VisibleSeries)
                {
                    boreholeItem.ChangeNamedDataVisibility(name, true);
                }
                foreach (var name in workspaceReport.HiddenSeries)
                {
                    boreholeItem.ChangeNamedDataVisibility(name, false);
                }

                foreach (var categorizationSetting in workspaceReport.CategorizationSettings)
                {
                    boreholeItem.ChangeCategorizationSettings(categorizationSetting.UniqueId, categorizationSetting);
                }

                if (boreholeItem is BaseReportViewModel report)
                {
                    var selectedSeries = _currentWorkspace.GetSeriesOrNull(report.SelectedSeries?.OriginalName);

                    report.UpdateXRange();
                    LoadWorkspaceSettings(report, workspaceReport.Settings);
                }

                if (boreholeItem is SegmentReportViewModel segmentReport)
                {
                    LoadWorkspaceSettings(segmentReport, workspaceReport.Settings);
                }
            }

            UpdateAllDataDepth();
            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();
        }

        /// <summary>
        /// Works only when the chart has settings in both the given workspace and the current one.
        /// The 5 ms awaits place the link selection and the graph-type selection in later
        /// continuations instead of running them immediately.
        /// </summary>
        public async void SetLinkedReports(IBoreholeItem boreholeItem, WorkspaceDTO selectedWorkspace)
        {
            var wpReport = selectedWorkspace.Graphs?.FirstOrDefault(x => x.UniqueId == boreholeItem.InstanceId);
            var workspaceReport = _currentWorkspace?.Graphs?.FirstOrDefault(x =>
                x.UniqueId == boreholeItem.InstanceId);

            if (workspaceReport?.Settings == null || wpReport?.Settings == null)
            {
                return;
            }

            var wsGraphType = wpReport.Settings.GraphType;
            if (boreholeItem is BaseReportViewModel baseReport)
            {
                if (wpReport.Settings.LinkedReport != null)
                {
                    var linkedId = wpReport.Settings.LinkedReport.InstanceId;

                    await Task.Delay(5);
                    baseReport.SelectedLinkableDepthReport = baseReport.LinkableDepthReports.FirstOrDefault(x => x.ViewModel?.InstanceId == linkedId);
                    await Task.Delay(5);

                    var selected = baseReport.GraphTypes.FirstOrDefault(x => x.Type == wsGraphType);
                    if (selected != null)
                    {
                        baseReport.SelectedGraphType = selected;
                    }
                    else
                    {
                        // A graph type that the chart doesn't offer yet is stored as
                        // FutureSelectGraphType, taken from the spectral type map.
                        baseReport.FutureSelectGraphType = GraphTypeMap.SpectralReportGraphTypes.FirstOrDefault(x => x.Type == wsGraphType);
                    }
                }
                else
                {
                    // Without a link, the stored type is selected when the chart offers it;
                    // otherwise it is queued as FutureSelectGraphType.
                    var selected = baseReport.GraphTypes.FirstOrDefault(x => x.Type == wsGraphType) ??
                        baseReport.GraphTypes.First();
                    if (selected.Type != wsGraphType)
                    {
                        if (baseReport != null)
                        {
                            baseReport.FutureSelectGraphType = GraphTypeMap.SpectralReportGraphTypes.FirstOrDefault(x => x.Type == wsGraphType);
                        }
                        else
                        {
                            baseReport.SelectedGraphType = selected;
                        }
                    }
                    else
                    {
                        baseReport.SelectedGraphType = selected;
                    }
                }

                // A workspace entry with no visibility value shows the chart.
                baseReport.IsVisible = workspaceReport.IsVisible.GetValueOrDefault(true);
            }
        }

        /// <summary>
        /// Copies the stored display settings onto the chart's DepthReport. Null settings leave the
        /// chart unchanged.
        /// </summary>
        private static void LoadWorkspaceSettings(BaseReportViewModel baseReport, WorkspaceReportSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            baseReport.DepthReport.ShowStatistics = settings.ShowStatistics;
            baseReport.DepthReport.Normalize = settings.Normalize;
            baseReport.DepthReport.FillReport = settings.FillReport;
            baseReport.DepthReport.OverrideGraphColours = settings.OverrideGraphColours;
            baseReport.DepthReport.OverrideGraphColoursSettings =
                settings.OverrideGraphColorsSettings.WorkspaceToReportGraphColorsSettings();
            baseReport.DepthReport.ShowVerticalLines = settings.ShowVerticalLines;
            baseReport.DepthReport.ShowRangeHeatmap = settings.ShowRangeHeatmap;
            baseReport.DepthReport.Heatmap = settings.Heatmap;
            baseReport.DepthReport.BubbleSize = settings.BubbleSize;
        }

        /// <summary>
        /// Same as the BaseReportViewModel overload, except that no bubble size is applied.
        /// </summary>
        private static void LoadWorkspaceSettings(SegmentReportViewModel segmentReport, WorkspaceReportSettings settings)
        {
            if (settings == null)
            {
                return;
            }

            segmentReport.DepthReport.ShowStatistics = settings.ShowStatistics;
            segmentReport.DepthReport.Normalize = settings.Normalize;
            segmentReport.DepthReport.FillReport = settings.FillReport;
            segmentReport.DepthReport.OverrideGraphColours = settings.OverrideGraphColours;
            segmentReport.DepthReport.OverrideGraphColoursSettings =
                settings.OverrideGraphColorsSettings.WorkspaceToReportGraphColorsSettings();
            segmentReport.DepthReport.ShowVerticalLines = settings.ShowVerticalLines;
            segmentReport.DepthReport.ShowRangeHeatmap = settings.ShowRangeHeatmap;
            segmentReport.DepthReport.Heatmap = settings.Heatmap;
        }
        #endregion

        #region Message propagation
        /// <summary>
        /// Takes the window the user moved on one chart as the container's window and passes it on
        /// to the other charts.
        /// </summary>
        public void UserChangedVisibleDepth(IBoreholeItem boreholeItem)
        {
            // The limits are left as they are, so only the window changes and IsZoomed may become
            // true.
            VisibleStartDepth = boreholeItem.VisibleStartDepth;
            VisibleEndDepth = boreholeItem.VisibleEndDepth;

            UpdateSubviewsDepths();
            UpdateIndicatorPositions();
            NotifyOfAvailableActionChanges();
        }

        /// <summary>
        /// The cross report gets the selection first; only when it declines is the depth published
        /// on the messenger with this borehole's id.
        /// </summary>
        public void DepthSelected(IBoreholeItem item, double selectedDepth)
        {
            if (ZoneReportViewModel.HandleDepthSelection(selectedDepth))
            {
                return;
            }
            var msg = new ReportSelectedDepth(this, _boreholeId, selectedDepth);
            _messenger.Publish(msg);
        }

        /// <summary>
        /// Hovering one chart replaces any set of hover depths with this single depth and tells
        /// other listeners through the messenger.
        /// </summary>
        public void HoverDepthChanged(IBoreholeItem item, double hoverDepth)
        {
            _hoverDepths = new[] { hoverDepth };
            UpdateIndicatorPositions();

            var msg = new ReportHoverDepthChanged(this, _boreholeId, hoverDepth);
            _messenger.Publish(msg);
        }

        /// <summary>
        /// Returns -1 when there is no hover depth, the same value that UpdateIndicatorPositions
        /// skips.
        /// </summary>
        private double GetPrimaryHoverDepth()
        {
            if (_hoverDepths == null || _hoverDepths.Length == 0)
            {
                return -1;
            }

            return _hoverDepths[0];
        }

        /// <summary>
        /// Recomputes the chart's x range only once a workspace has been received.
        /// </summary>
        public void SeriesSelected(IBoreholeItem source, string seriesName)
        {
            if (_currentWorkspace != null && source is BaseReportViewModel report)
            {
                report.UpdateXRange();
            }
        }

        /// <summary>
        /// A null source or one with a blank InstanceId is ignored; otherwise the store records the
        /// series visibility for that report.
        /// </summary>
        public void SeriesVisibilityChanged(IBoreholeItem source, string name, bool isVisible)
        {
            var reportId = source?.InstanceId;
            if (!string.IsNullOrWhiteSpace(reportId))
            {
                Dispatch(new ChangeSeriesVisibilityForReportMessage(reportId, name, isVisible));
            }
        }
        #endregion
    }
}
