/*
 * Presents the segments of one core box as bindable view models for depth editing, driven by
 * updates from the app store. Each store update goes through Update, which captures the project
 * and borehole once and reads the box state. When the editable segment list's timestamp changes,
 * it reconciles the Segments collection against that list, filtered by FilterSensors. When only
 * the selection changes, it restyles the existing items and places the selected depth point
 * instead. User actions map a Segment back to its original editable segment and dispatch a
 * message, so BoxId and the fetched segments must be in place before they are called.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentsViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Bindable wrapper around one IEditableSegment; geometry, depths, name and error flags are
        /// read through from the wrapped segment on every get, while stroke, rotation, box id and
        /// the hover and depth points are held here.
        /// </summary>
        public class Segment : MvxViewModel
        {
            /// <summary>
            /// Depth readout that follows the pointer while it is over the segment; it is only
            /// meaningful while the owning Segment's HasHoverDepthPoint is true.
            /// </summary>
            public class SegmentHoverDepthPoint : MvvmCross.Core.ViewModels.MvxViewModel
            {
                /// <summary>
                /// ClearSegmentHoverDepth restores these same starting values, -1000 for both
                /// coordinates and -1 for depth, so a cleared point looks the same as a point that
                /// was never shown.
                /// </summary>
                private double _xPercnt = -1000.0;
                public double XPercent
                {
                    get => _xPercnt;
                    set
                    {
                        if(_xPercnt == value) { return; }
                        _xPercnt = value;
                        RaisePropertyChanged(() => XPercent);
                    }
                }
                private double _yPercent = -1000.0;
                public double YPercent
                {
                    get => _yPercent;
                    set
                    {
                        if (_yPercent == value) { return; }
                        _yPercent = value;
                        RaisePropertyChanged(() => YPercent);
                    }
                }
                private double _depth = -1.0;
                public double Depth
                {
                    get => _depth;
                    set
                    {
                        if (_depth == value) { return; }
                        _depth = value;
                        RaisePropertyChanged(() => Depth);
                    }
                }
            }
            /// <summary>
            /// Marker for the selected depth point of a segment; ShowDepthPoint fills only the
            /// position and depth value, so the colour, id, sensor and edit members keep their
            /// defaults unless set elsewhere.
            /// </summary>
            public class SegmentDepthPoint : MvxViewModel, IDepthPoint
            {
                private double _depthPointPercX;
                public double DepthPointPercX
                {
                    get => _depthPointPercX;
                    set
                    {
                        if (_depthPointPercX == value) { return; }
                        _depthPointPercX = value;
                        RaisePropertyChanged(() => DepthPointPercX);
                    }
                }
                private double _depthPointPercY;
                public double DepthPointPercY
                {
                    get => _depthPointPercY;
                    set
                    {
                        if (_depthPointPercY == value) { return; }
                        _depthPointPercY = value;
                        RaisePropertyChanged(() => DepthPointPercY);
                    }
                }
                private double _depthValue;
                public double DepthValue
                {
                    get => _depthValue;
                    set
                    {
                        if (_depthValue == value) { return; }
                        _depthValue = value;
                        RaisePropertyChanged(() => DepthValue);
                    }
                }
                private bool _canEdit = true;
                public bool CanEdit
                {
                    get => _canEdit;
                    set
                    {
                        if (_canEdit == value) { return; }
                        _canEdit = value;
                        RaisePropertyChanged(() => CanEdit);
                    }
                }
                private int _r;
                public int R
                {
                    get => _r;
                    set
                    {
                        if (_r == value) { return; }
                        _r = value;
                        RaisePropertyChanged(() => R);
                    }
                }
                private int _g;
                public int G
                {
                    get => _g;
                    set
                    {
                        if (_g == value) { return; }
                        _g = value;
                        RaisePropertyChanged(() => G);
                    }
                }
                private int _b;
                public int B
                {
                    get => _b;
                    set
                    {
                        if (_b == value) { return; }
                        _b = value;
                        RaisePropertyChanged(() => B);
                    }
                }
                private string _depthPointId;
                public string DepthPointId
                {
                    get => _depthPointId;
                    set
                    {
                        // Ordinal comparison, so ids that differ only by case or culture rules
                        // still count as a change and raise a notification.
                        if (string.Equals(_depthPointId, value, StringComparison.Ordinal)) { return; }
                        _depthPointId = value;
                        RaisePropertyChanged(() => DepthPointId);
                    }
                }
                IReadOnlyList<Sensor> _sensors;
                public IReadOnlyList<Sensor> Sensors
                {
                    get => _sensors;
                    set
                    {
                        // object.Equals compares the list instances unless the list type overrides
                        // Equals, so assigning a new list with the same contents can still raise a
                        // notification.
                        if (object.Equals(_sensors, value)) { return; }
                        _sensors = value;
                        RaisePropertyChanged(() => Sensors);
                    }
                }
            }

            /// <summary>
            /// Lets callers check which store object this view model currently wraps.
            /// </summary>
            public IEditableSegment Origin => _segment;

            private readonly IEditableSegment _segment;
            public SegmentHoverDepthPoint HoverDepthPoint { get; } = new SegmentHoverDepthPoint();
            /// <summary>
            /// The segment is kept by reference; UpdateOrigin relies on that reference to decide
            /// whether this view model can be reused.
            /// </summary>
            public Segment(IEditableSegment segment, string boxId)
            {
                _segment = segment;
                BoxId = boxId;
            }
            public string Id => _segment._id;

            /// <summary>
            /// Left and Top are the centre of the segment, not its corner: a segment from 10 to 30
            /// percent across has Width 20 and Left 20.
            /// </summary>
            public double Left => _segment.PercentStartX + Width / 2;

            public double Top => _segment.PercentStartY + Height / 2;

            /// <summary>
            /// Width and Height are in the same percent units as the segment bounds and become
            /// negative if an end lies before its start.
            /// </summary>
            public double Width => _segment.PercentEndX - _segment.PercentStartX;

            public double Height => _segment.PercentEndY - _segment.PercentStartY;

            public IHaveColour Colour => _segment.Colour;
            public double StartDepth => _segment.StartDepth;
            public double EndDepth => _segment.EndDepth;
            private string _boxId;
            public string BoxId
            {
                get => _boxId;
                set
                {
                    if (string.Equals(_boxId, value, StringComparison.Ordinal)) { return; }
                    _boxId = value;
                    RaisePropertyChanged(() => BoxId);
                }
            }
            private double _rotation;
            public double Rotation
            {
                get => _rotation;
                set
                {
                    if (_rotation == value) { return; }
                    _rotation = value;
                    RaisePropertyChanged(() => Rotation);
                }
            }
            public string Name => _segment.Name;
            private string _stroke;
            public string Stroke
            {
                get => _stroke;
                set
                {
                    if (string.Equals(_stroke, value, StringComparison.Ordinal)) { return; }
                    _stroke = value;
                    RaisePropertyChanged(() => Stroke);
                }
            }
            private int _strokeThickness;
            public int StrokeThickness
            {
                get => _strokeThickness;
                set
                {
                    if (_strokeThickness == value) { return; }
                    _strokeThickness = value;
                    RaisePropertyChanged(() => StrokeThickness);
                }
            }
            public bool IsCore => !_segment.IsExcluded;
            /// <summary>
            /// Both error flags only test whether the segment's Errors map has the key, whatever
            /// value is stored under it.
            /// </summary>
            public bool HasDepthsThatOverlap => _segment.Errors.ContainsKey(SegmentError.DepthOverlap);
            public bool IsEncapsulated => _segment.Errors.ContainsKey(SegmentError.Encapsulated);
            private SegmentDepthPoint _depthPoint;
            public SegmentDepthPoint DepthPoint
            {
                get => _depthPoint;
                set
                {
                    if (object.Equals(_depthPoint, value)) { return; }
                    _depthPoint = value;
                    // HasDepthPoint is derived from DepthPoint, so it has to be notified here as
                    // well or bound views would not refresh it.
                    RaisePropertyChanged(() => HasDepthPoint);
                    RaisePropertyChanged(() => DepthPoint);
                }
            }
            public bool HasDepthPoint => DepthPoint != null;
            private bool _hasHoverDepthPoint = false;
            public bool HasHoverDepthPoint
            {
                get => _hasHoverDepthPoint;
                set
                {
                    if (_hasHoverDepthPoint == value) { return; }
                    _hasHoverDepthPoint = value;
                    RaisePropertyChanged(()=> HasHoverDepthPoint);
                }
            }
            /// <summary>
            /// Interpolates the depth linearly between StartDepth and EndDepth, with yPercent used
            /// directly as the fraction of the segment's height.
            /// </summary>
            public void ShowSegmentHoverDepth(double xPercent, double yPercent)
            {
                // For example, StartDepth 100, EndDepth 102 and yPercent 0.25 give 100 + 2 × 0.25
                // = 100.5; the value is then rounded to two decimals for display.
                var depth = _segment.StartDepth + (_segment.EndDepth - _segment.StartDepth) * yPercent;

                HoverDepthPoint.Depth = Math.Round(depth, 2);
                HoverDepthPoint.XPercent = xPercent;
                HoverDepthPoint.YPercent = yPercent;

                // The flag is raised last so the readout only becomes visible once depth and
                // position already hold the new values.
                HasHoverDepthPoint = true;
            }
            public void ClearSegmentHoverDepth()
            {
                // The point is hidden first and then reset to its starting values, so views never
                // show the sentinel numbers while it is visible.
                HasHoverDepthPoint = false;

                HoverDepthPoint.Depth = -1;
                HoverDepthPoint.XPercent = -1000;
                HoverDepthPoint.YPercent = -1000;
            }

            /// <summary>
            /// Returns true when the given segment is the same instance this view model wraps and
            /// refreshes its bindings. It returns false for any other instance, which tells
            /// ShowSegmentsIfRequired to build a replacement view model.
            /// </summary>
            public bool UpdateOrigin(IEditableSegment segment)
            {
                if (ReferenceEquals(_segment, segment))
                {
                    // If the original segment has had its requires render flag set WHILST this view model still has a reference to the original segment
                    // THEN fire a full property changed notification
                    if (_segment.RequiresRender)
                    {
                        // The flag is cleared before notifying, so the same request for a full
                        // redraw is handled only once.
                        _segment.RequiresRender = false;
                        RaiseAllPropertiesChanged();
                    }
                    else
                    {
                        // Without a render request only the values that can change on a reused
                        // segment are refreshed: colour, name and the two error flags.
                        RaisePropertyChanged(() => Colour);
                        RaisePropertyChanged(() => Name);
                        RaisePropertyChanged(() => HasDepthsThatOverlap);
                        RaisePropertyChanged(() => IsEncapsulated);
                    }

                    return true;
                }

                return false;
            }
        }

        MvvmCross.Core.ViewModels.IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// Null until the first segment list arrives from the store; ShowSegmentsIfRequired does
        /// nothing while it is null.
        /// </summary>
        IEnumerable<IEditableSegment> _segments;
        /// <summary>
        /// The loader runs FetchSegments when started, which happens the first time IsVisible
        /// becomes true.
        /// </summary>
        public SegmentsViewModel(IStore<AppState> store, MvvmCross.Core.ViewModels.IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // Initialize the loading state
            Loader = new LoaderViewModel(FetchSegments)
            {
                LoadingMessage = "Please wait..."
            };
            _viewModelLoader = viewModelLoader;
        }

        /// <summary>
        /// Notified again on every IsVisible change as well as when set.
        /// </summary>
        bool _backgroundLoaded;
        public bool BackgroundLoaded {
            get => _backgroundLoaded;
            set
            {
                if (_backgroundLoaded == value) { return; }
                _backgroundLoaded = value;
                RaisePropertyChanged(() => BackgroundLoaded);
            }
        }
        string _box;
        public string BoxId {
            get => _box;
            private set
            {
                if (string.Equals(_box, value, StringComparison.Ordinal)) { return; }
                _box = value;
                RaisePropertyChanged(() => BoxId);
            }
        }

        /// <summary>
        /// Sets the box this view model shows; it must run before the store updates or actions,
        /// because box lookups and every dispatched message use BoxId.
        /// </summary>
        public virtual void Init(string boxId)
        {
            BoxId = boxId;
        }

        /// <summary>
        /// Uses the project and borehole ids captured by Initialize, so before the first Update
        /// both are still null in the fetch request.
        /// </summary>
        void FetchSegments()
        {
            Dispatch(Messages.ActionCreator.FetchBoxSegments(_projectId, _boreholeId, BoxId));
        }

        public LoaderViewModel Loader { get; }
        bool _canEdit = true;
        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                if (_canEdit == value) { return; }
                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }
        bool _viewOnly;
        public bool ViewOnly
        {
            get => _viewOnly;
            set
            {
                if (_viewOnly == value) { return; }
                _viewOnly = value;
                RaisePropertyChanged(() => ViewOnly);
            }
        }
        /// <summary>
        /// Changing the filter re-runs reconciliation against the last cached box state, which does
        /// nothing until Update has cached one.
        /// </summary>
        IReadOnlyList<Sensor> _filterSensors;
        public IReadOnlyList<Sensor> FilterSensors
        {
            get => _filterSensors;
            set
            {
                if (object.Equals(_filterSensors, value)) { return; }
                _filterSensors = value;
                RaisePropertyChanged(() => FilterSensors);
                ShowSegmentsIfRequired(_cachedBoxState);
            }
        }
        /// <summary>
        /// Kept in the same order as the store's segment list for new items, and replaced items
        /// keep their old index, so bound views see minimal changes.
        /// </summary>
        public ObservableCollection<Segment> Segments { get; } = new ObservableCollection<Segment>();

        string _projectId;
        string _boreholeId;
        bool _initialized;
        bool _loaded;
        bool _isVisible;

        /// <summary>
        /// Box state from the last segment list update, reused when FilterSensors changes between
        /// store updates.
        /// </summary>
        BoxState _cachedBoxState;
        SegmentDepthConfiguration _configuration;

        public SegmentDepthConfiguration Configuration
        {
            get => _configuration;
            set
            {
                if (object.Equals(_configuration, value)) { return; }
                _configuration = value;
                RaisePropertyChanged(() => Configuration);
            }
        }

        /// <summary>
        /// Captures the project and borehole only on the first call, so later navigation changes do
        /// not move this view model to another borehole.
        /// </summary>
        public void Initialize(AppState appState)
        {
            if (!_initialized)
            {
                _initialized = true;
                _projectId = appState.NavigationState.ProjectId;
                _boreholeId = appState.NavigationState.BoreholeId;
            }
        }

        /// <summary>
        /// Called for each store state; it does nothing until the box state exists, which is not
        /// yet the case while data is syncing.
        /// </summary>
        protected override void Update(AppState appState)
        {
            Initialize(appState);
            var box = AppStateSelectors.GetBoxState(appState, _projectId, _boreholeId, BoxId);
            // Whilst the data is syncing, don't attempt to show any segments...
            if (box == null) { return; }

            var borehole = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);

            // Edit permission and configuration are taken only once, when Configuration is first
            // empty, so later changes to the box's DepthDefined do not change CanEdit here.
            if (Configuration == null)
            {
                CanEdit = box.DepthDefined;
                Configuration = borehole.Configuration;
            }

            var boxState = appState.SegmentDepthEditingState.GetBoxWithId(_boreholeId, BoxId);

            // Segment list changes take priority: if the segments and the selection both changed
            // in the same update, only the segment branch runs.
            if (DidChange(boxState.EditableSegments.LastUpdated("SegmentsViewModel.SegmentDepthEditingState.EditableSegmentsLastUpdated")))
            {
                _segments = boxState.EditableSegments.Object;
                _cachedBoxState = box;
                ShowSegmentsIfRequired(box);

                // The loader's busy state and error follow the segment fetch, with a null message
                // when there is no exception.
                Loader.IsLoading = boxState.EditableSegments.IsBusy;
                Loader.ErrorMessage = boxState.EditableSegments.Exception?.Message;
            }
            else if (DidChange(borehole.SelectedSegments.LastUpdated("SegmentsViewModel.SegmentDepthEditingState.SelectedSegmentsLastUpdated")))
            {
                // Selection changes only restyle segments that already exist; the collection
                // itself is not rebuilt.
                HighlightSelectedSegments(borehole);
            }
        }

        /// <summary>
        /// With no filter set, only segments without sensors are shown; with a filter, a segment is
        /// shown when any of its sensors is in the filter, and segments without sensors are hidden.
        /// </summary>
        bool IsSegmentVisibleForFilter(IEditableSegment segment)
        {
            if (_filterSensors == null)
            {
                return segment.Sensors == null;
            }
            else
            {
                if (segment.Sensors == null)
                {
                    return false;
                }
                else
                {
                    return segment.Sensors
                        .Any(s =>
                        {
                            return _filterSensors.Contains(s);
                        });
                }
            }
        }

        /// <summary>
        /// Reconciles Segments with the current segment list in three passes: it adds or updates
        /// visible segments, then collects and removes those that are missing or filtered out.
        /// </summary>
        void ShowSegmentsIfRequired(BoxState boxState)
        {
            // If the segments have yet to be fetched, can't show the segments
            if (_segments == null || boxState == null) { return; }

            // If we can't see any, remove all from the collection view
            if (!_segments.Any(IsSegmentVisibleForFilter))
            {
                // When nothing passes the filter, clearing at once skips both passes below.
                Segments.Clear();
                return;
            }

            foreach (var segment in _segments)
            {
                if (IsSegmentVisibleForFilter(segment))
                {
                    // Matching is by id with a linear search, so each segment costs a scan of the
                    // current collection.
                    var found = Segments.FirstOrDefault(x => x.Id == segment._id);

                    if (found == null)
                    {
                        // New items start with the unselected black 1 px stroke and the box
                        // rotation negated, so a box rotated by 90 gives segments -90.
                        var viewModel = new Segment(segment, BoxId)
                        {
                            Stroke = "Black",
                            StrokeThickness = 1,
                            Rotation = -boxState.Rotation
                        };
                        Segments.Add(viewModel);
                    }
                    else
                    {
                        // A different instance with the same id gets a fresh view model inserted
                        // at the old index, keeping the order the view already shows.
                        if (!found.UpdateOrigin(segment))
                        {
                            var index = Segments.IndexOf(found);

                            Segments.Remove(found);
                            var viewModel = new Segment(segment, BoxId)
                            {
                                Stroke = "Black",
                                StrokeThickness = 1,
                                Rotation = -boxState.Rotation
                            };
                            Segments.Insert(index, viewModel);
                        }
                    }
                }
            }

            // Removals are collected first because removing from an ObservableCollection while
            // enumerating it with foreach throws.
            var segmentsNoLongerVisible = new List<Segment>();

            foreach (var segment in Segments)
            {
                var original = _segments.FirstOrDefault(x => x._id == segment.Id);
                if (original == null || !IsSegmentVisibleForFilter(original))
                {
                    segmentsNoLongerVisible.Add(segment);
                }
            }

            foreach (var segment in segmentsNoLongerVisible)
            {
                Segments.Remove(segment);
            }
        }

        /// <summary>
        /// Selected segments get a cyan 3 px stroke and all others go back to black 1 px; the depth
        /// point is updated for each segment in the same pass.
        /// </summary>
        void HighlightSelectedSegments(BoreholeSegmentState state)
        {
            foreach (var segment in Segments)
            {
                // Matches by the id of each selected entry's segment, so a selected segment counts
                // even if its instance differs from the one wrapped here.
                var isSelected = state.SelectedSegments.Object.FirstOrDefault(x => x.Segment._id == segment.Id);

                if (isSelected != null)
                {
                    segment.Stroke = "Cyan";
                    segment.StrokeThickness = 3;
                }
                else
                {
                    segment.Stroke = "Black";
                    segment.StrokeThickness = 1;
                }

                ShowDepthPoint(state, segment);
            }
        }

        /// <summary>
        /// Gives only the segment named by the selected depth point a marker and clears the marker
        /// on every other segment.
        /// </summary>
        void ShowDepthPoint(BoreholeSegmentState state, Segment segment)
        {
            var depthPoint = state.SelectedSegmentDeptPoint.Object;

            if (depthPoint != null && depthPoint.SegmentId == segment.Id)
            {
                // The depth value uses the same linear interpolation as the hover readout but is
                // not rounded: StartDepth 100, EndDepth 102 and PercY 0.5 give 101.
                segment.DepthPoint = new Segment.SegmentDepthPoint()
                {
                    DepthPointPercX = depthPoint.DepthPointPercX,
                    DepthPointPercY = depthPoint.DepthPointPercY,
                    DepthValue = ((segment.EndDepth - segment.StartDepth) * depthPoint.DepthPointPercY + segment.StartDepth),
                };
            }
            else
            {
                segment.DepthPoint = null;
            }
        }


        /// <summary>
        /// Becoming visible for the first time starts the loader once; later hide and show cycles
        /// do not fetch again because _loaded stays true.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) { return; }

                _isVisible = value;

                RaisePropertyChanged(() => IsVisible);

                if (_isVisible && !_loaded)
                {
                    _loaded = true;
                    Loader.Start();
                }

                // Raised on every visibility change so bound views read BackgroundLoaded again,
                // even though its value is not changed here.
                RaisePropertyChanged(() => BackgroundLoaded);
            }
        }

        /// <summary>
        /// Looks up the original editable segment by id; First throws if the segments are not
        /// loaded or the id is missing, so the view model must come from the current list.
        /// </summary>
        public void AddSegment(Segment segment)
        {
            var original = _segments.First(x => x._id == segment.Id);
            var act = new AddSelectedSegmentMessage(_projectId, _boreholeId, BoxId, original);
            Dispatch(act);
        }

        /// <summary>
        /// X and Y are passed through unchanged with the selection message.
        /// </summary>
        public void SelectSegment(Segment segment, double X, double Y)
        {
            var original = _segments.First(x => x._id == segment.Id);
            var act = new SelectSegmentMessage(_projectId, _boreholeId, BoxId, original, X, Y);
            Dispatch(act);
        }

        /// <summary>
        /// Uses the same lookup rule as AddSegment; the message carries the box as well as the
        /// segment.
        /// </summary>
        public void AddConcurrentSegments(Segment segment)
        {
            var original = _segments.First(x => x._id == segment.Id);
            var act = new AddConcurrentSegmentsMessage(_projectId, _boreholeId, BoxId, original);
            Dispatch(act);
        }

        /// <summary>
        /// Same lookup as AddConcurrentSegments, sent as a select message instead of an add
        /// message.
        /// </summary>
        public void SelectConcurrentSegments(Segment segment)
        {
            var original = _segments.First(x => x._id == segment.Id);
            var act = new SelectConcurrentSegmentsMessage(_projectId, _boreholeId, BoxId, original);
            Dispatch(act);
        }

        /// <summary>
        /// Clears the selection for the whole borehole, not only for this box, since the message
        /// carries no box id.
        /// </summary>
        public void ClearSelectedSegments()
        {
            var act = new ClearSelectedSegmentsMessage(_projectId, _boreholeId);
            Dispatch(act);
        }
    }
}
