/*
 * Shows boundary data over one core box: it turns intervals from a boundary data provider into
 * dividing lines and coloured pieces placed over the box's image segments, and previews drags
 * shared with other boxes. Update reads the app state for the box set by Init; the ProjectId,
 * BoreholeId and Config setters each rebuild the provider through InitializeProvider. Update then
 * regroups the box's segments by sensor key when the box state changed, and redraws lines and
 * pieces only when the provider or the active segments changed. TrayBoundarySharedState carries
 * drags: Moved and StartMovingLine write to it, and GetPreviewLogSegments listens to it between
 * OnResume and OnPause.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using IXTADOR.Shared.Services.Workspace;
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Utilities;
using MvvmCross.Core.Navigation;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Point = System.Windows.Point;
using AutoMapper;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public partial class TrayBoundaryViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Used by InitializeProvider to build a provider from the current config, project and
        /// borehole.
        /// </summary>
        private readonly IBoundaryDataProviderFactory _providerFactory;
        /// <summary>
        /// Converts between depths and percentage positions on the box image segments, in both
        /// directions.
        /// </summary>
        private readonly IDepthCalculationService _depthCalculationService;
        /// <summary>
        /// Stays null until Config, BoreholeId and ProjectId are all set, and is replaced whenever
        /// any of them changes.
        /// </summary>
        private IBoundaryDataProvider _provider;
        /// <summary>
        /// Set in Update from the borehole state, with 0 when that state has no start depth.
        /// </summary>
        private double _boreholeStartDepth;

        public double Opacity
        {
            get => _opacity;
            set
            {
                // Exact double comparison, so assigning the same value raises no change
                // notification.
                if (_opacity == value) return;

                _opacity = value;

                RaisePropertyChanged(nameof(Opacity));
            }
        }

        private string ProjectId
        {
            get => _projectId;
            set
            {
                if (_projectId == value)
                    return;

                _projectId = value;
                RaisePropertyChanged(nameof(ProjectId));
                // A new project discards the current provider and its drawn lines and pieces
                // before a new provider is built.
                InitializeProvider();
            }
        }

        /// <summary>
        /// Passes the piece to the provider to show its properties; it does nothing unless
        /// IsEditing is true, a flag Update copies from the provider.
        /// </summary>
        public void Configure(BoundarySegmentDisplayModel boundaryModel)
        {
            if (!IsEditing)
            {
                return;
            }
            
            _provider.ShowProperties(boundaryModel);
        }


        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (_boreholeId == value)
                    return;

                _boreholeId = value;
                RaisePropertyChanged(nameof(BoreholeId));
                // As with ProjectId, a new borehole rebuilds the provider and clears what was
                // drawn.
                InitializeProvider();
            }
        }

        public string BoxId
        {
            get => _boxId;
            private set
            {
                // Ordinal comparison; the value is only set through Init.
                if (string.Equals(_boxId, value, StringComparison.Ordinal))
                    return;
                _boxId = value;
                RaisePropertyChanged(nameof(BoxId));
            }
        }

        /// <summary>
        /// From Depth of the Box
        /// </summary>
        private double _boxStart
        {
            get => _boxStartDepth;
            set
            {
                // Set by UpdateActiveSegments to the shallowest end of the active segments;
                // Update, Moved and the preview use it as the top bound of the box.
                if (_boxStartDepth == value)
                {
                    return;
                }

                _boxStartDepth = value;
                RaisePropertyChanged(nameof(_boxStart));
            }
        }

        /// <summary>
        /// To Depth of the Box
        /// </summary>
        private double _boxEnd
        {
            get => _boxEndDepth;
            set
            {
                // Set by UpdateActiveSegments to the deepest end of the active segments; the
                // bottom bound of the box.
                if (_boxEndDepth == value)
                {
                    return;
                }

                _boxEndDepth = value;
                RaisePropertyChanged(nameof(_boxEnd));
            }
        }

        private BoundaryViewConfig Config
        {
            get { return _config; }
            set
            {
                // A null config, which Update sets when the project or its workspace is missing,
                // leaves no provider after InitializeProvider.
                if (_config == value)
                    return;

                _config = value;
                RaisePropertyChanged(nameof(Config));
                InitializeProvider();
            }
        }

        /// <summary>
        /// Tears down first: IsEditing is reset, any shared drag is cancelled and the backing line
        /// and piece lists are emptied. It then leaves _provider null unless all three inputs are
        /// present.
        /// </summary>
        private void InitializeProvider()
        {
            if (_provider != null)
            {
                _provider = null;
                Clear();
                _boundaryLines.Clear();
                _boundarySegments.Clear();
            }

            if (Config == null ||
                string.IsNullOrWhiteSpace(BoreholeId) ||
                string.IsNullOrWhiteSpace(ProjectId))
                return;

            // The fresh id is the key Update passes to DidChange with the provider's ChangedDate,
            // so a new provider is not compared under an earlier provider's key.
            _providerRandomId = Guid.NewGuid().ToString();

            _provider = _providerFactory.GetProvider(Config, ProjectId, BoreholeId);

            if (_provider != null)
            {
                // Lets the provider open dialogs through this view model.
                _provider.ShowDialogAction = ShowDialog;
            }
        }

        private void Clear()
        {
            IsEditing = false;
            StopInProgressEditing();
        }

        private void StopInProgressEditing()
        {
            // Cancels a drag held in the state shared through TrayBoundarySharedState, which also
            // ends previews that depend on it.
            TrayBoundarySharedState.Cancel();
        }

        public bool ShowBoundaryBackgrounds
        {
            get => _showBoundaryBackgrounds;
            set
            {
                if (_showBoundaryBackgrounds == value)
                    return;

                _showBoundaryBackgrounds = value;
                RaisePropertyChanged(nameof(ShowBoundaryBackgrounds));

                // Visible collections are swapped, not filled or emptied: showing exposes the
                // backing lists, hiding exposes new empty ones, so the backing data survives and
                // returns at once when shown again.
                if (_showBoundaryBackgrounds)
                {
                    BoundarySegments = _boundarySegments;
                    BoundaryLines = _boundaryLines;
                }
                else
                {
                    BoundarySegments = new ObservableCollection<BoundarySegmentDisplayModel>();
                    BoundaryLines = new ObservableCollection<BoundaryLineDisplayModel>();
                }
            }
        }
        public ObservableCollection<BoundarySegmentDisplayModel> PreviewBoundarySegments
        {
            get { return _previewBoundarySegments; }
            private set
            {

                // Reference comparison; a new collection instance always raises a change.
                if (Equals(_previewBoundarySegments, value))
                    return;
                _previewBoundarySegments = value;
                RaisePropertyChanged(nameof(PreviewBoundarySegments));

            }

        }

        public BoundaryLineDisplayModel PreviewLine
        {
            get { return _previewLine; }
            private set
            {

                if (Equals(_previewLine, value))
                    return;

                _previewLine = value;
                RaisePropertyChanged(nameof(PreviewLine));

            }

        }
        public ObservableCollection<BoundaryLineDisplayModel> BoundaryLines
        {
            // Either the backing _boundaryLines or an empty collection, depending on
            // ShowBoundaryBackgrounds.
            get { return _visibleBoundaryLines; }
            private set
            {
                if (Equals(_visibleBoundaryLines, value))
                    return;

                _visibleBoundaryLines = value;
                RaisePropertyChanged(nameof(BoundaryLines));
            }
        }

        public ObservableCollection<BoundarySegmentDisplayModel> BoundarySegments
        {
            get { return _visibleBoundarySegments; }
            private set
            {
                if (Equals(_visibleBoundarySegments, value))
                    return;

                _visibleBoundarySegments = value;
                RaisePropertyChanged(nameof(BoundarySegments));
            }
        }


        public bool IsEditing
        {
            // Copied from the provider in Update; Configure and the edge snapping in Moved depend
            // on it.
            get { return _isEditing; }
            private set
            {
                if (_isEditing == value)
                    return;
                _isEditing = value;
                RaisePropertyChanged(nameof(IsEditing));
            }
        }

        public bool IsMoving
        {
            // Mirrors TrayBoundarySharedState.IsMoving each time GetPreviewLogSegments runs.
            get { return _isMoving; }
            private set
            {
                if (_isMoving == value)
                    return;
                _isMoving = value;
                RaisePropertyChanged(nameof(IsMoving));
            }
        }

        /// <summary>
        /// Starting value until Update copies the provider's opacity.
        /// </summary>
        private double _opacity = 0.5;
        /// <summary>
        /// Non-excluded segments of the box grouped by sensor array key; the Base key is always
        /// present after a rebuild.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyCollection<ISegment>> _segmentsBySensorKey = new Dictionary<string, IReadOnlyCollection<ISegment>>();
        /// <summary>
        /// Segments for the active sensor key; every depth-to-position conversion in this class
        /// uses them.
        /// </summary>
        private IReadOnlyCollection<ISegment> _segments = new List<ISegment>();
        private BoundaryViewConfig _config;

        private string _providerRandomId;

        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        private double _boxStartDepth;
        private double _boxEndDepth;
        /// <summary>
        /// Key for segments with no sensors and the fallback when the active key has no segments.
        /// </summary>
        private const string BaseSensorKey = "Base";
        /// <summary>
        /// Snap radius used by Moved, in the same depth units as the segments.
        /// </summary>
        private const double BoundarySnapDistance = 0.02;
        private string _activeSensorKey = BaseSensorKey;
        /// <summary>
        /// Set by SetActiveSensorKey so the next Update redraws with the new segments.
        /// </summary>
        private bool _segmentsNeedRefresh;

        private bool _showBoundaryBackgrounds;

        private ObservableCollection<BoundarySegmentDisplayModel> _previewBoundarySegments = new ObservableCollection<BoundarySegmentDisplayModel>();
        private BoundaryLineDisplayModel _previewLine;
        /// <summary>
        /// Backing collections filled by Update and GetNewBoundarySegments; the visible properties
        /// point at them only while backgrounds are shown.
        /// </summary>
        private ObservableCollection<BoundaryLineDisplayModel> _boundaryLines { get; } = new ObservableCollection<BoundaryLineDisplayModel>();
        private ObservableCollection<BoundaryLineDisplayModel> _visibleBoundaryLines = new ObservableCollection<BoundaryLineDisplayModel>();
        private ObservableCollection<BoundarySegmentDisplayModel> _boundarySegments = new ObservableCollection<BoundarySegmentDisplayModel>();
        private ObservableCollection<BoundarySegmentDisplayModel> _visibleBoundarySegments = new ObservableCollection<BoundarySegmentDisplayModel>();
        private bool _isEditing;
        private bool _isMoving;

        public TrayBoundaryViewModel(IStore<AppState> store, IDepthCalculationService depthCalculationService, IBoundaryDataProviderFactory providerFactory) : base(store)
        {
            _depthCalculationService = depthCalculationService;
            _providerFactory = providerFactory;
        }

        public virtual void Init(string boxId)
        {
            // Update returns early until a box display state exists for this id.
            BoxId = boxId;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Stops preview updates while paused; OnResume subscribes again.
            TrayBoundarySharedState.StopListen(GetPreviewLogSegments);
        }

        public override void OnResume()
        {
            base.OnResume();
            TrayBoundarySharedState.Listen(GetPreviewLogSegments);
        }

        protected override void Update(AppState state)
        {
            // Later steps run only once the box state exists and both navigation ids are set.
            var boxState = AppStateSelectors.GetBoxDisplayState(state, BoxId);

            if (boxState == null)
            {
                return;
            }

            // These setters may rebuild the provider, so Config must be assigned after them to end
            // with a provider for the current ids.
            ProjectId = state.NavigationState.ProjectId;
            BoreholeId = state.NavigationState.BoreholeId;

            if (BoreholeId == null || ProjectId == null)
            {
                return;
            }

            var project = AppStateSelectors.GetProject(state, ProjectId);
            Config = project?.SelectedWorkspace?.BoundaryLayerConfig;

            if (_provider == null)
                return;

            var boreholeState = AppStateSelectors.GetBoreholeState(state, ProjectId, BoreholeId);
            // The value stored here is the only use of the borehole state in this method.
            _boreholeStartDepth = boreholeState.StartDepth ?? 0;

            // Refreshed before HasData is read; with no data the lines and pieces drawn earlier
            // stay as they are.
            _provider.Refresh();

            if (!_provider.HasData)
            {
                return;
            }

            Opacity = _provider.Opacity;
            var shouldRebuildSegments = false;

            if (_segmentsNeedRefresh)
            {
                shouldRebuildSegments = true;
                _segmentsNeedRefresh = false;
            }

            // RebuildSegmentsBySensorKey returns true in every path, so a changed box state always
            // forces a redraw.
            if (DidChange(boxState.ChangedDate, nameof(boxState)))
            {
                shouldRebuildSegments = RebuildSegmentsBySensorKey(boxState.SegmentsState);
            }

            // Reattaches the backing lists when backgrounds are on but the visible properties
            // still point elsewhere.
            if (BoundaryLines != _boundaryLines && ShowBoundaryBackgrounds)
            {
                BoundaryLines = _boundaryLines;
            }
            if (BoundarySegments != _boundarySegments && ShowBoundaryBackgrounds)
            {
                BoundarySegments = _boundarySegments;
            }
            // Refreshed again before IsEditing is copied from the provider.
            _provider.Refresh();
            IsEditing = _provider.IsEditing;

            // When the provider stops editing, a drag already started from any box is cancelled.
            if (!IsEditing && TrayBoundarySharedState.HasStarted())
            {
                TrayBoundarySharedState.Cancel();
            }

            // Nothing is redrawn unless the provider reports a change or the active segments were
            // rebuilt.
            if (!DidChange(_provider.ChangedDate, _providerRandomId) && !shouldRebuildSegments)
            {
                return;
            }
            _boundaryLines.Clear();

            // Keeps boundaries overlapping the box with strict bounds. Example: box 10–12 keeps
            // 11–13 but drops 9–10, since its To is not above 10.
            var boundaries = _provider.Boundaries.Where(x => x.From < _boxEnd && x.To > _boxStart).ToList();

            foreach (var log in boundaries)
            {
                // Top line only when From lies inside the box and no line sits within
                // MINBOUNDARYLOGDEPTH. Example in box 10–12: boundary 10–10.5 draws only 10.5; the
                // next boundary, 10.5–11.2, skips its From as a duplicate and draws 11.2.
                if (log.From > _boxStart && !_boundaryLines.Any(x => (Math.Abs(x.Depth - log.From) < LogAccuracy.MINBOUNDARYLOGDEPTH))) //min dist
                {
                    var p = _depthCalculationService.GetClosestPoint(log.From, _segments);
                    var width = p.PercWidth;
                    // The line is centred on the closest point: PercX 0.5 with width 0.2 runs from
                    // 0.6 to 0.4.
                    _boundaryLines.Add(new BoundaryLineDisplayModel
                    {
                        Depth = log.From,
                        PercentStartY = p.PercY,
                        PercentEndY = p.PercY,
                        PercentStartX = p.PercX + width / 2,
                        PercentEndX = p.PercX - width / 2
                    });
                }

                // Bottom line only when To lies inside the box; no duplicate check is made here.
                if (log.To < _boxEnd)
                {
                    var p = _depthCalculationService.GetClosestPoint(log.To, _segments);
                    var width = p.PercWidth;
                    _boundaryLines.Add(new BoundaryLineDisplayModel
                    {
                        Depth = log.To,
                        PercentStartY = p.PercY,
                        PercentEndY = p.PercY,
                        PercentStartX = p.PercX + width / 2,
                        PercentEndX = p.PercX - width / 2
                    });
                }
            }

            GetNewBoundarySegments(_segments, boundaries);
        }

        public void SetActiveSensorKey(string sensorKey)
        {
            // Only the flag is set; lines and pieces change on the next Update.
            if (UpdateActiveSensorKey(sensorKey))
            {
                _segmentsNeedRefresh = true;
            }
        }

        /// <summary>
        /// Drops excluded segments, orders the rest by EndDepth and groups them by sensor array
        /// key, with sensorless segments under Base. Adding an empty Base entry lets
        /// UpdateActiveSegments always fall back to something.
        /// </summary>
        private bool RebuildSegmentsBySensorKey(IEnumerable<ISegment> segments)
        {
            _segmentsBySensorKey.Clear();
            var orderedSegments = segments?.Where(x => !x.IsExcluded).OrderBy(x => x.EndDepth).ToList() ?? new List<ISegment>();

            foreach (var group in orderedSegments.GroupBy(x => x.Sensors == null || x.Sensors.Count == 0
                         ? BaseSensorKey
                         : x.Sensors.SensorArrayKey()))
            {
                _segmentsBySensorKey[group.Key] = group.ToList();
            }

            if (!_segmentsBySensorKey.ContainsKey(BaseSensorKey))
            {
                _segmentsBySensorKey[BaseSensorKey] = new List<ISegment>();
            }

            return UpdateActiveSegments();
        }

        private bool UpdateActiveSensorKey(string sensorKey)
        {
            // Null, empty or blank keys all select Base.
            var normalizedKey = string.IsNullOrWhiteSpace(sensorKey) ? BaseSensorKey : sensorKey;

            if (_activeSensorKey == normalizedKey)
            {
                return false;
            }

            _activeSensorKey = normalizedKey;
            return UpdateActiveSegments();
        }

        /// <summary>
        /// Picks the active key's segments, or Base when the key is unknown. Box bounds move only
        /// when segments exist, so an empty set keeps the previous bounds. Always returns true.
        /// </summary>
        private bool UpdateActiveSegments()
        {
            if (!_segmentsBySensorKey.TryGetValue(_activeSensorKey, out var segments))
            {
                _segmentsBySensorKey.TryGetValue(BaseSensorKey, out segments);
            }

            _segments = segments ?? new List<ISegment>();

            if (_segments.Any())
            {
                // Both ends are checked because a segment can run with StartDepth greater than
                // EndDepth.
                _boxStart = _segments.Min(x => Math.Min(x.StartDepth, x.EndDepth));
                _boxEnd = _segments.Max(x => Math.Max(x.EndDepth, x.StartDepth));
            }

            return true;
        }

        /// <summary>
        /// Sweeps segments in StartDepth order against a queue of boundaries in From order, cutting
        /// each segment into one coloured piece for each boundary it overlaps. Flipped segments are
        /// normalised to shallow-to-deep for the comparisons, and their Y ends are swapped back
        /// when a piece is built.
        /// </summary>
        private void GetNewBoundarySegments(IEnumerable<ISegment> segmentsState, IEnumerable<CrossReportDisplayItem> boundaries)
        {
            _boundarySegments.Clear();

            if (boundaries == null || !boundaries.Any())
            {
                return;
            }

            if (segmentsState == null || !segmentsState.Any())
            {
                return;
            }

            // Pieces closed inside the inner loop get falling z-indices from 1000; the last piece
            // of each segment keeps the default.
            int zindex = 1000;
            var boundus = new Queue<CrossReportDisplayItem>(boundaries.OrderBy(x => x.From));
            var currentBoundary = boundus.Dequeue();

            foreach (var segment in segmentsState.OrderBy(x => x.StartDepth).ToList())
            {
                if (segment == null)
                    continue;

                bool flip = segment.StartDepth > segment.EndDepth;
                var startDepth = flip ? segment.EndDepth : segment.StartDepth;
                var endDepth = flip ? segment.StartDepth : segment.EndDepth;

                // Skips boundaries ending at or above the segment start; when the queue runs out,
                // the whole build ends.
                while (startDepth >= currentBoundary.To)
                {
                    if (boundus.Count > 0)
                    {
                        currentBoundary = boundus.Dequeue();
                    }
                    else
                    {
                        return;
                    }
                }

                // The segment ends before the current boundary starts, so it gets no piece.
                if (endDepth <= currentBoundary.From || startDepth >= currentBoundary.To)
                {
                    continue;
                }

                SegmentPointInfo p;

                // A piece starts at the boundary top when that top is inside the segment,
                // otherwise at the segment top.
                if (startDepth < currentBoundary.From)
                {
                    p = _depthCalculationService.GetClosestPointInSegment(currentBoundary.From, segment);
                }
                else
                {
                    p = _depthCalculationService.GetClosestPointInSegment(startDepth, segment);
                }

                // Each boundary that ends inside the segment closes a piece and starts the next at
                // the following boundary's From. Example: segment 10–12 with boundaries 10.5–11
                // and 11–13 gives a piece 10.5–11 here, then 11–12 below.
                while (endDepth > currentBoundary.To)
                {
                    var p2 = _depthCalculationService.GetClosestPointInSegment(currentBoundary.To, segment);
                    BoundarySegmentDisplayModel boundarySegment = new BoundarySegmentDisplayModel(currentBoundary.From, currentBoundary.To)
                    {
                        Source = currentBoundary.Source,
                        SourceId = currentBoundary.SourceId,
                        SchemaId = currentBoundary.SchemaId,
                        PercentStartX = segment.PercentStartX,
                        PercentEndX = segment.PercentEndX,
                        PercentStartY = flip ? p2.PercY : p.PercY,
                        PercentEndY = flip ? p.PercY : p2.PercY,
                        BackgroundColour = currentBoundary.BackgroundColour,
                        Pattern = currentBoundary.Pattern,
                        PatternColour = currentBoundary.PatternColour,
                        ZIndex = zindex
                    };
                    zindex--;
                    _boundarySegments.Add(boundarySegment);

                    if (boundus.Count > 0)
                    {
                        currentBoundary = boundus.Dequeue();
                        p = _depthCalculationService.GetClosestPointInSegment(currentBoundary.From, segment);
                    }
                    else
                    {
                        return;
                    }
                }

                // The next boundary begins below this segment, so the remainder gets no piece.
                if (endDepth < currentBoundary.From)
                    continue;

                // The last piece runs from its start point to the segment end.
                var p3 = _depthCalculationService.GetClosestPointInSegment(endDepth, segment);

                // Pieces carry the boundary's full From and To; only their Y positions are clipped
                // to the segment.
                BoundarySegmentDisplayModel boundarySegment2 = new BoundarySegmentDisplayModel(currentBoundary.From, currentBoundary.To)
                {
                    SourceId = currentBoundary.SourceId,
                    SchemaId = currentBoundary.SchemaId,
                    Source = currentBoundary.Source,
                    PercentStartX = segment.PercentStartX,
                    PercentEndX = segment.PercentEndX,
                    PercentStartY = flip ? p3.PercY : p.PercY,
                    PercentEndY = flip ? p.PercY : p3.PercY,
                    BackgroundColour = currentBoundary.BackgroundColour,
                    Pattern = currentBoundary.Pattern,
                    PatternColour = currentBoundary.PatternColour
                };
                _boundarySegments.Add(boundarySegment2);
            }
        }

        public CrossReportDisplayItem BoundaryFromDepthChanging
        {
            // Mirrored from the shared drag state each time GetPreviewLogSegments runs.
            get => _boundaryFromDepthChanging;
            set
            {
                if (Equals(_boundaryFromDepthChanging, value))
                    return;
                _boundaryFromDepthChanging = value;
                RaisePropertyChanged(nameof(BoundaryFromDepthChanging));

            }
        }

        public CrossReportDisplayItem BoundaryToDepthChanging
        {
            get => _boundaryToDepthChanging;
            set
            {
                if (Equals(_boundaryToDepthChanging, value))
                    return;
                _boundaryToDepthChanging = value;
                RaisePropertyChanged(nameof(BoundaryToDepthChanging));

            }
        }

        private CrossReportDisplayItem _boundaryFromDepthChanging;
        private CrossReportDisplayItem _boundaryToDepthChanging;
        private bool _hasHidden;

        public void Moved(Point percentage)
        {
            if (_segments?.Any() == true)
            {
                // A result of -1 means no depth matched the point, and nothing happens.
                var depth = _depthCalculationService.GetClosestDepth(percentage.X, percentage.Y, _segments);

                if (depth != -1)
                {
                    if (IsEditing)
                    {
                        // While editing, the depth snaps first to the nearest visible line within
                        // BoundarySnapDistance, otherwise to a box edge. Example: box starts at
                        // 10, no line near, pointer at 10.015 gives 10.
                        var closest =
                            BoundaryLines.Select(
                                    x => new Tuple<BoundaryLineDisplayModel, double>(x, Math.Abs(x.Depth - depth)))
                                .OrderBy(x => x.Item2).FirstOrDefault();

                        if (closest != null && closest.Item2 < BoundarySnapDistance)
                        {
                            depth = closest.Item1.Depth;
                        }
                        else if (depth - _boxStart < BoundarySnapDistance)
                        {
                            depth = _boxStart;
                        }
                        else if (_boxEnd - depth < BoundarySnapDistance)
                        {
                            depth = _boxEnd;
                        }

                        // Publishes the snapped depth to the shared drag state.
                        TrayBoundarySharedState.UpdateDepth(depth);
                    }

                    if (_provider != null)
                    {
                        // Hover is passed on whether or not editing, using the snapped depth when
                        // editing.
                        _provider.HoverAtDepth(depth);
                    }
                }
            }
        }
        public void Leave()
        {
            if (_segments?.Any() == true)
            {
                if (_provider != null)
                {
                    // InvalidDepth is what tells the provider the pointer left the box.
                    _provider.HoverAtDepth(ServiceConstants.InvalidDepth);
                }
            }
        }

        /// <summary>
        /// Listener of the shared drag state: while a line is moved it shows a line at the moving
        /// depth, while a range is drawn it shows the part of the range inside this box.
        /// </summary>
        private void GetPreviewLogSegments()
        {
            // The preview is reset before the checks, so an ended drag clears it.
            PreviewBoundarySegments.Clear();
            PreviewLine = null;
            IsMoving = TrayBoundarySharedState.IsMoving;
            BoundaryToDepthChanging = TrayBoundarySharedState.BoundaryToDepthChanging;
            BoundaryFromDepthChanging = TrayBoundarySharedState.BoundaryFromDepthChanging;

            if (!TrayBoundarySharedState.HasStarted() || _segments == null || !_segments.Any())
                return;

            if (IsMoving)
            {
                // A null moving depth counts as 0; a depth outside this box shows no line.
                var depth = TrayBoundarySharedState.MovingDepth ?? 0;
                if (depth < _boxStart || depth > _boxEnd)
                    return;

                var p = _depthCalculationService.GetClosestPoint(depth, _segments);
                PreviewLine = new BoundaryLineDisplayModel
                {
                    Depth = depth,
                    PercentStartY = p.PercY,
                    PercentEndY = p.PercY,
                    PercentStartX = p.PercX + p.PercWidth / 2,
                    PercentEndX = p.PercX - p.PercWidth / 2
                };
                return;
            }

            // A drawn range is clipped to each segment. Example: range 10.8–11.5 on segment 11–12
            // covers 11–11.5.
            var from = TrayBoundarySharedState.StartDepth();
            var to = TrayBoundarySharedState.EndDepth();

            foreach (var segment in _segments.OrderBy(x => x.StartDepth))
            {
                bool flip = segment.StartDepth > segment.EndDepth;
                var startDepth = Math.Max(flip ? segment.EndDepth : segment.StartDepth, from);
                var endDepth = Math.Min(flip ? segment.StartDepth : segment.EndDepth, to);

                // Segments the range does not reach are skipped.
                if (endDepth <= startDepth)
                    continue;

                var p = _depthCalculationService.GetClosestPointInSegment(startDepth, segment);
                var p2 = _depthCalculationService.GetClosestPointInSegment(endDepth, segment);
                PreviewBoundarySegments.Add(new BoundarySegmentDisplayModel(from, to)
                {
                    PercentStartX = segment.PercentStartX,
                    PercentEndX = segment.PercentEndX,
                    PercentStartY = flip ? p2.PercY : p.PercY,
                    PercentEndY = flip ? p.PercY : p2.PercY
                });
            }
        }

        public void StartMovingLine(BoundaryLineDisplayModel boundaryLine)
        {
            if (boundaryLine == null)
                return;

            var depth = boundaryLine.Depth;
            // Drag limits span the neighbouring boundaries: the From of the last boundary ending
            // above and the To of the first starting below, in the provider's order, or 0 and
            // Double.MaxValue when there is none.
            var depthAbove = _provider.Boundaries.LastOrDefault(x => x.To < depth)?.To ?? 0;
            var depthBelow = _provider.Boundaries.FirstOrDefault(x => x.From > depth)?.From ?? Double.MaxValue;

            var boundaryAbove = _provider.Boundaries.LastOrDefault(x => x.To < depth);
            var boundaryBelow = _provider.Boundaries.FirstOrDefault(x => x.From > depth);

            depthAbove = boundaryAbove?.From ?? depthAbove;
            depthBelow = boundaryBelow?.To ?? depthBelow;

            // The line is hidden during the drag and added back only when the move fails; on
            // success the next redraw rebuilds the lines.
            BoundaryLines.Remove(boundaryLine);

            TrayBoundarySharedState.StartMoving(boundaryLine.Depth, depthAbove, depthBelow, boundaryAbove, boundaryBelow, (success) =>
            {
                if (!success)
                {
                    BoundaryLines.Add(boundaryLine);
                }
            });
        }
    }
}
