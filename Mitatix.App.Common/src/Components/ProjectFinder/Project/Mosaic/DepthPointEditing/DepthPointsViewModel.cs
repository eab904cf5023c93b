/*
 * Shows the depth points of one box, filtered by a sensor selection, and turns user actions into
 * add or edit messages on the store. Init sets the box, and the first time the view becomes
 * visible a fetch is dispatched. Each store Update copies the box's points and the project and
 * borehole ids. The visible list is rebuilt from that copy when the box data changes or the filter
 * changes. Setting SelectedPoint adds a point and EditDepthPoint edits one; when ViewOnly is set
 * or CanEdit is false, both show a dialog instead of dispatching.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    /// <summary>
    /// Plain data holder with internal setters, so only code in the same assembly can fill it.
    /// </summary>
    public class SpatialGroupDisplayModel
    {
        public string Name { get; internal set; }
        public bool IsBaseGroup { get; internal set; }

        public IReadOnlyList<Sensor> Sensors { get; internal set; }
    }

    public class DepthPointsViewModel : MvxComponent<AppState>
    {
        private IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// The last point set through SelectedPoint; an add is dispatched only when a different
        /// point is set.
        /// </summary>
        private Point _selectedPoint;
        /// <summary>
        /// Snapshot of the box's points from the last Update that saw a new LastUpdated; null when
        /// the box state had no point list.
        /// </summary>
        private IEnumerable<IDepthPoint> _depthPoints;
        private string _boxId;
        /// <summary>
        /// Copied from the navigation state on each Update that found box state, null until then,
        /// and passed into add and edit messages as is.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private bool _canEdit = true;
        private bool _viewOnly = false;
        private IReadOnlyList<Sensor> _filterSensors;
        /// <summary>
        /// Set the first time the view becomes visible, so that path fetches only once.
        /// </summary>
        private bool _loaded;
        private bool _isVisible;
        private bool _backgroundLoaded;

        /// <summary>
        /// One point in the form the view binds to, built from an IDepthPoint by
        /// ShowDepthPointsIfRequired.
        /// </summary>
        public class DepthPoint
        {
            public double X { get; set; }
            public double Y { get; set; }

            public IHaveColour Colour { get; set; }

            public double PinnedPointSize { get; } = .05;

            public double? DepthValue { get; set; }

            public string DepthPointID { get; set; }
            public string BoxID { get; set; }
            public bool CanEdit { get; set; }
            /// <summary>
            /// Filled with the sensor filter in force when the point was built, not with the
            /// point's own sensor list.
            /// </summary>
            public IReadOnlyList<Sensor> Sensors { get; internal set; }
        }

        public ObservableCollection<DepthPoint> DepthPoints { get; } = new ObservableCollection<DepthPoint>();

        public string BoxId
        {
            get { return _boxId; }
            private set
            {
                // A culture comparison that is still case-sensitive, so ids that differ only in
                // case count as a change.
                if (string.Equals(_boxId, value, System.StringComparison.InvariantCulture)) return;
                _boxId = value;
                RaisePropertyChanged(() => BoxId);
            }
        }

        public LoaderViewModel Loader { get; }

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (_canEdit == value) return;
                _canEdit = value;
                RaisePropertyChanged(() => CanEdit);
            }
        }

        public bool ViewOnly
        {
            get { return _viewOnly; }
            set
            {
                if (_viewOnly == value) return;
                _viewOnly = value;
                RaisePropertyChanged(() => ViewOnly);
            }
        }

        public IReadOnlyList<Sensor> FilterSensors
        {
            get { return _filterSensors; }
            set
            {
                // For list types that don't override Equals this is a reference check, so a new
                // list with the same sensors still raises the change and rebuilds the points.
                if (Equals(_filterSensors, value)) return;
                _filterSensors = value;
                RaisePropertyChanged(() => FilterSensors);
                ShowDepthPointsIfRequired();
            }
        }

        public DepthPointsViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // The Loader gets FetchDepthPoints as its load action and starts out loading; its flag
            // and error are taken from the box state only once Update sees a change.
            Loader = new LoaderViewModel(FetchDepthPoints)
            {
                LoadingMessage = null,
                IsLoading = true
            };
            _viewModelLoader = viewModelLoader;

        }

        public virtual void Init(string boxId)
        {
            BoxId = boxId;
        }

        private void FetchDepthPoints()
        {
            Dispatch(ActionCreator.FetchBoxDepthPoints(BoxId));
        }

        protected override void Update(AppState appState)
        {

            var boxState = appState.GetBoxState(BoxId);
            // With no state for this box yet nothing is refreshed, including the project and
            // borehole ids that add and edit use.
            if (boxState == null)
            {
                return;
            }

            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = appState.NavigationState.BoreholeId;

            // Points, loading flag and error are refreshed only when DidChange reports a new
            // LastUpdated for the box's points, so other store changes don't rebuild the list.
            if (DidChange(boxState.DepthPoints.LastUpdated))
            {
                // Copied into a list so that later filter changes enumerate a fixed snapshot; null
                // Points gives null and an empty display.
                _depthPoints = boxState.DepthPoints.Points?.Select(x => (IDepthPoint)x).ToList();
                ShowDepthPointsIfRequired();
                Loader.IsLoading = boxState.DepthPoints.IsFetching;
                Loader.ErrorMessage = boxState.DepthPoints.ErrorMessage;
            }

        }

        /// <summary>
        /// Clears and rebuilds DepthPoints on every call, so the collection raises a reset followed
        /// by one add per shown point.
        /// </summary>
        private void ShowDepthPointsIfRequired()
        {
            DepthPoints.Clear();
            if (_depthPoints == null) return ;
            foreach (var depthPoint in _depthPoints)
            {
                // With no filter, only points without sensors are shown; with a filter, a point
                // must share at least one sensor with it. For filter {A}, a point with {A, B} is
                // shown and points with {B} or no sensors are hidden; with no filter, the {A, B}
                // point is hidden.
                if (_filterSensors == null)
                {
                    if (depthPoint.Sensors != null)
                        continue;
                }
                else if ((depthPoint.Sensors == null || !depthPoint.Sensors.Any(s => _filterSensors.Contains(s))))
                    continue;
                var color = new MyColour(depthPoint.R, depthPoint.G, depthPoint.B);

                var point = new DepthPoint
                {
                    Colour = color,
                    X = depthPoint.DepthPointPercX,
                    Y = depthPoint.DepthPointPercY,
                    DepthValue = depthPoint.DepthValue,
                    DepthPointID = depthPoint.DepthPointId,
                    BoxID = BoxId,
                    CanEdit = depthPoint.CanEdit,
                    Sensors = _filterSensors
                };

                DepthPoints.Add(point);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                // Only the first switch to visible fetches; later hides and shows rely on what the
                // store already holds, or on the Loader.
                if (_isVisible && !_loaded)
                {
                    _loaded = true;
                    FetchDepthPoints();
                }
                // Raised on each visibility change even though the value is not changed here, so
                // bindings read it again.
                RaisePropertyChanged(() => BackgroundLoaded);
            }
        }

        public Point SelectedPoint
        {
            get { return _selectedPoint; }
            set
            {
                // Point.Equals compares X and Y, so setting the same coordinates again dispatches
                // no second add.
                if (Point.Equals(_selectedPoint, value)) return;
                _selectedPoint = value;
                RaisePropertyChanged(() => SelectedPoint);
                RaisePropertyChanged(() => SelectedPoint);
                // The add is a side effect of the setter, so any code that sets SelectedPoint to a
                // new point triggers it.
                AddDepthPoint(_selectedPoint);
            }
        }

        public bool BackgroundLoaded
        {
            get { return _backgroundLoaded; }
            set
            {
                if (_backgroundLoaded == value) return;
                _backgroundLoaded = value;
                RaisePropertyChanged(() => BackgroundLoaded);
            }
        }

        public void EditDepthPoint(DepthPoint depthPoint)
        {
            EditDepthPointMessage message;
            // ViewOnly is checked before CanEdit, so in view-only mode the point's details are
            // shown even when editing is otherwise allowed.
            if (ViewOnly)
            {
                var viewModel = (MessageDialogViewModel)_viewModelLoader
                    .LoadViewModel(new MvxViewModelRequest(typeof(MessageDialogViewModel), null, null), null);
                viewModel.Title = "Depth Point";
                // Formatted with at most two decimals in the current culture: 12.346 gives "Depth
                // : 12.35", and 12 gives "Depth : 12".
                viewModel.Message = depthPoint.DepthValue == null
                    ? "Depth has not been set."
                    : ("Depth : " + depthPoint.DepthValue?.ToString("0.##"));
                // The second paragraph follows the point's own CanEdit flag, not the view model's
                // CanEdit.
                viewModel.Message += "\n\n" + (depthPoint.CanEdit
                                           ? "Depth point value can be modified by a depth editor."
                                           : "This box already has segments\nand cannot be depth point edited. ");
                var presentationHint = new MvxDialogHint(viewModel);
                ChangePresentation(presentationHint);
                return;
            }
            // This flag covers the whole view model; the point's own CanEdit is not checked on
            // this path.
            if (!CanEdit)
            {
                var viewModel = (MessageDialogViewModel)_viewModelLoader
                    .LoadViewModel(new MvxViewModelRequest(typeof(MessageDialogViewModel), null, null), null);
                viewModel.Title = "Cannot edit depth point";
                viewModel.Message = "This box already has segments and cannot be depth point edited.";
                var presentationHint = new MvxDialogHint(viewModel);
                ChangePresentation(presentationHint);
                return;
            }
            // The depth is written as text in the invariant culture, so 1.5 always becomes "1.5"
            // whatever the device culture; an unset depth goes as null.
            message = new EditDepthPointMessage(_projectId, _boreholeId, BoxId, depthPoint.X,
                depthPoint.Y, depthPoint.DepthPointID, depthPoint.DepthValue?.ToString(CultureInfo.InvariantCulture),
                _filterSensors);
            Dispatch(message);
        }

        private void AddDepthPoint(Point point)
        {
            AddDepthPointMessage message;
            // Same checks in the same order as EditDepthPoint, but in both cases the add is
            // refused with a dialog.
            if (ViewOnly)
            {
                var viewModel = (MessageDialogViewModel)_viewModelLoader
                    .LoadViewModel(new MvxViewModelRequest(typeof(MessageDialogViewModel), null, null), null);
                viewModel.Title = "Cannot add depth point";
                viewModel.Message = "You are in view only mode and cannot add depth points.";
                var presentationHint = new MvxDialogHint(viewModel);
                ChangePresentation(presentationHint);
                return;
            }
            if (!CanEdit)
            {
                var viewModel = (MessageDialogViewModel)_viewModelLoader
                    .LoadViewModel(new MvxViewModelRequest(typeof(MessageDialogViewModel), null, null), null);
                viewModel.Title = "Cannot add depth point";
                viewModel.Message = "This box already has segments and cannot be depth point edited.";
                var presentationHint = new MvxDialogHint(viewModel);
                ChangePresentation(presentationHint);
                return;
            }
            // The point's X and Y go through unchanged, together with the current sensor filter
            // and the ids from the last Update.
            message = new AddDepthPointMessage(_projectId, _boreholeId, BoxId, point.X, point.Y, _filterSensors);
            Dispatch(message);
        }

    }
}
