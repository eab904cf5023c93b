/*
 * Backs the screen for editing the depth points of one borehole's boxes, driven by store state.
 * Each AppState passes through Update, which closes the view model once navigation leaves
 * depth-point editing. On first use it records the ids and starts the spatial-group loader, which
 * dispatches a fetch. While BoreholeName is unset it builds one display model per box. After that
 * it rebuilds the spatial groups when the override groups change, and it creates or removes the
 * specify-depth child as the editing state's BoxId appears or clears. Width sets the image quality
 * and heights of every box, and the box filter and spatial group choose which boxes and sensors
 * are shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.SpatialGroups;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    public class DepthEditingViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private BoreholeState  _boreholeState;
        private string _projectId;
        private string _boreholeId;
        private GenericEnumViewModel<BoxFilter> _selectedBoxFilter;
        private SpatialGroupDisplayModel _selectedSpatialGroup;
        private bool _initialized;
        private double _width;
        private DisplayQuality _displayQuality;
        private double _heightRatio;

        public LoaderViewModel SpatialGroupsLoader { get; }
        /// <summary>
        /// Mirrors the loader's HasInfo flag, and SpatialGroupsLoadHandler raises its change notice
        /// right after dispatching the fetch.
        /// </summary>
        public bool IsBusy => SpatialGroupsLoader.HasInfo;

        public SpecifyDepthPointValueViewModel SpecifyDepthViewModel { get; private set; }

        /// <summary>
        /// Each get builds a new command; this one reads _boreholeState, so Update must have run
        /// before it executes.
        /// </summary>
        public ICommand CompleteCommand => new MvxCommand(CompleteStateDepthEditing);
        public ICommand BackCommand => new MvxCommand(CompleteDepthEditing);

        public string BoreholeName { get; set; }

        public GenericEnumViewModel<BoxFilter> SelectedBoxFilter
        {
            get => _selectedBoxFilter;
            set
            {
                // Reference check, so choosing the same option again does not rebuild Boxes.
                if (_selectedBoxFilter == value) return;
                _selectedBoxFilter = value;
                RaisePropertyChanged(() => SelectedBoxFilter);
                ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            // NoDepthInfo keeps only boxes whose DepthDefined is false; All, or no selection,
            // keeps every box. A new list is built on each call.
            Boxes = _selectedBoxFilter?.Value == BoxFilter.NoDepthInfo
                ? _allBoxDisplayModels.Where(b => !b.DepthDefined).ToList()
                : _allBoxDisplayModels.ToList();

            RaisePropertyChanged(() => Boxes);
            RaisePropertyChanged(() => HasResults);
        }

        public List<BoxDisplayModel> Boxes { get; set; } = new List<BoxDisplayModel>();
        /// <summary>
        /// The constructor selects index 1, so reordering these entries changes the filter that
        /// starts out selected.
        /// </summary>
        public List<GenericEnumViewModel<BoxFilter>> BoxFilters { get; } = new List<GenericEnumViewModel<BoxFilter>>
        {
            GenericEnumViewModel<BoxFilter>.Create(BoxFilter.All),
            GenericEnumViewModel<BoxFilter>.Create(BoxFilter.NoDepthInfo)
        };

        public SpatialGroupDisplayModel SelectedSpatialGroup
        {
            get => _selectedSpatialGroup;
            set
            {
                if (_selectedSpatialGroup == value) return;
                _selectedSpatialGroup = value;
                RaisePropertyChanged(() => SelectedSpatialGroup);
                UpdateSensorFilter();
            }
        }

        public ObservableCollection<SpatialGroupDisplayModel> SpatialGroups { get; } = new ObservableCollection<SpatialGroupDisplayModel>();

        public bool HasMultipleSpatialGroups => SpatialGroups.Count > 1;

        private void UpdateSensorFilter()
        {
            // The Base group has null Sensors, so selecting it, or having no group, pushes null to
            // every box image and its depth points.
            var filter = _selectedSpatialGroup?.Sensors;

            foreach (var box in _allBoxDisplayModels)
            {
                box.Image.FilterSensors = filter;
                box.Image.DepthPointsViewModel.FilterSensors = filter;
            }
        }

        /// <summary>
        /// Each image sensor starts out unclaimed, and override groups claim them in Order. A group
        /// is listed only if it claimed at least one sensor, and any sensors left over add a Base
        /// group at the front. Example: sensors A, B, C with G1 {A} and G2 {A, D}: G1 claims A and
        /// is listed, G2 finds neither sensor and is skipped, B and C remain, giving Base, G1.
        /// </summary>
        private void RebuildSpatialGroups(AppState state)
        {
            var boreholeState = state.GetBoreholeState(state.DepthEditingState.BoreholeId);
            // With no borehole state, or no image products, it returns before Clear, so the
            // previous groups stay.
            if (boreholeState == null) return;

            var spatialGroups = boreholeState.OverrideSpatialGroups.Object;
            var imageProducts = boreholeState.ImageProducts;

            if (imageProducts == null) return;

            SpatialGroups.Clear();

            // Sensors are held as nullable values, so FirstOrDefault yields null when no match
            // exists and HasValue works as the membership test.
            var remainingSensors = new HashSet<Sensor?>();

            foreach (var imageSensor in imageProducts.Sensors)
            {
                if (imageSensor?.Name == null) continue;
                remainingSensors.Add(imageSensor.Name.ToEnum(Sensor.Unknown));
            }

            if (spatialGroups != null)
            {
                foreach (var group in spatialGroups.OrderBy(x => x.Order))
                {
                    var spatialGroup = new SpatialGroupDisplayModel
                    {
                        Name = group.Name,
                        Sensors = group.Sensors
                    };

                    var added = false;
                    foreach (var sensor in group.Sensors)
                    {
                        var matched = remainingSensors.FirstOrDefault(s => s == sensor);
                        if (!matched.HasValue) continue;

                        remainingSensors.Remove(matched.Value);
                        added = true;
                    }

                    if (added)
                    {
                        SpatialGroups.Add(spatialGroup);
                    }
                }
            }

            if (remainingSensors.Count > 0)
            {
                var allOther = new SpatialGroupDisplayModel
                {
                    Name = "Base",
                    IsBaseGroup = true,
                    Sensors = null
                };
                SpatialGroups.Insert(0, allOther);
            }

            // The backing field is set directly and the filter is pushed explicitly, so every box
            // gets the new group's sensors on each rebuild.
            _selectedSpatialGroup = SpatialGroups.FirstOrDefault();
            RaisePropertyChanged(() => SelectedSpatialGroup);
            RaisePropertyChanged(() => HasMultipleSpatialGroups);

            UpdateSensorFilter();
        }


        private void CompleteStateDepthEditing()
        {
            Dispatch(Messages.ActionCreator.CompleteBoreholeDepthPoints(_projectId, _boreholeState._id));
        }

        private void CompleteDepthEditing()
        {
            Dispatch(new CompleteDepthEditing());
        }

        /// <summary>
        /// The full, unfiltered list; Boxes is a filtered copy of it, while Width and the sensor
        /// filter act on every entry here.
        /// </summary>
        private List<BoxDisplayModel> _allBoxDisplayModels = new List<BoxDisplayModel>();

        public DepthEditingViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            // Starts on NoDepthInfo, so only boxes without depth information are shown at first.
            _selectedBoxFilter = BoxFilters[1];

            SpatialGroupsLoader = new LoaderViewModel(SpatialGroupsLoadHandler);
        }

        private void SpatialGroupsLoadHandler()
        {
            // Initialize sets both ids before starting the loader; without them nothing is
            // dispatched.
            if (_projectId == null || _boreholeId == null)
                return;
            Dispatch(new FetchSpatialGroupsAction(
                    _projectId,
                    _boreholeId,
                    Mvx.Resolve<ISpatialGroupStore>()));

            RaisePropertyChanged(() => IsBusy);
        }

        private void Initialize(AppState state)
        {
            // One-time guard: the ids are taken from the first state only and are not read again.
            if (_initialized) return;
            _initialized = true;
            _boreholeId = state.DepthEditingState.BoreholeId;
            _projectId = state.DepthEditingState.ProjectId;

            SpatialGroupsLoader.Start();
        }

        protected override void Update(AppState state)
        {

            // Any state outside depth-point editing closes this view model and skips all other
            // processing.
            if (state.NavigationState.CurrentlyEditing != NavigationState.EditingState.DepthPointEditing)
            {
                Close(this);
                return;
            }

            Initialize(state);

            // A null BoreholeName marks the boxes as not yet built, and the block runs again on
            // later updates while the state's name stays null.
            if (BoreholeName == null)
            {
                BoreholeName = state.DepthEditingState.BoreholeName;
                RaisePropertyChanged(() => BoreholeName);
                _boreholeState = state.GetBoreholeState(state.DepthEditingState.BoreholeId);
                var boxes = _boreholeState.Boxes.Values.ToList();

                var result = new List<BoxDisplayModel>();
                BoxState previous = null;

                foreach (var boxState in boxes)
                {
                    // Each box gets its own image view model, loaded with the box id in the bundle
                    // and registered as a child.
                    var request = new MvxViewModelRequest<DepthEditingImageViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        {
                            {"boxId", boxState._id}
                        }), null);
                    var imageViewModel = _viewModelLoader.LoadViewModel(request, null) as DepthEditingImageViewModel;

                    // True for the first box and wherever this box's start differs from the
                    // previous end by more than 0.01. Example: a previous end of 12.5 and a start
                    // of 13.0 gives 0.5, so true; a start of 12.505 gives false. If either depth
                    // is null the difference is null, which counts as 0, so false.
                    var showDepthOnBottom = previous == null || Math.Abs((boxState.BoxStart - previous.BoxEnd).GetValueOrDefault()) > 0.01;

                    var box = new BoxDisplayModel(boxState, imageViewModel, showDepthOnBottom)
                    {
                        AspectRatio = boxState.AspectRatio
                    };

                    result.Add(box);
                    previous = boxState;
                    AddChild(imageViewModel);
                }

                _allBoxDisplayModels = result;
                ApplyFilter();

                // Applies the stored height ratio; UpdateDisplayHeight records it even while the
                // width is still 0.
                if (_heightRatio != _boreholeState.HeightRatio)
                {
                    UpdateDisplayHeight(_boreholeState.HeightRatio);
                }

                // Assigning Width again reruns its setter, which pushes quality and height to the
                // boxes just built.
                Width = _width; 
            }

            _boreholeState = state.GetBoreholeState(state.DepthEditingState.BoreholeId);

            // Status changes only update the loader's busy and error state; a change in the data
            // itself, checked next, rebuilds the groups.
            if (DidChange(_boreholeState.OverrideSpatialGroups.LastStatusChange("OverrideSpatialGroups - Status")))
            {
                SpatialGroupsLoader.IsLoading = _boreholeState.OverrideSpatialGroups.IsFetching();
                SpatialGroupsLoader.ErrorMessage = _boreholeState.OverrideSpatialGroups.ExceptionMessage();
            }

            if (DidChange(_boreholeState.OverrideSpatialGroups.LastUpdated("OverrideSpatialGroups")))
            { 
                RebuildSpatialGroups(state);
            }

            // The specify-depth child exists only while the editing state holds a BoxId;
            // LastMouseY is announced before the child is loaded.
            if (DidChange(state.DepthEditingState.LastChange, "Update"))
            {
                if (SpecifyDepthViewModel == null && state.DepthEditingState.BoxId != null)
                {
                    RaisePropertyChanged(() => LastMouseY);
                    SpecifyDepthViewModel =
                        (SpecifyDepthPointValueViewModel) _viewModelLoader.LoadViewModel(
                            new MvxViewModelRequest(typeof (SpecifyDepthPointValueViewModel), null, null), null);
                    AddChild(SpecifyDepthViewModel);
                    RaisePropertyChanged(() => SpecifyDepthViewModel);
                }

                if (SpecifyDepthViewModel != null && state.DepthEditingState.BoxId == null)
                {
                    RemoveChild(SpecifyDepthViewModel);
                    SpecifyDepthViewModel = null;
                    RaisePropertyChanged(() => SpecifyDepthViewModel);
                }
            }
        }

        public bool HasResults => Boxes.Any();

        public double LastMouseY { get; set; }

        private double ImageWidth { get; set; }
        public double DisplayHeight { get; private set; }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                // Example: a Width of 608 gives an ImageWidth of 600, which maps to Medium.
                ImageWidth = _width - 8;
                var displayQuality = ImageQualityForWidth(ImageWidth);

                _displayQuality = displayQuality;
                foreach (var b in _allBoxDisplayModels)
                {
                    b.SetQuality(_displayQuality);
                }

                UpdateDisplayHeight(_heightRatio);
            }
        }

        /// <summary>
        /// Up to 200 is Low, up to 600 is Medium, and anything wider is High, so 600 is Medium and
        /// 601 is High.
        /// </summary>
        private DisplayQuality ImageQualityForWidth(double width)
        {
            if (width <= 200)
                return DisplayQuality.Low;

            if (width <= 600)
                return DisplayQuality.Medium;

            return DisplayQuality.High;
        }

        /// <summary>
        /// The ratio is stored first so that a later Width assignment can apply it. Example: an
        /// ImageWidth of 300 and a ratio of 2.5 give a DisplayHeight of 750. Box heights are
        /// recomputed only when DisplayHeight changes, and each box uses its own AspectRatio, not
        /// this ratio.
        /// </summary>
        private void UpdateDisplayHeight(double heightRatio)
        {
            _heightRatio = heightRatio;

            if (Width <= 0)
                return;

            var height = ImageWidth * _heightRatio;

            if (height != DisplayHeight)
            {
                DisplayHeight = height;

                foreach (var b in _allBoxDisplayModels)
                {
                    b.UpdateHeightForWidth(ImageWidth);
                }

                RaisePropertyChanged(() => DisplayHeight);
            }
        }

        /// <summary>
        /// Wraps one BoxState and its image view model; depths come live from the box state, while
        /// height, quality and visibility are tracked here.
        /// </summary>
        public class BoxDisplayModel : MvxNotifyPropertyChanged
        {
            private readonly BoxState _box;
            private double _width;
            private double _aspectRatio;
            private string _id;
            private string _boxName;
            private bool _isVisible;
            private DisplayQuality _quality;
            private double _height;

            public string Id
            {
                get => _id;
                set
                {
                    if (string.Equals(_id, value)) return;
                    _id = value;
                    RaisePropertyChanged(() => Id);
                }
            }

            public string BoxName
            {
                get => _boxName;
                set
                {
                    if (string.Equals(_boxName, value)) return;
                    _boxName = value;
                    // FormattedBoxName is derived from BoxName, so both notices are raised.
                    RaisePropertyChanged(() => FormattedBoxName);
                    RaisePropertyChanged(() => BoxName);
                }
            }
            public double? BoxStart => _box.BoxStart;
            public double? BoxEnd => _box.BoxEnd;
            public bool DepthDefined => _box.DepthDefined;

            public string FormattedBoxStart => BoxStart?.ToString("0.##");
            public string FormattedBoxEnd => BoxEnd?.ToString("0.##");
            /// <summary>
            /// Each underscore becomes a line break, so "B_12" is shown on two lines.
            /// </summary>
            public string FormattedBoxName => BoxName?.Replace("_", "\n");
            public bool ShowStartDepth { get; }

            public DepthEditingImageViewModel Image { get; }

            /// <summary>
            /// Raises no notification; the object initializer sets it before any sizing happens.
            /// </summary>
            public double AspectRatio
            {
                get => _aspectRatio;
                set => _aspectRatio = value;
            }

            /// <summary>
            /// Height is the aspect ratio times the width, so 0.5 × 300 gives 150; a width that is
            /// not positive is ignored.
            /// </summary>
            public void UpdateHeightForWidth(double width)
            {
                if (width <= 0) return;
                
                _width = width;

                var height = AspectRatio * _width;
                if (height != Height)
                {
                    Height = height;
                }
            }

            public double Height
            {
                get => _height;
                private set
                {
                    if (_height == value) return;
                    _height = value;
                    RaisePropertyChanged(() => Height);
                }
            }

            /// <summary>
            /// The early return compares against the stored quality, not the requested one.
            /// </summary>
            public void SetQuality(DisplayQuality displayQuality)
            {
                if (displayQuality == _quality)
                    return;

                // Boxes with an aspect ratio of 1 or more always use High; narrower ratios take
                // the requested quality.
                if (AspectRatio < 1)
                {
                    _quality = displayQuality;
                }
                else
                {
                    _quality = DisplayQuality.High;
                }

                // A hidden box keeps its chosen quality but its image is set to None until it
                // becomes visible.
                Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.None);
            }

            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    if (value== _isVisible) return;

                    _isVisible = value;
                    RaisePropertyChanged(() => IsVisible);
                    Image.IsVisible = _isVisible;
                    // Becoming visible restores the stored quality on the image, and hiding it
                    // sets None.
                    Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.None);
                    RaisePropertyChanged(() => IsVisible);
                }
            }

            public BoxDisplayModel(BoxState box, DepthEditingImageViewModel imageViewModel, bool showStartDepth = false)
            {
                ShowStartDepth = showStartDepth;
                Id = box._id;
                // A null name leaves BoxName unset, so FormattedBoxName stays null.
                if (box.Name != null)
                    BoxName = box.Name;

                _box = box;
                Image = imageViewModel;
            }
        }
    }
}
