/*
 * Presents a borehole's cross-report zones as a depth track, and lets the user draw new zones or
 * preview boundary moves. Store updates come through Update, which builds a boundary data provider
 * from the project, borehole and workspace config. It then reloads Zones from the provider's
 * boundaries in From order and turns each into fractions of the visible depth window. Drawing is
 * shared with TrayBoundarySharedState: HandleDepthSelection starts and completes a range, the
 * listener GetPreviewLogSegments shows it as a preview zone, and ZoneDefinitionDone hands it to
 * the provider. ChangeDepthLimits must give a positive maximum before any zone gets percentages,
 * and ChangeVisibleDepth recomputes them when the window moves.
 */
using Mitatix.App.Common.Components.BoundaryData;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using System.Collections.ObjectModel;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;


namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport
{
    public partial class CrossReportViewModel : Redux.MvxComponent<AppState>, IBoreholeDepthItem
    {
        /// <summary>
        /// Zones shown in the track. After a reload they are in From order, but the preview item
        /// and split halves are appended at the end while drawing.
        /// </summary>
        private ObservableCollection<CrossReportDisplayItem> _zones;
        /// <summary>
        /// Visible window set by ChangeVisibleDepth; every start and end percentage is relative to
        /// it.
        /// </summary>
        private double _visibleStartDepth;
        private double _visibleEndDepth;
        /// <summary>
        /// Hard limits set by ChangeDepthLimits. Drawn ranges are clamped to them, and while
        /// _maxDepth is zero or less no percentages are computed.
        /// </summary>
        private double _minDepth;
        private double _maxDepth;
        private string _projectId;
        private string _boreholeId;
        private BoundaryViewConfig _config;
        /// <summary>
        /// New value each time a provider is built; Update passes it to DidChange together with the
        /// provider's ChangedDate.
        /// </summary>
        private string _providerRandomId;
        private string _title;
        private int _titleWidth;
        private double _endDepth;
        private double _startDepth;
        private bool _isAnnotating;
        private double _hoverDepth;
        private CrossReportDisplayItem _itemBeingDefined;
        /// <summary>
        /// Depth where the current drawing started, or null when nothing is being drawn. Its setter
        /// splits and restores zones.
        /// </summary>
        private double? _startZoneDepth;
        /// <summary>
        /// The zone that held the start depth and was taken out of Zones. The two partial fields
        /// below hold its halves until StartZoneDepth is cleared.
        /// </summary>
        private CrossReportDisplayItem _existingZoneBeingModified;
        private CrossReportDisplayItem _partialZoneAboveNewItem;
        private CrossReportDisplayItem _partialZoneBelowNewItem;
        /// <summary>
        /// Set while the provider creates a zone; HandleDepthSelection ignores input until the
        /// provider's callback clears it.
        /// </summary>
        private bool _isSaving;
        private readonly IBoundaryDataProviderFactory _providerFactory;
        private IBoundaryDataProvider _provider;
        private bool _hideView;
        private Action _dataLoaded;
        private bool _isMovingBoundary;
        /// <summary>
        /// Limits and neighbours of the boundary being dragged, set by the StartMoving methods.
        /// </summary>
        private ZoneBoundary _zoneBoundaryBeingMoved;

        /// <summary>
        /// Set to the instance that last resumed, and cleared only when that same instance closes.
        /// </summary>
        public static CrossReportViewModel EditableInstance
        {
            get; private set;
        }

        private string ProjectId
        {
            get { return _projectId; }
            set
            {
                if (_projectId == value)
                    return;
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
                // Any change to project, borehole or config rebuilds the provider.
                InitializeProvider();
            }
        }

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (_boreholeId == value)
                    return;
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
                InitializeProvider();
            }
        }

        private BoundaryViewConfig Config 
        {
            get { return _config; }
            set
            {
                if (_config == value)
                    return;
                _config = value;
                RaisePropertyChanged(() => Config);
                InitializeProvider();
            }
        }

        /// <summary>
        /// Drops the current provider and clears the track, then builds a new one only when config,
        /// borehole and project are all set. With any of them missing there is no provider, and
        /// Update returns before touching zones.
        /// </summary>
        private void InitializeProvider()
        {
            if(_provider != null)
            {
                _provider = null;
                Clear();
            }
            if (Config == null || string.IsNullOrWhiteSpace(BoreholeId) || string.IsNullOrWhiteSpace(ProjectId))
                return;

            _providerRandomId = Guid.NewGuid().ToString();
            _provider = _providerFactory.GetProvider(Config, ProjectId, BoreholeId);
            if(_provider != null)
            {
                // Lets the provider open dialogs through this view model.
                _provider.ShowDialogAction = x => ShowDialog(x);
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            private set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
				RaisePropertyChanged(() => Title);
            }
        }

        public int TitleWidth
        {
            get
            {
                return _titleWidth;
            }
            private set
            {
                if (_titleWidth == value)
                    return;

                _titleWidth = value;
                RaisePropertyChanged(() => TitleWidth);
            }
        }

        public double EndDepth
        {
            get
            {
                return _endDepth;
            }
            private set
            {
                if (_endDepth == value)
                    return;

                _endDepth = value;
                RaisePropertyChanged(() => EndDepth);
            }
        }

        public double StartDepth
        {
            get
            {
                return _startDepth;
            }
            private set
            {
                if (_startDepth == value)
                    return;

                _startDepth = value;
                RaisePropertyChanged(() => StartDepth);
            }
        }

        public bool IsAnnotating
        {
            get
            {
                return _isAnnotating;
            }
            private set
            {
                if (_isAnnotating == value)
                    return;

                _isAnnotating = value;
                RaisePropertyChanged(() => IsAnnotating);
            }
        }

        public ObservableCollection<CrossReportDisplayItem> Zones
        {
            get { return _zones; }
            private set
            {
                if (Equals(_zones, value))
                    return;

                _zones = value;
                RaisePropertyChanged(() => Zones);
            }
        }

        public double VisibleStartDepth
        {
            get
            {
                return _visibleStartDepth;
            }
        }

        public double VisibleEndDepth
        {
            get
            {
                return _visibleEndDepth;
            }
        }
        /// <summary>
        /// While a zone is being drawn, the hovered depth (not -1) moves its free end.
        /// </summary>
        public double HoverDepth
        {
            get
            {
                return _hoverDepth;
            }
            set
            {
                if (_hoverDepth == value)
                    return;

                _hoverDepth = value;
                // -1 means no hover. While a range is drawn, the hovered depth is limited like a
                // selection and becomes the free end in the shared state.
                if (_hoverDepth != -1 && ItemBeingDefined != null)
                {
                    TrayBoundarySharedState.UpdateDepth(ClosestAvailableDepth(_hoverDepth));
                }
                RaisePropertyChanged(() => HoverDepth);
            }
        }

        public CrossReportDisplayItem ItemBeingDefined
        {
            get { return _itemBeingDefined; }
            private set
            {
                if (Equals(_itemBeingDefined, value))
                    return;

                _itemBeingDefined = value;
                RaisePropertyChanged(() => ItemBeingDefined);
            }
        }

        public double? StartZoneDepth
        {
            get { return _startZoneDepth; }
            set
            {
                // Nullable equality also treats null against null as equal, so clearing twice does
                // nothing.
                if (_startZoneDepth == value)
                    return;

                _startZoneDepth = value;
                RaisePropertyChanged(() => StartZoneDepth);
                // Clearing the start ends a drawing: the split zone goes back and its preview
                // halves are removed.
                if(!_startZoneDepth.HasValue)
                {
                    if(ExistingZoneBeingModified != null)
                    {
                        // The insert index is the number of other zones, halves not counted, that
                        // start above the original. Example: with 0–10 and 30–40 left and 10–30
                        // restored, the count is 1. The halves are still in Zones at this point,
                        // so they must be skipped.
                        Zones.Insert(Zones.Count(x => x != _partialZoneAboveNewItem && x != _partialZoneBelowNewItem && x.From < ExistingZoneBeingModified.From), ExistingZoneBeingModified);
                        ExistingZoneBeingModified = null;
                        Zones.Remove(_partialZoneAboveNewItem);
                        _partialZoneAboveNewItem = null;
                        Zones.Remove(_partialZoneBelowNewItem);
                        _partialZoneBelowNewItem = null;
                    }
                }
                else
                {
                    // Only a zone that strictly contains the start is split. A start on a zone
                    // edge, as snapping gives, or in a gap splits nothing. Example: zone 10–30
                    // with start 18 gives halves 10–18 and 18–30.
                    ExistingZoneBeingModified = Zones.FirstOrDefault(x => x.From < _startZoneDepth  && x.To > _startZoneDepth);
                    if(ExistingZoneBeingModified != null)
                    {
                        _partialZoneAboveNewItem = new CrossReportDisplayItem(ExistingZoneBeingModified.From, StartZoneDepth.Value)
                        {
                            Source = ExistingZoneBeingModified.Source,
                            SourceId = ExistingZoneBeingModified.SourceId,
                            SchemaId = ExistingZoneBeingModified.SchemaId,
                            BackgroundColour = ExistingZoneBeingModified.BackgroundColour,
                            Pattern = ExistingZoneBeingModified.Pattern,
                            PatternColour = ExistingZoneBeingModified.PatternColour,
                            Title = ExistingZoneBeingModified.Title,
                            ShortCode = ExistingZoneBeingModified.ShortCode
                        };
                        // UpdateDepthPercentages prefers TempFrom and TempTo over From and To.
                        _partialZoneAboveNewItem.TempTo = StartZoneDepth.Value;
                        UpdateDepthPercentages(_partialZoneAboveNewItem);
                        Zones.Add(_partialZoneAboveNewItem);

                        _partialZoneBelowNewItem = new CrossReportDisplayItem(StartZoneDepth.Value, ExistingZoneBeingModified.To)
                        {
                            Source = ExistingZoneBeingModified.Source,
                            SourceId = ExistingZoneBeingModified.SourceId,
                            SchemaId = ExistingZoneBeingModified.SchemaId,
                            BackgroundColour = ExistingZoneBeingModified.BackgroundColour,
                            Pattern = ExistingZoneBeingModified.Pattern,
                            PatternColour = ExistingZoneBeingModified.PatternColour,
                            Title = ExistingZoneBeingModified.Title,
                            ShortCode = ExistingZoneBeingModified.ShortCode
                        };
                        _partialZoneBelowNewItem.TempFrom = StartZoneDepth.Value;
                        UpdateDepthPercentages(_partialZoneBelowNewItem);
                        Zones.Add(_partialZoneBelowNewItem);
                        // With the original out of Zones and its halves skipped by
                        // ClosestAvailableDepth, the split zone does not limit the drawn range.
                        Zones.Remove(ExistingZoneBeingModified);
                    }
                }
            }
        }
        private CrossReportDisplayItem ExistingZoneBeingModified
        {
            get { return _existingZoneBeingModified; }
            set
            {
                if (Equals(_existingZoneBeingModified, value))
                    return;

                _existingZoneBeingModified = value;
                RaisePropertyChanged(() => ExistingZoneBeingModified);
            }
        }


        private void ShowProperties(CrossReportDisplayItem zone)
        {
            _provider.ShowProperties(zone);
        }
        /// <summary>
        /// For each zone, takes whichever of From or To is nearer to depth, with ties going to To.
        /// It returns the nearest of these edges when it lies within 0.5% of the visible range, and
        /// otherwise returns depth unchanged, as it does with no zones. Example: visible 0–200
        /// gives a hit area of 1.0, so 49.4 next to a zone starting at 50 snaps to 50, while 48.5
        /// stays.
        /// </summary>
        private double SnapToClosestZone(double depth)
        {
            var zonesInOrder = Zones.Select(x => {
                var diffFrom = Math.Abs(x.From - depth); var diffTo = Math.Abs(x.To - depth); bool isFrom = diffFrom < diffTo;
                return new Tuple<CrossReportDisplayItem, double, bool>(x, isFrom ? diffFrom: diffTo, isFrom);
            }).OrderBy(x => x.Item2).FirstOrDefault();
            var hitAreaSize = (VisibleEndDepth - VisibleStartDepth) * 0.005;
            if(zonesInOrder != null && zonesInOrder.Item2 < hitAreaSize)
            {
                if(!zonesInOrder.Item3)
                    return zonesInOrder.Item1.To;
                return zonesInOrder.Item1.From;
            }
            return depth;
        }
        /// <summary>
        /// Turns a candidate end depth into one the drawn range may use. It clamps to the depth
        /// limits, snaps, then stops at the nearest zone on the side being drawn toward. Example:
        /// start 10, zone 20–30 and depth 25 give min(20, 25) = 20. With no item being drawn it
        /// acts as GetStartDepth.
        /// </summary>
        private double ClosestAvailableDepth(double depth)
        {
            if(ItemBeingDefined == null)
                return GetStartDepth(depth);

            if(depth < _minDepth)
                depth = _minDepth;
            if(depth > _maxDepth)
                depth = _maxDepth;
            // Try to snap
            depth = SnapToClosestZone(depth);

            // A null StartZoneDepth makes this false. That case takes the second branch, where no
            // zone matches and only _minDepth bounds the result.
            if(depth > StartZoneDepth)
            {
                // The first zone starting at or below the start caps a downward drag at its From.
                var nextZone = Zones.OrderBy(x => x.From).FirstOrDefault(x => x != ItemBeingDefined && x != _partialZoneAboveNewItem && x != _partialZoneBelowNewItem && x.From >= StartZoneDepth);
                if(nextZone != null)
                {
                    return Math.Min(nextZone.From, depth);
                }
                else
                {
                    return Math.Min(_maxDepth, depth);
                }
            }
            else
            {
                // The deepest-starting zone that ends at or above the start caps an upward drag at
                // its To.
                var nextZone = Zones.OrderByDescending(x => x.From).FirstOrDefault(x => x != ItemBeingDefined && x != _partialZoneAboveNewItem && x != _partialZoneBelowNewItem && x.To <= StartZoneDepth);
                if(nextZone != null)
                {
                    return Math.Max(nextZone.To, depth);
                }
                else
                {
                    return Math.Max(_minDepth, depth);
                }
            }
        }


        private double GetStartDepth(double clickDepth)
        {
            return SnapToClosestZone(clickDepth);
        }

        public CrossReportViewModel(IStore<AppState> store, IBoundaryDataProviderFactory factory)
            : base(store)
        {
            _zones = new ObservableCollection<CrossReportDisplayItem>();
            _providerFactory = factory;
        }

        public override void OnPause()
        {
            base.OnPause();
			// Weird Android garbage collection around dialogs - keep this alive if not tied to the View
			TrayBoundarySharedState.StopListen(GetPreviewLogSegments);
        }

        public override void OnResume()
        {
            base.OnResume();
			if(EditableInstance != this)
				EditableInstance = this;
            TrayBoundarySharedState.Listen(GetPreviewLogSegments);
        }
        
        public override void OnClose()
        {
            base.OnClose();
			if (EditableInstance == this)
				EditableInstance = null;
        }
        

		/// <summary>
		/// Empties the track, leaves annotation mode and cancels any drawing in the shared state.
		/// </summary>
		private void Clear()
		{
			Zones.Clear();
			IsAnnotating = false;
			StopInProgressAnnotating();
			TitleWidth = 0;
			Title = null;
		}

		private void StopInProgressAnnotating()
		{
			TrayBoundarySharedState.Cancel();
		}

        /// <summary>
        /// Nothing happens until BoreholeId is set from outside. The project id and workspace
        /// config then come from the state, and their setters may rebuild the provider before the
        /// checks below.
        /// </summary>
        protected override void Update(AppState state)
        {
			if (BoreholeId == null)
				return;

			ProjectId = state.NavigationState.ProjectId;

			if (ProjectId == null)
				return;

			var project = state.GetProject(state.NavigationState.ProjectId);
			Config = project?.SelectedWorkspace?.CrossReport;

			if (_provider == null)
				return;

            _provider.Refresh();

            if (!_provider.HasData)
                return;

            // Keeps annotation mode in step with the provider's editing flag and marks every shown
            // zone editable or not. Leaving the mode cancels any drawing.
            if(_provider.IsEditing != IsAnnotating)
            {
                IsAnnotating = !IsAnnotating;
                foreach (var zone in Zones)
                {
                    zone.IsEditable = IsAnnotating;
                }
                if(!IsAnnotating)
                {
                    StopInProgressAnnotating();
                }
            }
            

            // Reload path: any drawing is cancelled, then zones are rebuilt from the provider's
            // boundaries in From order, each wired to open its properties.
            if(DidChange(_provider.ChangedDate, _providerRandomId))
            {
                StopInProgressAnnotating();
				// Computed before Zones is cleared, so it is true only when the track was empty
				// and the provider now has boundaries.
				HideView = Zones.Count == 0 && _provider.Boundaries.Count() > 0;
                Title = _provider.Title;
                TitleWidth = 24;
                Zones.Clear();
                foreach (var item in _provider.Boundaries.OrderBy(x => x.From))
                {
                    item.IsEditable = IsAnnotating;
                    item.ViewPropertiesAction = (zone) => ShowProperties(zone);
                    UpdateDepthPercentages(item);
                    Zones.Add(item);
                }
				if(HideView)
				{
					// After 800 ms the view is shown again on the main thread and DataLoaded is
					// called.
					Task.Delay(800).ContinueWith(t => {
						Dispatcher.RequestMainThreadAction(() => {
							HideView = false;
							DataLoaded?.Invoke();
						});
					});

				}

            }
        }

        public bool HideView
		{
			get { return _hideView; }
			set {
				if (_hideView == value)
					return;

				_hideView = value;
				RaisePropertyChanged(() => HideView);
			}
		}

		public Action DataLoaded
		{
			get { return _dataLoaded; }
			set {
				if (Equals(_dataLoaded, value))
					return;

				_dataLoaded = value;
				RaisePropertyChanged(() => DataLoaded);
			}

		}

        public void ChangeDepthLimits(double min, double max)
        {
            _maxDepth = max;
            _minDepth = min;
        }

        public void ChangeVisibleDepth(double start, double end)
        {
            _visibleStartDepth = start;
            _visibleEndDepth = end;
            UpdateZoneDepths();
        }

        /// <summary>
        /// Maps a depth to its fraction of the visible window: with 100–300 visible, 150 gives
        /// 0.25. Depths outside the window give values below 0 or above 1. A window of zero height
        /// divides by zero, which for doubles gives infinity or NaN instead of throwing.
        /// </summary>
        private double GetDepthPercentage(double depth)
        {
            var totalDepth = _visibleEndDepth - _visibleStartDepth;
            return (depth - _visibleStartDepth) / totalDepth;
        }

        private void UpdateDepthPercentages(CrossReportDisplayItem display)
        {
            // Until a positive maximum depth is set, items keep whatever percentages they had.
            if (_maxDepth <= 0)
                return;
            display.StartPercentage = GetDepthPercentage(display.TempFrom.HasValue ? display.TempFrom.Value: display.From);
            display.EndPercentage = GetDepthPercentage(display.TempTo.HasValue ? display.TempTo.Value : display.To);
        }

        private void UpdateZoneDepths()
        {
            foreach (var zone in Zones)
            {
                UpdateDepthPercentages(zone);
            }
        }

        public void Cancel()
        {
            StopInProgressAnnotating();
        }

        /// <summary>
        /// While annotating, the first selected depth starts a new zone (snapped to a nearby zone
        /// edge) and the next one ends it, limited to the free space next to the start; the
        /// provider then creates the zone. Returns false when the selection is not used here.
        /// </summary>
        public bool HandleDepthSelection(double selectedDepth)
        {
            // Input is ignored while not annotating, without a provider, while a zone is saving,
            // or while the shared state is moving a boundary.
            if (!IsAnnotating || _provider == null || _isSaving || TrayBoundarySharedState.IsMoving)
                return false;

            // A second selection counts as the end only once the listener has created the preview
            // item.
            if (ItemBeingDefined == null)
            {
                // Setting StartZoneDepth splits any zone holding the snapped start before drawing
                // begins; ZoneDefinitionDone is registered as the end callback.
                StartZoneDepth = GetStartDepth(selectedDepth);
                TrayBoundarySharedState.Start(StartZoneDepth.Value, _minDepth, _maxDepth, ZoneDefinitionDone);
            }
            else
            {
                // The end is limited by ClosestAvailableDepth before the drawing is completed.
                TrayBoundarySharedState.UpdateDepth(ClosestAvailableDepth(selectedDepth));
                TrayBoundarySharedState.Complete();
            }

            return true;
        }

        /// <summary>
        /// Runs when the shared drawing state stops; a completed range of non-zero length is
        /// handed to the provider, and any zone split for the preview is put back.
        /// </summary>
        private void ZoneDefinitionDone(bool completed)
        {
            var zone = ItemBeingDefined;
            if (completed && zone != null && _provider != null)
            {
                // The preview's Temp values hold the drawn range. A range whose end is not below
                // its start, such as two clicks at one depth, is not saved.
                var from = zone.TempFrom ?? zone.From;
                var to = zone.TempTo ?? zone.To;
                if (to > from)
                {
                    _isSaving = true;
                    _provider.CreateZone(from, to, created => _isSaving = false);
                }
            }

            // Runs whether or not the drawing completed, putting back any split zone.
            StartZoneDepth = null;
        }

        /// <summary>
        /// Listener of the shared drawing state: shows the range being drawn as a zone, and drops
        /// it when drawing stops. Boundary moves are shown by the tray, not here.
        /// </summary>
        private void GetPreviewLogSegments()
        {
            if (!TrayBoundarySharedState.HasStarted() || TrayBoundarySharedState.IsMoving)
            {
                // When drawing has stopped or a boundary is moving, the preview item is taken out
                // of the track.
                if (ItemBeingDefined != null)
                {
                    Zones.Remove(ItemBeingDefined);
                    ItemBeingDefined = null;
                }
                return;
            }

            var from = TrayBoundarySharedState.StartDepth();
            var to = TrayBoundarySharedState.EndDepth();
            if (ItemBeingDefined == null)
            {
                // Created once per drawing and appended to Zones; later calls only update its Temp
                // range.
                ItemBeingDefined = new CrossReportDisplayItem(from, to);
                Zones.Add(ItemBeingDefined);
            }

            ItemBeingDefined.TempFrom = from;
            ItemBeingDefined.TempTo = to;
            UpdateDepthPercentages(ItemBeingDefined);
        }

        /// <summary>
        /// Limits a dragged boundary may take and the zones on either side of it; either zone may
        /// be null.
        /// </summary>
        private class ZoneBoundary
        {
            public double MinDepth { get; set; }
            public double MaxDepth { get; set; }
            public CrossReportDisplayItem ZoneAbove { get; set;}
            public CrossReportDisplayItem ZoneBelow { get; set;}
        }

        public bool IsMovingBoundary
        {
            get
            {
                return _isMovingBoundary;
            }
            private set
            {
                if (_isMovingBoundary == value)
                    return;

                _isMovingBoundary = value;
                RaisePropertyChanged(() => IsMovingBoundary);
            }
        }

        public void StartMovingTopOfZone(CrossReportDisplayItem zone)
        {
            if (zone == null)
                return;
            // The zone above is the nearest zone whose From is above this zone's From; the lower
            // limit is that zone's From, so the boundary may be dragged up to the top of that zone.
            var zoneAbove = Zones.OrderByDescending(x => x.From).FirstOrDefault(x => x.From < zone.From);
            // MaxDepth is this zone's To, and with no zone above, MinDepth falls back to
            // _minDepth. Example: with zones 0–10 and 10–20, moving the top of 10–20 gives limits
            // 0 and 20.
            _zoneBoundaryBeingMoved = new ZoneBoundary
            {
                MaxDepth = zone.To,
                MinDepth = zoneAbove == null ? Zones.OrderByDescending(x => x.From).FirstOrDefault(x => x.From < zone.From)?.To ?? _minDepth : zoneAbove.From,
                ZoneAbove = zoneAbove,
                ZoneBelow = zone
            };
            IsMovingBoundary = true;
        }

        public void StartMovingBottomOfZone(CrossReportDisplayItem zone)
        {
            if (zone == null)
                return;
            // Takes the first zone in collection order that starts below this one, which after a
            // reload is the next zone by From.
            var zoneBelow = Zones.FirstOrDefault(x => x.From > zone.From);
            // MinDepth is this zone's From. MaxDepth is the zone below's To, or _maxDepth when
            // there is none. Example: with zones 0–10 and 10–20, moving the bottom of 0–10 gives
            // limits 0 and 20.
            _zoneBoundaryBeingMoved = new ZoneBoundary
            {
                MaxDepth = zoneBelow == null ? Zones.OrderBy(x => x.From).FirstOrDefault(x => x.From > zone.From)?.From ?? _maxDepth: zoneBelow.To,
                MinDepth = zone.From,
                ZoneAbove = zone,
                ZoneBelow = zoneBelow
            };
            IsMovingBoundary = true;
        }
        /// <summary>
        /// Clamps depth to the stored limits and shows the move only through TempTo of the zone
        /// above and TempFrom of the zone below; From and To stay unchanged. A zone that would turn
        /// negative is held at zero height instead. Example: moving the top of 10–20 to 15 with
        /// 0–10 above shows 0–15 and 15–20.
        /// </summary>
        public void PreviewBoundaryMove(double depth)
        {
            // Returns until a StartMoving method has set the boundary.
            if (_zoneBoundaryBeingMoved == null)
                return;
            if (depth < _zoneBoundaryBeingMoved.MinDepth)
                depth = _zoneBoundaryBeingMoved.MinDepth;
            if (depth > _zoneBoundaryBeingMoved.MaxDepth)
                depth = _zoneBoundaryBeingMoved.MaxDepth;
            if (_zoneBoundaryBeingMoved.ZoneAbove != null)
            {
                if(_zoneBoundaryBeingMoved.ZoneAbove.From <= depth)
                {
                    _zoneBoundaryBeingMoved.ZoneAbove.TempTo = depth; 
                }
                else
                {
                    _zoneBoundaryBeingMoved.ZoneAbove.TempTo = _zoneBoundaryBeingMoved.ZoneAbove.From;
                }
                UpdateDepthPercentages(_zoneBoundaryBeingMoved.ZoneAbove);
            }
            if (_zoneBoundaryBeingMoved.ZoneBelow != null)
            {
                if(_zoneBoundaryBeingMoved.ZoneBelow.To >= depth)
                {
                    _zoneBoundaryBeingMoved.ZoneBelow.TempFrom = depth;
                }
                else
                {
                    _zoneBoundaryBeingMoved.ZoneBelow.TempFrom = _zoneBoundaryBeingMoved.ZoneBelow.To;                    
                }
                UpdateDepthPercentages(_zoneBoundaryBeingMoved.ZoneBelow);
            }
        }
    }
}
