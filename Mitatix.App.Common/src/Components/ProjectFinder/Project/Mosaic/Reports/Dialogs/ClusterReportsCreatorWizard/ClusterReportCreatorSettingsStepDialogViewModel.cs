/*
 * Collects the clustering settings for a clustered core log report, clusters the selected depth
 * series on a worker thread, and turns the cluster labels into coloured depth boundaries. Input
 * and OnResume rebuild the sources and settings from the wizard context, and most setters write
 * the user's choice straight back into Context so the value survives moving between steps. The
 * cluster command starts ClusteringIndicator, which is built around Cluster. Cluster awaits
 * BackgroundCluster, which lines up every selected series against the depths of the primary
 * series, normalizes and clusters the rows, and passes the labels to ConvertClustersToBoudaries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.SpatialDataAnalysis.Average;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.DialogHelpers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.DisplayModels;
using Mitatix.App.Common.General.SpatialDataAnalysis;
using Mitatix.App.Common.General.SpatialDataAnalysis.Normalization;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs.ClusterReportsCreatorWizard
{
    /// <summary>
    /// Wizard step holding the clustering options; its option lists are fixed instances owned by
    /// this view model, and saved choices are matched back onto them by runtime type or name.
    /// </summary>
    public class ClusterReportCreatorSettingsStepDialogViewModel : Step<AppState, ClusterReportCreatorWizardContext>,
        IClusterReportsDialog
    {
        public override string Label { get; }
        public override int Index { get; }
        private readonly IStore<AppState> _store;
        private ColorPaletteDisplayModel _selectedColorPalette;
        private INormalizationMethod _selectedDataNormalizationMethod;
        private IAverageMethod _selectedDataAveragingMethod;
        private IClusteringMethod _selectedClusteringMethod;
        private List<EditableBoundaryDisplay> _boundaries;
        private int _numberOfClusters;
        private ObservableCollection<DepthReportDisplayModel> _linkableDepthReports;
        private DepthReportDisplayModel _primarySelectedLinkableDepthReport;
        private DepthSeries _selectedPrimarySeries;
        /// <summary>
        /// Guards Initialize so that the default palette and the navigation ids are applied only on
        /// the first Update.
        /// </summary>
        private volatile bool _initialized;
        /// <summary>
        /// Style for boundaries whose class id is at or above maxNumberOfClasses; HasUnknowns looks
        /// for the same "UNKNOWN" title.
        /// </summary>
        private static readonly IHaveColour otherColour = new HaveColour() { R = 0, G = 204, B = 255 };
        private static readonly string otherName = "UNKNOWN";
        /// <summary>
        /// Style for depths that were left out of clustering, either because of a gap in the
        /// primary series or because a selected series has no value nearby.
        /// </summary>
        private static readonly IHaveColour gapColour = new HaveColour() { R = 255, G = 255, B = 255 };
        private static readonly string gapName = "No Litholog";
        /// <summary>
        /// Caps the number of palette colours and of distinct class titles; higher class ids are
        /// shown with the otherName style.
        /// </summary>
        private static readonly int maxNumberOfClasses = 20;
        private IXTADOR.Shared.Services.Report.DefaultDepthReport _depthReport;
        private string _boreholeId;
        private string _projectId;
        private string _boreholeName;
        private bool _didResize;

        /// <summary>
        /// Builds the fixed option lists but selects nothing; InitSettings picks the selected
        /// items, and InitSources replaces the default of 10 clusters.
        /// </summary>
        public ClusterReportCreatorSettingsStepDialogViewModel(IStore<AppState> store) : base(store)
        {
            Label = "Settings";
            Index = 2;

            ColorPalettes = ColorPaletteDisplayModel.ColorPalettes;
            DataNormalizationMethods = new ObservableCollection<INormalizationMethod>
            {
                new None(),
                new Standardization(),
                new MinMaxNormalization(),
                new MeanNormalization(),
                new UnitVectorScaling(),
                new UnitVectorScalingWithMeanNormalization(),
            };
            DataAveragingMethods = new ObservableCollection<IAverageMethod>
            {
                new General.SpatialDataAnalysis.Average.None(),
                new General.SpatialDataAnalysis.Average.SimpleMovingAverage(),
                new General.SpatialDataAnalysis.Average.ExponentialMovingAverage(),
            };
            ClusteringMethods = new List<IClusteringMethod>
            {
                new HdbscanClustering(),
                new KMeansClustering(),
            };

            _boundaries = new List<EditableBoundaryDisplay>();

            _numberOfClusters = 10;
            _linkableDepthReports = new ObservableCollection<DepthReportDisplayModel>();
            Sources = new ObservableCollection<ClusterSourceDisplayModel>();

            _store = store;

            // The indicator wraps Cluster; Cluster clears IsLoading itself on both success and
            // failure.
            ClusteringIndicator = new LoaderViewModel(Cluster);
        }

        public override bool CanActivate(ClusterReportCreatorWizardContext result)
        {
            return CanActivateStep(result);
        }

        /// <summary>
        /// Static so the wizard can test the step without an instance; it needs a clustered core
        /// log collection and a report name that is not blank.
        /// </summary>
        public static bool CanActivateStep(ClusterReportCreatorWizardContext result)
        {
            return result.ExternalReportCollection != null &&
                   result.ExternalReportCollection.ReportType == ReportType.ClusteredCoreLog &&
                   !string.IsNullOrWhiteSpace(result.ReportName);
        }

        /// <summary>
        /// These ids are overwritten from navigation state on the first Update, through Initialize.
        /// </summary>
        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// base.Input runs before the two init calls, because their property setters write into
        /// Context.
        /// </summary>
        public override void Input(ClusterReportCreatorWizardContext result)
        {
            base.Input(result);
            InitSources(result);
            InitSettings(result);
        }

        /// <summary>
        /// Rebuilds from the current Context, so returning to this step restores the earlier
        /// selections, sources and boundaries.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            InitSources(Context);
            InitSettings(Context);
        }

        public string ReportName
        {
            get => Context.ReportName;
        }

        public string ReportDescription
        {
            get => Context.ReportDescription;
        }

        public LoaderViewModel ClusteringIndicator { get; }

        /// <summary>
        /// A new MvxCommand is created on each read of the property.
        /// </summary>
        public ICommand ClusterCommand => new MvxCommand(ClusterCommandHandler);

        private void ClusterCommandHandler()
        {
            ClusteringIndicator.Start();
        }

        public List<ColorPaletteDisplayModel> ColorPalettes { get; }

        /// <summary>
        /// Context keeps only the palette Title; InitSettings maps that title back to an entry of
        /// ColorPalettes.
        /// </summary>
        public ColorPaletteDisplayModel SelectedColorPalette
        {
            get { return _selectedColorPalette; }
            set
            {
                if (Equals(_selectedColorPalette, value))
                    return;
                _selectedColorPalette = value;
                RaisePropertyChanged(() => SelectedColorPalette);
                Context.ColorPalette = value.Title;
            }
        }

        public ObservableCollection<INormalizationMethod> DataNormalizationMethods { get; }

        public INormalizationMethod SelectedDataNormalizationMethod
        {
            get { return _selectedDataNormalizationMethod; }
            set
            {
                if (Equals(_selectedDataNormalizationMethod, value))
                    return;
                Context.NormalizationMethod = value;
                _selectedDataNormalizationMethod = value;
                RaisePropertyChanged(() => SelectedDataNormalizationMethod);
            }
        }

        public ObservableCollection<IAverageMethod> DataAveragingMethods { get; }

        /// <summary>
        /// The window size and alpha properties read through the selected method, so switching
        /// methods raises them as well.
        /// </summary>
        public IAverageMethod SelectedDataAveragingMethod
        {
            get { return _selectedDataAveragingMethod; }
            set
            {
                if (Equals(_selectedDataAveragingMethod, value))
                    return;
                Context.AveragingMethod = value;
                _selectedDataAveragingMethod = value;

                RaisePropertyChanged(() => RequiresMovingAverageWindowSize);
                RaisePropertyChanged(() => MovingAverageWindowSize);
                RaisePropertyChanged(() => RequiresAlphaValue);
                RaisePropertyChanged(() => AlphaValue);
                RaisePropertyChanged(() => SelectedDataAveragingMethod);
            }
        }

        public bool RequiresMovingAverageWindowSize => SelectedDataAveragingMethod.RequiresMovingAverageWindowSize;

        /// <summary>
        /// The value is stored on the selected averaging instance itself, so each of the three
        /// instances keeps its own window size when the user switches between them.
        /// </summary>
        public int MovingAverageWindowSize
        {
            get { return SelectedDataAveragingMethod.MovingAverageWindowSize; }
            set
            {
                if (MovingAverageWindowSize == value)
                {
                    return;
                }

                SelectedDataAveragingMethod.MovingAverageWindowSize = value;
                RaisePropertyChanged(() => MovingAverageWindowSize);
                RaisePropertyChanged();
            }
        }

        public bool RequiresAlphaValue => SelectedDataAveragingMethod.RequiresAlphaValue;

        /// <summary>
        /// Like the window size, alpha lives on the selected averaging instance; the equality check
        /// is an exact double comparison.
        /// </summary>
        public double AlphaValue
        {
            get { return SelectedDataAveragingMethod.AlphaValue; }
            set
            {
                if (AlphaValue == value)
                {
                    return;
                }

                SelectedDataAveragingMethod.AlphaValue = value;
                RaisePropertyChanged(() => AlphaValue);
                RaisePropertyChanged();
            }
        }


        public IClusteringMethod SelectedClusteringMethod
        {
            get { return _selectedClusteringMethod; }
            set
            {
                if (Equals(_selectedClusteringMethod, value))
                    return;
                _selectedClusteringMethod = value;
                RaisePropertyChanged(() => SelectedClusteringMethod);
                Context.ClusteringMethod = value;
            }
        }

        public List<IClusteringMethod> ClusteringMethods { get; }

        /// <summary>
        /// Counts selected series across all sources; for example, one series in each of two
        /// sources gives 2, which is enough. Selection changes inside Sources are not raised here;
        /// RaiseCanClusterPropertyChanged refreshes this flag.
        /// </summary>
        public bool HasEnoughSeries => Sources.Sum(x => x.SelectableSeries.Count(y => y.IsSelected)) >= 2;

        public bool HasPrimarySeries
        {
            get { return SelectedPrimarySeries != null; }
        }

        public bool CanCluster
        {
            get { return HasEnoughSeries && HasPrimarySeries; }
        }

        public bool HasClusters
        {
            get { return Boundaries.Any(); }
        }

        /// <summary>
        /// True when at least one class id reached maxNumberOfClasses during conversion and was
        /// given the otherName title.
        /// </summary>
        public bool HasUnknowns
        {
            get { return _boundaries.Any(x => x.Title == "UNKNOWN"); }
        }

        /// <summary>
        /// Equals compares the lists by reference, so assigning any new list raises the change
        /// events.
        /// </summary>
        public List<EditableBoundaryDisplay> Boundaries
        {
            get { return _boundaries; }
            set
            {
                if (Equals(_boundaries, value))
                    return;
                _boundaries = value;
                RaisePropertyChanged(() => HasClusters);
                RaisePropertyChanged(() => HasUnknowns);
                RaisePropertyChanged(() => Boundaries);
            }
        }

        public int NumberOfClusters
        {
            get => _numberOfClusters;
            set
            {
                if (_numberOfClusters == value)
                    return;
                _numberOfClusters = value;
                RaisePropertyChanged(() => NumberOfClusters);
                Context.NumberOfClusters = value;
            }
        }

        public ObservableCollection<DepthReportDisplayModel> LinkableDepthReports
        {
            get { return _linkableDepthReports; }
            set
            {
                if (Equals(_linkableDepthReports, value))
                    return;
                _linkableDepthReports = value;
                RaisePropertyChanged(() => LinkableDepthReports);
            }
        }

        public DepthReportDisplayModel PrimarySelectedLinkableDepthReport
        {
            get { return _primarySelectedLinkableDepthReport; }
            set
            {
                if (Equals(_primarySelectedLinkableDepthReport, value))
                    return;
                Context.PrimaryReport = value;
                _primarySelectedLinkableDepthReport = value;
                RaisePropertyChanged(() => PrimarySelectedLinkableDepthReport);
            }
        }

        /// <summary>
        /// The primary series sets the depth grid: BackgroundCluster builds one row per depth in
        /// this series.
        /// </summary>
        public DepthSeries SelectedPrimarySeries
        {
            get { return _selectedPrimarySeries; }
            set
            {
                if (Equals(_selectedPrimarySeries, value))
                    return;
                Context.PrimarySeries = value;
                _selectedPrimarySeries = value;
                RaisePropertyChanged(() => HasPrimarySeries);
                RaisePropertyChanged(() => CanCluster);
                RaisePropertyChanged(() => SelectedPrimarySeries);
            }
        }

        public ObservableCollection<ClusterSourceDisplayModel> Sources { get; }

        /// <summary>
        /// Runs once, through the volatile flag; later calls return at once, even when the
        /// navigation state has changed.
        /// </summary>
        public void Initialize(AppState state)
        {
            if (_initialized)
                return;

            _initialized = true;

            if (SelectedColorPalette == null)
            {
                SelectedColorPalette = ColorPaletteDisplayModel.DefaultColorPalette;
            }

            _boreholeId = state.NavigationState.BoreholeId;
            _projectId = state.NavigationState.ProjectId;
            _boreholeName = AppStateSelectors.GetBorehole(state, _boreholeId)?.Name;
        }

        /// <summary>
        /// Called for store updates; Initialize does nothing after its first run.
        /// </summary>
        protected override void Update(AppState state)
        {
            Initialize(state);
            UpdateCoreLogTypes(state);
        }

        private void UpdateCoreLogTypes(AppState state)
        {
            var clientId = state.NavigationState.ClientId;
            var coreLogTypes = state.CoreLogState.GetTypesFor(clientId).ToList();

            var boreholeState = AppStateSelectors.GetBorehole(state, _boreholeId);
            if (boreholeState != null && boreholeState.StartDepth != null && boreholeState.EndDepth != null)
            {
            }
        }

        /// <summary>
        /// Async void, so exceptions from the background work must be handled here. On failure the
        /// boundaries are emptied and the error is shown, while Context.Boundaries keeps its last
        /// value.
        /// </summary>
        private async void Cluster()
        {
            try
            {
                Boundaries = await Task.Run(BackgroundCluster);
                // Saves the boundaries to the context in converted form, so a later Input or
                // OnResume can rebuild them in InitSettings.
                Context.Boundaries = Boundaries.Select(x => x.Convert()).ToList();
                ClusteringIndicator.IsLoading = false;
            }
            catch (Exception ex)
            {
                Boundaries = new List<EditableBoundaryDisplay>();
                ClusteringIndicator.IsLoading = false;
                ClusteringIndicator.ErrorMessage = ex.NiceMessage();
            }
        }

        /// <summary>
        /// Reads the view model's current selections from the worker thread. It returns an empty
        /// list when there is no primary series or fewer than two selected series, and it throws
        /// when the clustering method reports failure.
        /// </summary>
        private List<EditableBoundaryDisplay> BackgroundCluster()
        {
            var primarySeries = SelectedPrimarySeries;
            if (primarySeries == null) return new List<EditableBoundaryDisplay>();
            var primaryItems = primarySeries.ItemsGapsAsNaN.ToList();
            var interval = StatisticalAnalysis.GetInterval(primaryItems);
            // The match tolerance is one tenth of the sampling interval; for example, an interval
            // of 0.05 gives a delta of 0.005 when looking for the closest value in each selected
            // series.
            var delta = interval * 0.1;
            var selectedDataAveragingMethod = SelectedDataAveragingMethod;
            // Sets the interval on the shared instance that the user selected, so the averaging
            // setup visible in the UI changes as well.
            selectedDataAveragingMethod.Interval = interval;

            var depthSeriesDisplayModels = new List<DataCorrectionContainer>();

            // One container is made for each selected series in source order; that order fixes the
            // column order of every feature row.
            foreach (var source in Sources)
            {
                var selectableSeries = source.SelectableSeries.Where(x => x.IsSelected);

                foreach (var series in selectableSeries)
                {
                    depthSeriesDisplayModels.Add(
                        new DataCorrectionContainer(series.Series,
                            selectedDataAveragingMethod));
                }
            }

            if (depthSeriesDisplayModels.Count < 2)
                return new List<EditableBoundaryDisplay>();

            var itemsWithoutGaps = new List<KeyValuePair<double, double>>();
            var clusteringArguments = new List<double[]>();

            var itemsCount = 0;

            // Each primary depth gives one entry in itemsWithoutGaps, NaN when the depth is
            // skipped. Every non-NaN entry matches, in order, one row of clusteringArguments, and
            // ConvertClustersToBoudaries relies on that pairing.
            foreach (var item in primaryItems)
            {
                var depth = item.Key;

                if (double.IsNaN(item.Value))  //Has a gap.
                {
                    itemsWithoutGaps.Add(new KeyValuePair<double, double>(depth, double.NaN));
                    continue;
                }

                var values = new double[depthSeriesDisplayModels.Count];

                for (var j = 0; j < depthSeriesDisplayModels.Count; j++)
                {
                    var m = depthSeriesDisplayModels[j];
                    var val = m.FindClosestYValueForX(depth, delta);
                    values[j] = val;
                }

                // A depth is skipped when any series has no value within delta, so every row
                // passed to clustering is complete.
                if (values.Any(double.IsNaN))
                {
                    itemsWithoutGaps.Add(new KeyValuePair<double, double>(depth, double.NaN));
                    continue;
                }
                itemsWithoutGaps.Add(item);
                clusteringArguments.Add(values);

                itemsCount++;
            }

            var matrix = clusteringArguments.ToArray();
            // NumberOfClusters is passed as the requested count; the result is read only through
            // its Clustering labels and Success flag.
            var normalizedMatrix = SelectedDataNormalizationMethod.Normalize(matrix);
            var clusters = SelectedClusteringMethod.Cluster(normalizedMatrix, NumberOfClusters);

            if (clusters == null || !clusters.Success)
            {
                throw new Exception("Clustering failed");
            }

            return ConvertClustersToBoudaries(itemsWithoutGaps, clusters, SelectedColorPalette);
        }

        /// <summary>
        /// Relabels clusters so that 0 is the largest and higher ids are smaller. For [2,2,0,1,2,1]
        /// with 3 clusters the counts are [1,2,3], the order is [2,1,0] and the result is
        /// [0,0,2,1,0,1]. OrderByDescending is stable, so equal counts keep ascending id order.
        /// Every label must lie in 0..numberOfClusters-1.
        /// </summary>
        private static int[] ReasignClusters(int[] clustering, int numberOfClusters)
        {
            var reAsignedClustering = new int[clustering.Length];

            var counts = new int[numberOfClusters];

            for (var j = 0; j < clustering.Length; j++)
            {
                var clusterId = clustering[j];
                counts[clusterId]++;
            }

            var countDictionary = new Dictionary<int, int>();
            for (var j = 0; j < numberOfClusters; j++)
            {
                countDictionary[j] = counts[j];
            }

            var orderedIds = countDictionary.OrderByDescending(x => x.Value).Select(x => x.Key).ToArray();
            var mapper = new int[numberOfClusters];
            for (var j = 0; j < numberOfClusters; j++)
            {
                mapper[orderedIds[j]] = j;
            }

            for (var j = 0; j < clustering.Length; j++)
            {
                var clusterId = clustering[j];
                var reasignedClusterId = mapper[clusterId];
                reAsignedClustering[j] = reasignedClusterId;
            }

            return reAsignedClustering;
        }

        /// <summary>
        /// Walks the primary depths in order and merges runs of the same class into boundaries,
        /// with gap runs becoming "No Litholog" boundaries. Start and end percentages are fractions
        /// of the span from the first to the last depth; for example, min 10, max 30 and depth 15
        /// give 0.25.
        /// </summary>
        private static List<EditableBoundaryDisplay> ConvertClustersToBoudaries(
            List<KeyValuePair<double, double>> primaryItems, IClusteringResult clusters,
            ColorPaletteDisplayModel selectedColorPalette)
        {
            var boundaries = new List<EditableBoundaryDisplay>();

            var min = primaryItems.First().Key;
            var max = primaryItems.Last().Key;

            // The cluster count comes from the largest label, so a cluster id that was never used
            // still takes a slot before relabelling.
            var numberOfResultingClusters = clusters.Clustering.Max() + 1;
            var clusteringResults = ReasignClusters(clusters.Clustering, numberOfResultingClusters);

            // Relabelling moves unused ids to the end, so they drop out here. For labels [0,2],
            // the counts [1,0,1] map to [0,1], which gives 2 classes instead of 3.
            var numberOfClasses = clusteringResults.Max() + 1;

            // Requests at most maxNumberOfClasses colours; class ids at or above the cap become -1
            // below, so only ids under the cap index this palette.
            var colourPalette = IXTADOR.Shared.Services.General.Colour.ColourRanges.ColoursFromRange(numberOfClasses > maxNumberOfClasses ? maxNumberOfClasses : numberOfClasses, selectedColorPalette.ColorPalette).ToList();

            // Indexes clusteringResults and advances only on non-gap depths, matching the row
            // order built in BackgroundCluster.
            var clusterCount = 0;
            EditableBoundaryDisplay current = null;
            // -999 is neither a class id nor -1, so the first non-gap depth, and the first one
            // after a gap, always starts a new boundary.
            var currentClassId = -999;

            foreach (var item in primaryItems)
            {
                var from = item.Key;
                var to = item.Key;

                // Consecutive skipped depths extend one gap boundary. Clearing current means a
                // class that continues after the gap starts a fresh boundary, with no midpoint
                // applied against the gap.
                if (double.IsNaN(item.Value))
                {
                    var lastBoundary = boundaries.LastOrDefault();

                    if (lastBoundary != null && lastBoundary.Title == gapName)
                    {
                        lastBoundary.To = to;
                        lastBoundary.EndPercentage = (to - min) / (max - min);
                    }
                    else
                    {
                        var gap = new EditableBoundaryDisplay(from, to)
                        {
                            Title = gapName,
                            From = from,
                            To = to,
                            BackgroundColour = gapColour,
                            StartPercentage = (from - min) / (max - min),
                            EndPercentage = (to - min) / (max - min),
                        };
                        boundaries.Add(gap);
                    }
                    current = null;
                    currentClassId = -999;
                    continue;
                }

                var classId = clusteringResults[clusterCount];

                if (classId >= maxNumberOfClasses)
                    classId = -1;

                // On a class change the previous boundary and the new one meet halfway. A previous
                // end of 12.0 and a new depth of 12.2 both become 12.1.
                if (classId != currentClassId)
                {
                    currentClassId = classId;
                    if (current != null)
                    {
                        // The new boundary starts at that midpoint but ends at this depth, so a
                        // class seen at only one depth spans from the midpoint to that depth.
                        from = (current.To + from) / 2;
                        current.To = from;
                        current.EndPercentage = (from - min) / (max - min);
                    }

                    if (classId == -1)
                    {
                        current = new EditableBoundaryDisplay(from, to)
                        {
                            Title = otherName,
                            From = from,
                            To = to,
                            BackgroundColour = otherColour,
                            StartPercentage = (from - min) / (max - min),
                            EndPercentage = (to - min) / (max - min),
                        };
                    }
                    else
                    {
                        current = new EditableBoundaryDisplay(from, to)
                        {
                            Title = $"class{classId + 1:D2}",
                            From = from,
                            To = to,
                            BackgroundColour = colourPalette[classId],
                            StartPercentage = (from - min) / (max - min),
                            EndPercentage = (to - min) / (max - min)
                        };
                    }
                    boundaries.Add(current);
                }
                else
                {
                    // Same class as the previous depth: stretch the open boundary to this depth.
                    current.To = to;
                    current.EndPercentage = (to - min) / (max - min);
                }
                clusterCount++;
            }
            return boundaries;
        }

        /// <summary>
        /// Sources has no change notification of its own for series selection, so this raises the
        /// flags that depend on the selection count.
        /// </summary>
        public void RaiseCanClusterPropertyChanged()
        {
            RaisePropertyChanged(() => CanCluster);
            RaisePropertyChanged(() => HasEnoughSeries);
            RaisePropertyChanged(() => HasPrimarySeries);
        }

        /// <summary>
        /// Restores the primary report by name, or falls back to the current depth report. It then
        /// picks the primary series by name, or the first selected visible series, or the first
        /// visible one. Sources are built fresh or copied from the saved selections, and the
        /// cluster count is taken from the context or estimated from the number of selected series.
        /// </summary>
        internal void InitSources(ClusterReportCreatorWizardContext result)
        {
            var thisDepthReport = result.DepthReport;
            var linkedDepthReport = result.LinkedDepthReport;
            LinkableDepthReports = result.LinkableDepthReports;

            if (result.PrimaryReport != null)
            {
                PrimarySelectedLinkableDepthReport =
                    LinkableDepthReports.FirstOrDefault(x => x.ReportName == result.PrimaryReport.ReportName);
            }

            if (PrimarySelectedLinkableDepthReport == null)
            {
                PrimarySelectedLinkableDepthReport =
                    LinkableDepthReports.FirstOrDefault(x => x == thisDepthReport);
            }

            if (result.PrimarySeries != null)
            {
                // PrimarySelectedLinkableDepthReport is dereferenced here and below, so one of the
                // two lookups above must have found a report.
                SelectedPrimarySeries = PrimarySelectedLinkableDepthReport.DepthReport.Series.FirstOrDefault(x =>
                    x.Name == result.PrimarySeries.Name);
            }

            if (SelectedPrimarySeries == null)
            {
                SelectedPrimarySeries = PrimarySelectedLinkableDepthReport.DepthReport.VisibleSeries.FirstOrDefault(x => x.IsSelected) ??
                                        PrimarySelectedLinkableDepthReport.DepthReport.VisibleSeries.FirstOrDefault();
            }

            List<ClusterSourceDisplayModel> clusterSourceDisplayModels;
            if (result.Sources == null || !result.Sources.Any())
            {
                clusterSourceDisplayModels = GetSources(LinkableDepthReports, thisDepthReport, linkedDepthReport);
            }
            else
            {
                clusterSourceDisplayModels = GetSources(LinkableDepthReports, result);
            }

            var numberOfSeries = 1;
            // Sources is get-only, so it is refilled in place; bindings keep the same collection
            // instance.
            Sources.Clear();
            // Sources with the most selected series come first; numberOfSeries starts at 1 before
            // adding the selected counts.
            foreach (var source in clusterSourceDisplayModels.OrderByDescending(x => x.SelectableSeries.Count(y => y.IsSelected)))
            {
                numberOfSeries += source.SelectableSeries.Count(x => x.IsSelected);
                Sources.Add(source);
            }

            // The context receives this same collection instance, so later selection edits in
            // Sources are also visible through the context.
            result.Sources = Sources;

            if (result.NumberOfClusters != null)
            {
                NumberOfClusters = result.NumberOfClusters.Value;
            }
            else
            {
                // Estimate: round(log10(n²)·18/3.5)+2, with n = 1 + selected series. Three
                // selected gives n = 4: log10(16) is about 1.204, then 6.19, which rounds to 6,
                // giving 8. Nine selected gives n = 10, then 10.29, giving 12. The result is
                // capped at 20.
                var roundedNumberOfClusters = (int)Math.Round(Math.Log(numberOfSeries * numberOfSeries, 10) * 18 / 3.5) + 2;
                NumberOfClusters = roundedNumberOfClusters > 20 ? 20 : roundedNumberOfClusters;
            }
        }

        /// <summary>
        /// Default selection: every linkable report becomes a source, and the visible series of the
        /// current report, plus those of the linked report when there is one, start selected. The
        /// current report must be among depthReports, and each visible series must have a matching
        /// selectable entry.
        /// </summary>
        private List<ClusterSourceDisplayModel> GetSources(ObservableCollection<DepthReportDisplayModel> depthReports, DepthReportDisplayModel thisDepthReport,
            DepthReportDisplayModel linkedDepthReport)
        {
            var source = new List<ClusterSourceDisplayModel>();
            foreach (var r in depthReports)
            {
                source.Add(new ClusterSourceDisplayModel(this, r));
            }

            var thisClusterSourceDisplayModel = source.FirstOrDefault(x => x.DepthReport == thisDepthReport);

            foreach (var series in thisClusterSourceDisplayModel.DepthReport.DepthReport.VisibleSeries)
            {
                thisClusterSourceDisplayModel.SelectableSeries.FirstOrDefault(x => x.Series == series).IsSelected =
                    true;
            }

            if (linkedDepthReport != null)
            {
                var linkedClusterSourceDisplayModel = source.FirstOrDefault(x => x.DepthReport == linkedDepthReport);

                foreach (var series in linkedClusterSourceDisplayModel.DepthReport.DepthReport.VisibleSeries)
                {
                    linkedClusterSourceDisplayModel.SelectableSeries.FirstOrDefault(x => x.Series == series)
                        .IsSelected = true;
                }
            }
            return source;
        }

        /// <summary>
        /// Rebuilds fresh source models and copies the saved selection by source Name and series
        /// Name, since the saved models are different instances. Each saved selected series must
        /// still exist by name in the rebuilt source.
        /// </summary>
        private List<ClusterSourceDisplayModel> GetSources(ObservableCollection<DepthReportDisplayModel> depthReports, ClusterReportCreatorWizardContext result)
        {
            var source = new List<ClusterSourceDisplayModel>();
            foreach (var r in depthReports)
            {
                source.Add(new ClusterSourceDisplayModel(this, r));
            }

            foreach (var source1 in source)
            {
                var existingSource = result.Sources.FirstOrDefault(x => x.Name == source1.Name);
                if (existingSource != null)
                {
                    foreach (var series in existingSource.SelectableSeries.Where(x => x.IsSelected))
                    {
                        source1.SelectableSeries.FirstOrDefault(x => x.Name == series.Name).IsSelected = true;
                    }
                }
            }
            return source;
        }

        /// <summary>
        /// Maps each saved setting onto the instances in this view model's lists: methods by
        /// runtime type, and the palette by title. The first entry is the fallback when nothing
        /// matches or nothing was saved. Saved boundaries are turned back into editable displays.
        /// </summary>
        private void InitSettings(ClusterReportCreatorWizardContext result)
        {
            if (result.ClusteringMethod != null)
            {
                SelectedClusteringMethod = ClusteringMethods.FirstOrDefault(x => x.GetType() == result.ClusteringMethod.GetType()) ??
                                           ClusteringMethods.FirstOrDefault();

                // When result is Context, as in OnResume, the setter above has already replaced
                // result.ClusteringMethod with the selected instance, so these lookups match
                // against that instance.
                SelectedClusteringMethod.SelectedDistanceMethod = SelectedClusteringMethod.DistanceMethods.FirstOrDefault(x => x.GetType() == result.ClusteringMethod.SelectedDistanceMethod.GetType()) ??
                                                                  SelectedClusteringMethod.DistanceMethods.FirstOrDefault();

                SelectedClusteringMethod.SelectedInitializationMethod =
                    SelectedClusteringMethod.InitializationMethods.FirstOrDefault(
                        x => x.GetType() == result.ClusteringMethod.SelectedInitializationMethod.GetType()) ??
                    SelectedClusteringMethod.InitializationMethods.FirstOrDefault();
            }
            else
            {
                SelectedClusteringMethod = ClusteringMethods.FirstOrDefault();
            }

            if (result.AveragingMethod != null)
            {
                SelectedDataAveragingMethod = DataAveragingMethods.FirstOrDefault(x => x.GetType() == result.AveragingMethod.GetType()) ??
                                              DataAveragingMethods.FirstOrDefault();
                // Averaging parameters are copied onto the selected instance because the matched
                // instance is the view model's own object and not the saved one.
                SelectedDataAveragingMethod.AlphaValue = result.AveragingMethod.AlphaValue;
                SelectedDataAveragingMethod.MovingAverageWindowSize = result.AveragingMethod.MovingAverageWindowSize;
            }
            else
            {
                SelectedDataAveragingMethod = DataAveragingMethods.FirstOrDefault();
            }

            if (result.NormalizationMethod != null)
            {
                // Only the type of the normalization method is restored; no parameters are copied.
                SelectedDataNormalizationMethod =
                    DataNormalizationMethods.FirstOrDefault(x => x.GetType() == result.NormalizationMethod.GetType()) ??
                    DataNormalizationMethods.FirstOrDefault();
            }
            else
            {
                SelectedDataNormalizationMethod = DataNormalizationMethods.FirstOrDefault();
            }

            if (result.ColorPalette != null)
            {
                SelectedColorPalette = ColorPalettes.FirstOrDefault(x => x.Title == result.ColorPalette) ??
                                       ColorPaletteDisplayModel.DefaultColorPalette;
                RaisePropertyChanged(() => SelectedColorPalette);
            }
            else
            {
                SelectedColorPalette = ColorPaletteDisplayModel.DefaultColorPalette;
            }

            if (result.Boundaries != null)
            {
                // The saved boundaries are converted back to editable displays in their saved
                // order; nothing is clustered again here.
                Boundaries = result.Boundaries.Select(x => new EditableBoundaryDisplay(x)).ToList();
                RaisePropertyChanged(() => Boundaries);
                RaisePropertyChanged(() => HasClusters);
                RaisePropertyChanged(() => HasUnknowns);
            }
        }

        public IXTADOR.Shared.Services.Report.DefaultDepthReport DepthReport
        {
            get { return _depthReport; }
            set
            {
                if (Equals(_depthReport, value))
                    return;
                _depthReport = value;
                RaisePropertyChanged(() => DepthReport);
            }
        }

        public bool DidResize
        {
            get { return _didResize; }
            set
            {
                if (_didResize == value)
                    return;
                _didResize = value;
                RaisePropertyChanged(() => DidResize);
            }
        }
    }
}
