using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.BoreholeMetadataService;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Containers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Construction;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.DialogHelpers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Concurrency;
using Mitatix.App.Common.General.DataCorrection;
using Mitatix.App.Common.General.SpatialDataAnalysis.Average;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.ThreeBandReport.Settings
{
    /// <summary>
    /// Wizard step with label "Settings" and index 2, whose state lives in its own fields until
    /// UpdateResult writes it into the shared ThreeBandReportWizardContext.
    /// </summary>
    public class ThreeBandReportSettingsDialogViewModel : Step<AppState, ThreeBandReportWizardContext>
    {
        private IStore<AppState> _store;
        /// <summary>
        /// Matches optional whitespace followed by a bracketed decimal, such as " [12.5]", at the
        /// very end of a string.
        /// </summary>
        private static readonly Regex _removeTailingBrackets = new Regex(@"\s*\[\d+\.\d+\]$");
        /// <summary>
        /// Project and borehole ids are set by Init or OnResume, and UpdateBoundaries uses them to
        /// look up the borehole in the store, so one of these must run before any boundaries are
        /// computed.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Runs boundary generation for one input at a time; ShouldCancel and BoundariesCallback
        /// are the hooks this class gives it.
        /// </summary>
        private readonly ConcurrencyControlBlock<ThreeBandReportBoundaryInput, List<EditableBoundaryDisplay>> _boundaryGenerationBlock;
        private IAverageMethod _selectedDataAveragingMethod;
        private ColorPaletteDisplayModel _selectedColorPalette;
        /// <summary>
        /// Defaults to 250; AssignConstructionToRGB also falls back to 250 when a stored
        /// construction holds zero or less.
        /// </summary>
        private int _uniqueBoundaryCount = 250;

        /// <summary>
        /// Snapshot of every value GetBoundaries reads, taken on the calling side, so the
        /// background work never reads view-model properties that may change while it runs.
        /// ShouldCancel compares two of these field by field.
        /// </summary>
        private class ThreeBandReportBoundaryInput
        {
            public BoreholeState BoreholeState { get; set; }
            public DepthSeries SelectedRedSeries { get; set; }
            public DepthSeries SelectedGreenSeries { get; set; }
            public DepthSeries SelectedBlueSeries { get; set; }
            public int MovingAverageWindowSize { get; set; }
            public List<SimpleColour> ColorPalette { get; set; }
            public int UniqueBoundaryCount { get; set; }
        }

        public ThreeBandReportSettingsDialogViewModel(IStore<AppState> store) : base(store)
        {
            // The list order matters: index 1, SimpleMovingAverage, is chosen as the default
            // below.
            DataAveragingMethods = new ObservableCollection<IAverageMethod>
            {
                new None(),
                new SimpleMovingAverage(),
                new ExponentialMovingAverage(),
            };

            ColorPalettes = ColorPaletteDisplayModel.ColorPalettes;

            Label = "Settings";
            Index = 2;

            _store = store;
            // The window size and alpha value are stored on the selected method object, so this
            // choice also decides what MovingAverageWindowSize and AlphaValue read at first.
            SelectedDataAveragingMethod = DataAveragingMethods[1];
            // The block is created after the default method is set; that setter does not call
            // UpdateBoundaries, so nothing runs on it yet.
            _boundaryGenerationBlock = new ConcurrencyControlBlock<ThreeBandReportBoundaryInput, List<EditableBoundaryDisplay>>();
        }

        public ObservableCollection<IAverageMethod> DataAveragingMethods { get; }

        public IAverageMethod SelectedDataAveragingMethod
        {
            get => _selectedDataAveragingMethod;
            set
            {
                // Window size and alpha belong to the method instance, so after a switch the
                // dependent properties below may return different values and must all be
                // re-announced. Switching back to a method shows the values left on that instance
                // earlier.
                if (Equals(_selectedDataAveragingMethod, value)) return;

                _selectedDataAveragingMethod = value;
                RaisePropertyChanged(() => RequiresMovingAverageWindowSize);
                RaisePropertyChanged(() => MovingAverageWindowSize);

                RaisePropertyChanged(() => RequiresAlphaValue);
                RaisePropertyChanged(() => AlphaValue);

                RaisePropertyChanged(() => SelectedDataAveragingMethod);
            }
        }

        /// <summary>
        /// Delegates to the selected method, so SelectedDataAveragingMethod must be non-null; the
        /// constructor ensures that.
        /// </summary>
        public bool RequiresMovingAverageWindowSize => SelectedDataAveragingMethod.RequiresMovingAverageWindowSize;

        public int MovingAverageWindowSize
        {
            get => SelectedDataAveragingMethod.MovingAverageWindowSize;
            set
            {
                if (MovingAverageWindowSize == value) return;

                // Written straight onto the method instance. GetBoundaries then uses it as a
                // multiplier of the primary series' sample interval, for example 5 samples × 0.05
                // interval = 0.25 window.
                SelectedDataAveragingMethod.MovingAverageWindowSize = value;
                RaisePropertyChanged(() => MovingAverageWindowSize);

                UpdateBoundaries();
            }
        }

        public bool RequiresAlphaValue => SelectedDataAveragingMethod.RequiresAlphaValue;

        public double AlphaValue
        {
            get => SelectedDataAveragingMethod.AlphaValue;
            set
            {
                // Unlike the window size, a new alpha only raises a notification and does not
                // start boundary recomputation.
                if (AlphaValue == value) return;

                SelectedDataAveragingMethod.AlphaValue = value;
                RaisePropertyChanged(() => AlphaValue);
            }
        }

        public List<ColorPaletteDisplayModel> ColorPalettes { get; }

        public ColorPaletteDisplayModel SelectedColorPalette
        {
            get => _selectedColorPalette;
            set
            {
                if (Equals(_selectedColorPalette, value)) return;
                _selectedColorPalette = value;
                RaisePropertyChanged(() => SelectedColorPalette);
                UpdateBoundaries();
            }
        }

        public int UniqueBoundaryCount
        {
            get => _uniqueBoundaryCount;
            set
            {
                if (_uniqueBoundaryCount == value) return;
                // Values below 10 are ignored without feedback, so the property keeps its previous
                // value and raises nothing.
                if (value < 10) return;

                _uniqueBoundaryCount = value;
                RaisePropertyChanged(() => UniqueBoundaryCount);
                UpdateBoundaries();
            }
        }

        /// <summary>
        /// Read-only pass-throughs to the wizard context; they raise no change notifications of
        /// their own.
        /// </summary>
        public string ReportName => Context.ReportName;

        public string ReportDescription => Context.ReportDescription;

        private List<EditableBoundaryDisplay> _boundaries = new List<EditableBoundaryDisplay>();

        public List<EditableBoundaryDisplay> Boundaries
        {
            get => _boundaries;
            private set
            {
                // List equality here is by reference, so assigning any new list, even one with
                // equal contents, notifies HasBoundaries and Boundaries.
                if (Equals(_boundaries, value)) return;

                _boundaries = value;

                RaisePropertyChanged(() => HasBoundaries);
                RaisePropertyChanged(() => Boundaries);
            }
        }

        private ObservableCollection<DepthReportDisplayModel> _linkableDepthReports = new ObservableCollection<DepthReportDisplayModel>();

        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports
        {
            get => _linkableDepthReports;
            set
            {
                if (Equals(_linkableDepthReports, value)) return;

                _linkableDepthReports = value;

                RaisePropertyChanged(() => LinkableDepthReports);
            }
        }

        private DepthReportDisplayModel _redSelectedLinkableDepthReport;

        /// <summary>
        /// Choosing a report does not start recomputation; only a change of the series for the
        /// channel does.
        /// </summary>
        public DepthReportDisplayModel RedSelectedLinkableDepthReport
        {
            get => _redSelectedLinkableDepthReport;
            set
            {
                if (Equals(_redSelectedLinkableDepthReport, value)) return;

                _redSelectedLinkableDepthReport = value;

                RaisePropertyChanged(() => RedSelectedLinkableDepthReport);
            }
        }

        private DepthSeries _selectedRedSeries;

        /// <summary>
        /// Each channel's series is one of the three inputs to the colour mapping, and any of them
        /// may be null. Setting one starts a recomputation unless _resuming is set.
        /// </summary>
        public DepthSeries SelectedRedSeries
        {
            get => _selectedRedSeries;
            set
            {
                if (Equals(_selectedRedSeries, value)) return;

                _selectedRedSeries = value;

                RaisePropertyChanged(() => SelectedRedSeries);
                UpdateBoundaries();
            }
        }

        private string _redReportMissing;

        /// <summary>
        /// Text shown when a stored construction names a report that is not among the linkable
        /// reports; ClearErrorMessages resets it to null.
        /// </summary>
        public string RedReportMissingMessage
        {
            get => _redReportMissing;
            set
            {
                if (string.Equals(_redReportMissing, value)) return;

                _redReportMissing = value;

                RaisePropertyChanged(() => RedReportMissingMessage);
            }
        }

        private DepthReportDisplayModel _greenSelectedLinkableDepthReport;

        public DepthReportDisplayModel GreenSelectedLinkableDepthReport
        {
            get => _greenSelectedLinkableDepthReport;
            set
            {
                if (Equals(_greenSelectedLinkableDepthReport, value)) return;

                _greenSelectedLinkableDepthReport = value;

                RaisePropertyChanged(() => GreenSelectedLinkableDepthReport);
            }
        }

        private DepthSeries _selectedGreenSeries;

        public DepthSeries SelectedGreenSeries
        {
            get => _selectedGreenSeries;
            set
            {
                if (Equals(_selectedGreenSeries, value)) return;

                _selectedGreenSeries = value;
                RaisePropertyChanged(() => SelectedGreenSeries);
                UpdateBoundaries();
            }
        }

        private string _greenReportMissing;

        public string GreenReportMissingMessage
        {
            get => _greenReportMissing;
            set
            {
                if (string.Equals(_greenReportMissing, value)) return;

                _greenReportMissing = value;

                RaisePropertyChanged(() => GreenReportMissingMessage);
            }
        }

        private DepthReportDisplayModel _blueSelectedLinkableDepthReport;

        public DepthReportDisplayModel BlueSelectedLinkableDepthReport
        {
            get => _blueSelectedLinkableDepthReport;
            set
            {
                if (Equals(_blueSelectedLinkableDepthReport, value)) return;

                _blueSelectedLinkableDepthReport = value;

                RaisePropertyChanged(() => BlueSelectedLinkableDepthReport);
            }
        }

        private DepthSeries _selectedBlueSeries;

        public DepthSeries SelectedBlueSeries
        {
            get => _selectedBlueSeries;
            set
            {
                if (Equals(_selectedBlueSeries, value)) return;

                _selectedBlueSeries = value;

                RaisePropertyChanged(() => SelectedBlueSeries);
                UpdateBoundaries();
            }
        }

        private string _blueReportMissing;

        public string BlueReportMissingMessage
        {
            get => _blueReportMissing;
            set
            {
                if (string.Equals(_blueReportMissing, value)) return;

                _blueReportMissing = value;

                RaisePropertyChanged(() => BlueReportMissingMessage);
            }
        }


        /// <summary>
        /// Skipped while OnResume is assigning several settings in turn, so one computation runs at
        /// the end instead of one per setter. Both the store lookup and SelectedColorPalette must
        /// be ready by the time it runs.
        /// </summary>
        private void UpdateBoundaries()
        {
            if (_resuming) return;
            var state = AppStateSelectors.GetBorehole(_store.State, _projectId, _boreholeId);
            var input = new ThreeBandReportBoundaryInput
            {
                BoreholeState = state,
                SelectedRedSeries = SelectedRedSeries,
                SelectedGreenSeries = SelectedGreenSeries,
                SelectedBlueSeries = SelectedBlueSeries,
                MovingAverageWindowSize = MovingAverageWindowSize,
                ColorPalette = SelectedColorPalette.ColorPalette,
                UniqueBoundaryCount = UniqueBoundaryCount,
            };

            // Fire-and-forget: the task is not awaited here, and the result arrives only through
            // BoundariesCallback.
            _boundaryGenerationBlock.ExecuteAsync(
                GetBoundaries,
                input,
                ShouldCancel,
                BoundariesCallback
            );
        }

        /// <summary>
        /// Null or empty results are dropped, so a run that yields nothing leaves the previously
        /// shown boundaries in place.
        /// </summary>
        private void BoundariesCallback(List<EditableBoundaryDisplay> boundaries)
        {
            if (boundaries == null || !boundaries.Any())
                return;

            Boundaries = boundaries;
            RaisePropertyChanged(() => Boundaries);
            RaisePropertyChanged(() => HasBoundaries);
        }

        /// <summary>
        /// True when any input differs from the one in progress. Series, palette and borehole state
        /// are compared with !=, so the palette list counts as changed whenever a different list
        /// instance is given.
        /// </summary>
        private bool ShouldCancel(ThreeBandReportBoundaryInput currentInput, ThreeBandReportBoundaryInput newInput)
        {
            return currentInput.BoreholeState != newInput.BoreholeState ||
              currentInput.SelectedRedSeries != newInput.SelectedRedSeries ||
              currentInput.SelectedGreenSeries != newInput.SelectedGreenSeries ||
              currentInput.SelectedBlueSeries != newInput.SelectedBlueSeries ||
              currentInput.MovingAverageWindowSize != newInput.MovingAverageWindowSize ||
              currentInput.ColorPalette != newInput.ColorPalette ||
              currentInput.UniqueBoundaryCount != newInput.UniqueBoundaryCount;
        }

        /// <summary>
        /// Picks the first non-null channel as primary, smooths and normalizes each channel, and
        /// then walks the depths of the first non-null channel. At each depth it finds every
        /// channel's closest value, builds an RGB colour, and snaps it to the nearest of the
        /// generated palette colours. A new boundary starts each time the snapped colour changes,
        /// and the run grows otherwise. Returns an empty list when no series is selected, and a
        /// partial list if cancelled mid-way.
        /// </summary>
        private static async Task<List<EditableBoundaryDisplay>> GetBoundaries(
            ThreeBandReportBoundaryInput input,
            CancellationToken ct)
        {
            var state = input.BoreholeState;
            var r = input.SelectedRedSeries;
            var g = input.SelectedGreenSeries;
            var b = input.SelectedBlueSeries;

            var movingAverageWindowSize = input.MovingAverageWindowSize;
            var palette = input.ColorPalette;
            var count = input.UniqueBoundaryCount;

            // A missing start or end depth becomes -1 here and is later replaced by the first or
            // last sample depth. Any negative stored depth is treated the same way.
            var overallStart = state.StartDepth ?? -1;
            var overallEnd = state.EndDepth ?? -1;
            var boundaries = new List<EditableBoundaryDisplay>();

            var primary = r ?? g ?? b;

            if (primary == null)
                return new List<EditableBoundaryDisplay>();

            // The primary series' sample interval sets the smoothing window, the match tolerance
            // and the chip gap threshold for all three channels.
            var gapSize = StatisticalAnalysis.GetInterval(primary.ItemsGapsAsNaN);
            var window = gapSize * movingAverageWindowSize;

            var rValues = r == null ? null : StatisticalAnalysis.NormalizeValues(StatisticalAnalysis.SimpleMovingAverage(r.ItemsGapsAsNaN, window));
            var gValues = g == null ? null : StatisticalAnalysis.NormalizeValues(StatisticalAnalysis.SimpleMovingAverage(g.ItemsGapsAsNaN, window));
            var bValues = b == null ? null : StatisticalAnalysis.NormalizeValues(StatisticalAnalysis.SimpleMovingAverage(b.ItemsGapsAsNaN, window));

            var items = rValues ?? gValues ?? bValues;

            if (items == null)
                return new List<EditableBoundaryDisplay>();

            // Channel values are compared against this fixed colour set, and the loop compares the
            // returned colours by reference.
            var colours = ColourRanges.ColoursFromRange(count, palette).Cast<IHaveColour>().ToArray();
            // Tolerance for matching a depth to a channel sample is a tenth of the primary
            // interval, for example 0.005 for an interval of 0.05.
            var errorMargin = gapSize * 0.1;
            var rErrorMargin = rValues == null ? 0 : StatisticalAnalysis.GetInterval(rValues);
            var gErrorMargin = gValues == null ? 0 : StatisticalAnalysis.GetInterval(gValues);
            var bErrorMargin = bValues == null ? 0 : StatisticalAnalysis.GetInterval(bValues);
            // Each channel's gap margin is 2.2 times the interval found in its own normalized
            // values; a missing channel gets 0.
            var rGapMargin = rErrorMargin * 2.2;
            var gGapMargin = gErrorMargin * 2.2;
            var bGapMargin = bErrorMargin * 2.2;

            // For chip reports each channel is resampled onto the primary's chip intervals, using
            // half the primary interval as the gap threshold, and the walk then follows those
            // interval edges instead of the raw samples.
            if (primary.IsChipReport)
            {
                var chipGapSize = gapSize * 0.5;
                rValues = MapToChipReportItems(primary.ChipReportItems, rValues, errorMargin, chipGapSize);
                gValues = MapToChipReportItems(primary.ChipReportItems, gValues, errorMargin, chipGapSize);
                bValues = MapToChipReportItems(primary.ChipReportItems, bValues, errorMargin, chipGapSize);
                items = rValues ?? gValues ?? bValues;
            }

            EditableBoundaryDisplay boundary = null;
            IHaveColour previousColour = null;

            // Per-channel search positions are carried forward through the out parameters, so each
            // lookup resumes where the previous depth left off.
            int rFromIndex = 0, gFromIndex = 0, bFromIndex = 0;

            if (overallStart < 0)
                overallStart = items.First().Key;

            if (overallEnd < 0)
                overallEnd = items.Last().Key;

            var from = items.First().Key;

            var hexColor = new HaveColour();

            foreach (var item in items)
            {
                if (ct.IsCancellationRequested)
                    return boundaries;

                var d = item.Key;
                var r1 = rValues == null ? 0 : Resampling.FindClosestYValueForX(rValues, d, rFromIndex, out rFromIndex, errorMargin, rGapMargin);
                var g1 = gValues == null ? 0 : Resampling.FindClosestYValueForX(gValues, d, gFromIndex, out gFromIndex, errorMargin, gGapMargin);
                var b1 = bValues == null ? 0 : Resampling.FindClosestYValueForX(bValues, d, bFromIndex, out bFromIndex, errorMargin, bGapMargin);

                // If any channel has no value at this depth, all three components are set to -1
                // instead of a colour; an absent channel contributes 0, not NaN.
                if (double.IsNaN(r1) || double.IsNaN(g1) || double.IsNaN(b1))
                {
                    hexColor.SetRGBA(-1, -1, -1);
                }
                else
                {
                    // Values are multiplied by 255 and truncated by the int cast, so 0.5 gives
                    // 127.
                    hexColor.SetRGBA((int)(r1 * 255), (int)(g1 * 255), (int)(b1 * 255));
                }

                // A single HaveColour instance is reused for every depth; only the returned
                // palette entry is kept.
                var currentColour = hexColor.GetClosestColor(colours, ThreeBandHelperExtensions.Gap);

                // Reference comparison on IHaveColour. On the first item previousColour is null,
                // so a boundary is always opened there.
                if (previousColour != currentColour)
                {
                    double to;

                    if (boundary != null)
                    {
                        // The closing boundary ends halfway between its last sample and this one.
                        // For example, a last sample at 12.0 and a colour change at 12.1 give
                        // 12.05, and the new boundary runs from 12.05 to 12.1.
                        to = (boundary.To + item.Key) / 2;
                        // Percentages are positions within the overall depth range, for example
                        // (15 − 10) / (30 − 10) = 0.25.
                        boundary.EndPercentage = (to - overallStart) / (overallEnd - overallStart);
                        boundary.To = to;
                    }
                    else
                    {
                        // The very first boundary starts at the first sample depth.
                        to = from;
                    }

                    boundary = new EditableBoundaryDisplay(to, item.Key)
                    {
                        BackgroundColour = currentColour,
                        From = to,
                        To = item.Key,
                        StartPercentage = (to - overallStart) / (overallEnd - overallStart),
                        EndPercentage = (item.Key - overallStart) / (overallEnd - overallStart),
                        Title = currentColour.GetHexTitle(),
                    };

                    boundaries.Add(boundary);
                }
                else
                {
                    // Same colour as before: the current boundary is stretched to this depth.
                    boundary.To = item.Key;
                    boundary.EndPercentage = (item.Key - overallStart) / (overallEnd - overallStart);
                }

                previousColour = currentColour;
            }

            return boundaries;
        }

        /// <summary>
        /// Turns a channel's samples into pairs of points just inside each chip's From and To
        /// depths, carrying that chip's closest value. NaN pairs fill any space between chips wider
        /// than gapSize. Returns null for a missing channel, so the ?? chain in GetBoundaries still
        /// skips it.
        /// </summary>
        private static List<KeyValuePair<double, double>> MapToChipReportItems(
            IList<RangeReportPoint> primary,
            List<KeyValuePair<double, double>> items,
            double errorMargin,
            double gapSize)
        {
            if (items == null) return null;

            var result = new List<KeyValuePair<double, double>>();
            var index = 0;
            RangeReportPoint? previousItem = null;

            foreach (var item in primary)
            {
                if (previousItem != null)
                {
                    if (previousItem.Value.ToDepth.HasValue && item.FromDepth.HasValue)
                    {
                        double? diff = item.FromDepth - previousItem.Value.ToDepth;

                        // Example: previous chip ends at 5.0 and the next starts at 5.4 with
                        // gapSize 0.25, so the 0.4 gap adds NaN points at 5.000001 and 5.399999.
                        if (diff > gapSize)
                        {
                            result.Add(new KeyValuePair<double, double>(previousItem.Value.ToDepth.Value + 1e-6, double.NaN));
                            result.Add(new KeyValuePair<double, double>(item.FromDepth.Value - 1e-6, double.NaN));
                        }
                    }
                }

                var itemDepth = item.Depth;
                // Looked up at the chip's representative depth, with the search index carried from
                // chip to chip.
                var r = Resampling.FindClosestYValueForX(items, itemDepth, index, out index, errorMargin, gapSize);

                // A chip without both bounds keeps a single point at its depth.
                if (!item.FromDepth.HasValue || !item.ToDepth.HasValue)
                {
                    result.Add(new KeyValuePair<double, double>(item.Depth, r));
                    previousItem = item;
                    continue;
                }

                if (double.IsNaN(r))
                {
                    // The 1e-6 offsets keep a chip's points inside its bounds, so they stay
                    // distinct from the edges of a neighbouring chip or gap.
                    result.Add(new KeyValuePair<double, double>(item.FromDepth.Value + 1e-6, double.NaN));
                    result.Add(new KeyValuePair<double, double>(item.ToDepth.Value - 1e-6, double.NaN));
                }
                else
                {
                    result.Add(new KeyValuePair<double, double>(item.FromDepth.Value + 1e-6, r));
                    result.Add(new KeyValuePair<double, double>(item.ToDepth.Value - 1e-6, r));
                }

                previousItem = item;
            }

            return result;
        }

        /// <summary>
        /// Sets the ids used for the store lookup and for loading missing reports; OnResume
        /// overwrites them from Context.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public override void HandleDone()
        {
            // Results are written before the base completes the step, so the base sees the final
            // settings.
            UpdateResult();
            base.HandleDone();
        }

        public override void BeforeNavigateAway()
        {
            base.BeforeNavigateAway();

            UpdateResult();
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();

            UpdateResult();
        }

        /// <summary>
        /// Copies the current settings into the shared context; boundaries are turned into their
        /// stored form with Convert. Called on done and on both navigate-away hooks, so leaving the
        /// step in any of these ways keeps the latest choices.
        /// </summary>
        private void UpdateResult()
        {
            var result = Context;

            result.Boundaries = Boundaries.Select(x => x.Convert()).ToList();

            result.Red.SelectedLinkableDepthReport = RedSelectedLinkableDepthReport;
            result.Red.SelectedSeries = SelectedRedSeries;

            result.Green.SelectedLinkableDepthReport = GreenSelectedLinkableDepthReport;
            result.Green.SelectedSeries = SelectedGreenSeries;

            result.Blue.SelectedLinkableDepthReport = BlueSelectedLinkableDepthReport;
            result.Blue.SelectedSeries = SelectedBlueSeries;
            result.SelectedColorPalette = SelectedColorPalette;
            result.MovingAverageWindowSize = MovingAverageWindowSize;
            result.UniqueBoundaryCount = UniqueBoundaryCount;
        }

        /// <summary>
        /// True once at least one boundary exists; the Boundaries setter and BoundariesCallback
        /// both raise its notification.
        /// </summary>
        public bool HasBoundaries => Boundaries.Any();

        private Exception _ex;

        public Exception Exception
        {
            get => _ex;
            // Set when loading missing reports fails, so the view can show the error.
            private set
            {
                if (Equals(_ex, value)) return;

                _ex = value;

                RaisePropertyChanged(() => Exception);
            }
        }

        public override string Label { get; }
        public override int Index { get; }

        /// <summary>
        /// Only flips _initialized on the first call; it reads nothing from the state.
        /// </summary>
        private void Initialize(AppState state)
        {
            if (_initialized) return;
            _initialized = true;
        }

        /// <summary>
        /// Restores a saved construction: window size, colour count, palette and, for each channel,
        /// the report matched by load title and the series matched by name. Each report that cannot
        /// be found gets an error message and the first linkable report, and its series is left
        /// null. On the first pass, missing reports are loaded and the method runs again with
        /// loadMissingReports false. That second pass marks the context as done, which stops
        /// further loading loops.
        /// </summary>
        private void AssignConstructionToRGB(ThreeBandReportWizardContext result, bool loadMissingReports = true)
        {
            ClearErrorMessages();

            var linkableReports = result.LinkableDepthReports;
            var externalCollection = result.ExternalReportCollection;
            // Cast with as. OnResume only calls this after checking the construction's type.
            var construction = externalCollection.Construction as ThreeBandReportConstruction;

            // A construction naming fewer than three reports cannot fill every channel, so the
            // step falls back to the context's own settings.
            if (construction.Reports.Count < 3)
            {
                AssignParentToRGB(result);

                return;
            }

            var missingReports = new List<ReportComposition>();

            MovingAverageWindowSize = construction.MovingAverageWindowSize;
            // Zero or negative saved counts become 250. A saved count of 1 to 9 is then ignored by
            // the setter, which keeps the current value.
            UniqueBoundaryCount = construction.UniqueBoundaryCount > 0 ? construction.UniqueBoundaryCount : 250;
            // An unknown palette title falls back to the palette already held by the context.
            SelectedColorPalette = ColorPalettes.FirstOrDefault(x => x.Title == construction.ColorPalette) ?? result.SelectedColorPalette;

            RedSelectedLinkableDepthReport = linkableReports.FirstOrDefault(x => x.GetLoadTitle() == construction.Reports[0].Title);
            SelectedRedSeries = RedSelectedLinkableDepthReport?.DepthReport?.Series.FirstOrDefault(x => x.Name == construction.Reports[0].SelectedSeries);

            if (RedSelectedLinkableDepthReport == null)
            {
                RedReportMissingMessage = $"{externalCollection.DisplayName} requires that {construction.Reports[0].Title} be available to reproduce the original construction.";
                RedSelectedLinkableDepthReport = LinkableDepthReports.FirstOrDefault();
                missingReports.Add(construction.Reports[0]);
            }

            GreenSelectedLinkableDepthReport = linkableReports.FirstOrDefault(x => x.GetLoadTitle() == construction.Reports[1].Title);
            SelectedGreenSeries = GreenSelectedLinkableDepthReport?.DepthReport?.Series.FirstOrDefault(x => x.Name == construction.Reports[1].SelectedSeries);

            if (GreenSelectedLinkableDepthReport == null)
            {
                GreenReportMissingMessage = $"{externalCollection.DisplayName} requires that {construction.Reports[1].Title} be available to reproduce the original construction.";
                GreenSelectedLinkableDepthReport = LinkableDepthReports.FirstOrDefault();
                missingReports.Add(construction.Reports[1]);
            }

            BlueSelectedLinkableDepthReport = linkableReports.FirstOrDefault(x => x.GetLoadTitle() == construction.Reports[2].Title);
            SelectedBlueSeries = BlueSelectedLinkableDepthReport?.DepthReport?.Series.FirstOrDefault(x => x.Name == construction.Reports[2].SelectedSeries);

            if (BlueSelectedLinkableDepthReport == null)
            {
                BlueReportMissingMessage = $"{externalCollection.DisplayName} requires that {construction.Reports[2].Title} be available to reproduce the original construction.";
                BlueSelectedLinkableDepthReport = LinkableDepthReports.FirstOrDefault();
                missingReports.Add(construction.Reports[2]);
            }

            // Cleared so that a later fallback to the parent settings is not blocked by an earlier
            // one.
            _isInitializedFromParent = false;

            if (loadMissingReports && missingReports.Any())
            {
                // Deduplicated by title, so a report used on more than one channel is requested
                // once.
                var distinctReports = missingReports.Distinct(x => x.Title).ToList();

                LoadMissingReports(distinctReports, linkableReports);
            }
            else
            {
                result.DidAssignConstructionToRGB = true;
            }
        }

        /// <summary>
        /// Sets IsBusy and dispatches a load for the named reports. On error the exception is
        /// exposed and IsBusy cleared. On success the construction is applied again at once if
        /// every linkable report with a view model has its data loaded, and otherwise after
        /// polling.
        /// </summary>
        private void LoadMissingReports(List<ReportComposition> missingReports, ObservableCollection<DepthReportDisplayModel> linkableDepthReports)
        {
            IsBusy = true;

            Dispatch(new LoadDepthReportsAction(missingReports, _projectId, _boreholeId, ex =>
            {
                if (ex != null)
                {
                    IsBusy = false;

                    Exception = ex;

                    RaisePropertyChanged(() => Exception);
                }
                else
                {
                    // Reports without a view model are left out of the loaded check.
                    if (linkableDepthReports.Where(x => x.ViewModel != null).All(x => x.ViewModel.DataLoaded))
                    {
                        IsBusy = false;
                        AssignConstructionToRGB(Context, false);
                    }
                    else
                    {
                        Task.Delay(100).ContinueWith(t => WaitForReportsToLoad(linkableDepthReports));
                    }
                }
            }));
        }

        /// <summary>
        /// Polls once a second after the initial 100 ms wait. It stops as soon as all reports are
        /// loaded or once retry passes 10, so after about 11 seconds the construction is applied
        /// again even if some data is still loading.
        /// </summary>
        private void WaitForReportsToLoad(ObservableCollection<DepthReportDisplayModel> linkableDepthReports, int retry = 0)
        {
            if (retry > 10
                || linkableDepthReports.Where(x => x.ViewModel != null).All(x => x.ViewModel.DataLoaded))
            {
                IsBusy = false;
                AssignConstructionToRGB(Context, false);
                return;
            }

            Task.Delay(1000).ContinueWith(t => WaitForReportsToLoad(linkableDepthReports, retry + 1));
        }

        /// <summary>
        /// Copies the context's settings into this step. The guard makes it run once per resume,
        /// because OnResume clears the flag first.
        /// </summary>
        private void AssignParentToRGB(ThreeBandReportWizardContext threeBandReportViewModel)
        {
            if (_isInitializedFromParent) return;
            _isInitializedFromParent = true;

            MovingAverageWindowSize = threeBandReportViewModel.MovingAverageWindowSize;
            UniqueBoundaryCount = threeBandReportViewModel.UniqueBoundaryCount;
            SelectedColorPalette = threeBandReportViewModel.SelectedColorPalette;
            RedSelectedLinkableDepthReport = threeBandReportViewModel.Red.SelectedLinkableDepthReport;
            SelectedRedSeries = threeBandReportViewModel.Red.SelectedSeries;
            GreenSelectedLinkableDepthReport = threeBandReportViewModel.Green.SelectedLinkableDepthReport;
            SelectedGreenSeries = threeBandReportViewModel.Green.SelectedSeries;
            BlueSelectedLinkableDepthReport = threeBandReportViewModel.Blue.SelectedLinkableDepthReport;
            SelectedBlueSeries = threeBandReportViewModel.Blue.SelectedSeries;
        }

        protected override void Update(AppState state)
        {
            Initialize(state);
        }

        private bool _initialized;
        private bool _isInitializedFromParent;

        /// <summary>
        /// Resets boundaries and messages, takes ids and linkable reports from Context, then
        /// applies either the saved construction or the context settings. _resuming is held around
        /// those assignments so the setters do not each start a computation, and one
        /// UpdateBoundaries runs afterwards. If the construction pass starts loading missing
        /// reports, its later second pass runs with _resuming already false, so each setter there
        /// starts a computation.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            if (Context == null) return;

            _resuming = true;
            _isInitializedFromParent = false;
            Boundaries = new List<EditableBoundaryDisplay>();

            ClearErrorMessages();
            _projectId = Context.ProjectId;
            _boreholeId = Context.BoreholeId;

            LinkableDepthReports = Context.LinkableDepthReports;

            // A saved three-band construction is used only until DidAssignConstructionToRGB is
            // set; later resumes take the context settings instead.
            if (!Context.DidAssignConstructionToRGB && Context.ExternalReportCollection.Construction != null
                && Context.ExternalReportCollection.Construction is ThreeBandReportConstruction)
            {
                AssignConstructionToRGB(Context);
            }
            else
            {
                AssignParentToRGB(Context);
            }

            _resuming = false;
            UpdateBoundaries();
        }


        private void ClearErrorMessages()
        {
            RedReportMissingMessage = null;
            GreenReportMissingMessage = null;
            BlueReportMissingMessage = null;
        }

        /// <summary>
        /// Whether this step can be entered is decided entirely by the wizard context.
        /// </summary>
        public override bool CanActivate(ThreeBandReportWizardContext result)
        {
            return result.CanActivateSettings();
        }

        private bool _didResize;
        private bool _resuming;

        /// <summary>
        /// Notifying flag that the view can set and read; nothing else in this class uses it.
        /// </summary>
        public bool DidResize
        {
            get => _didResize;
            set
            {
                if (_didResize == value) return;

                _didResize = value;

                RaisePropertyChanged(() => DidResize);
            }
        }
    }
}
