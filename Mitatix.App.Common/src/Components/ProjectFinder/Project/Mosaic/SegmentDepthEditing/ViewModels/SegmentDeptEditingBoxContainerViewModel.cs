/*
 * Drives one box in the segment depth editing view. Init reads the box from the store, loads a
 * SegmentDepthEditingImageViewModel for it and adds it as a child; after that, size, visibility,
 * quality and sensor filters are pushed down to that image. Height follows width through
 * AspectRatio. Resetting segments and resetting box dimensions each run through a LoaderViewModel
 * that dispatches a store action. Update watches the matching status to mirror busy and error
 * states into the loaders and to show a success dialog. Init must run before any member that
 * touches Image or the box.
 */
using System;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.MetaData.DataTransferObject;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Segments;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels
{
    public class SegmentDeptEditingBoxContainerViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// Box snapshot read once in Init. BoxName, BoxStart, BoxEnd, State and GetSegments all
        /// read it, and Update never refreshes it.
        /// </summary>
        private BoxState _box;
        private double _width;
        /// <summary>
        /// Height per unit of width; SetQuality also uses it to decide whether the requested
        /// quality is kept.
        /// </summary>
        private double _aspectRatio;
        private string _id;
        private string _projectId;
        private string _boreholeId;
        private string _boxId;
        private bool _isVisible;
        /// <summary>
        /// The quality the image should use while visible; IsVisible reapplies it when the box is
        /// shown again.
        /// </summary>
        private DisplayQuality _quality;
        private bool _showStartDepth;
        private SegmentDepthEditingImageViewModel _image;
        private double _height;
        private bool _isBoxActionsMenuVisible;

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                // Ordinal comparison, so only a real change to the id raises PropertyChanged.
                if (String.Equals(_id, value, StringComparison.Ordinal))
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public string BoxName
        {
            get
            {
                return _box?.Name;
            }
        }

        public double? BoxStart
        {
            get
            {
                return _box?.BoxStart;
            }
        }

        public double? BoxEnd
        {
            get
            {
                return _box?.BoxEnd;
            }
        }

        /// <summary>
        /// Formats in the current culture with up to two decimals and trailing zeros dropped:
        /// 12.3456 gives "12.35" and 12.0 gives "12". Returns null when there is no box.
        /// </summary>
        public string FormattedBoxStart => BoxStart?.ToString("0.##");

        public string FormattedBoxEnd => BoxEnd?.ToString("0.##");

        /// <summary>
        /// Each underscore becomes a line break, so "A_B" is shown on two lines.
        /// </summary>
        public string FormattedBoxName => BoxName?.Replace("_", "\n");

        public bool ShowStartDepth
        {
            get
            {
                return _showStartDepth;
            }

            private set
            {
                if (_showStartDepth == value)
                    return;

                _showStartDepth = value;
                RaisePropertyChanged(nameof(ShowStartDepth));
            }
        }

        public SegmentDepthEditingImageViewModel Image
        {
            get
            {
                return _image;
            }

            private set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        /// <summary>
        /// Write-only; forwards the same list to the image and to its depth point and segment child
        /// view models, so Init must already have set Image.
        /// </summary>
        public IReadOnlyList<Sensor> FilterSensors
        {
            set
            {
                Image.FilterSensors = value;
                Image.DepthPointsViewModel.FilterSensors = value;
                Image.SegmentsViewModel.FilterSensors = value;
            }
        }

        /// <summary>
        /// Setting it raises no change and does not recompute Height; the new ratio takes effect on
        /// the next UpdateHeightForWidth call.
        /// </summary>
        public double AspectRatio { get => _aspectRatio; set => _aspectRatio = value; }
        public BoxState State => _box;

        public LoaderViewModel ResetSegmentsLoader { get; }
        public LoaderViewModel ResetBoxDimentionsLoader { get; }

        /// <summary>
        /// True while either loader has info to show. CanToggleBoxActionsMenu is its negation, so
        /// the menu is locked in the meantime.
        /// </summary>
        public bool DoesLoaderHaveInfo
        {
            get { return ResetSegmentsLoader.HasInfo || ResetBoxDimentionsLoader.HasInfo; }
        }

        public void UpdateHeightForWidth(double width)
        {
            // Zero or negative widths are ignored and leave the last width and height in place.
            if (width <= 0)
            {
                return;
            }

            _width = width;

            // Height is ratio times width: AspectRatio 0.25 and width 800 give a height of 200.
            var newHeight = AspectRatio * _width;

            if (newHeight != Height)
            {
                Height = newHeight;
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }

            private set
            {
                if (_height == value)
                    return;

                _height = value;
                RaisePropertyChanged(nameof(Height));
            }
        }

        public void SetQuality(DisplayQuality displayQuality)
        {

            // Compares against the stored quality, which can differ from the last request because
            // of the High override below.
            if (displayQuality == _quality)
                return;

            // Ratios under 1 keep the requested quality; anything else is forced to High, e.g.
            // ratio 1.5 with a Low request stores High.
            if (AspectRatio < 1)
            {
                _quality = displayQuality;
            }
            else
            {
                _quality = DisplayQuality.High;
            }

            // A box that is not visible always sends Hidden to the image, whatever quality is
            // stored.
            Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.Hidden);
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                if (value == _isVisible) return;

                _isVisible = value;

                RaisePropertyChanged(nameof(IsVisible));
                // Pushes visibility to the image and re-sends quality, so showing the box restores
                // the stored quality and hiding it sends Hidden.
                Image.IsVisible = _isVisible;
                Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.Hidden);
                RaisePropertyChanged(() => IsVisible);

            }
        }

        public IEnumerable<ISegment> GetSegments()
        {
            // Exposes each segment state of the box read at Init as an ISegment.
            return _box.SegmentsState.Select(x => (ISegment)x);
        }

        public SegmentDeptEditingBoxContainerViewModel(IMvxViewModelLoader viewModelLoader, IStore<AppState> store)
            : base(store)
        {
            if (viewModelLoader == null)
            {
                throw new ArgumentNullException(nameof(viewModelLoader));
            }

            _viewModelLoader = viewModelLoader;

            // Each loader is given its private reset action and a loading message; the commands
            // below call Start on it.
            ResetSegmentsLoader = new LoaderViewModel(ResetSegmentsAction) { LoadingMessage = "Resetting segments..." };
            ResetBoxDimentionsLoader = new LoaderViewModel(ResetBoxDimensionsAction) { LoadingMessage = "Resetting box dimensions..." };
        }

        public void Init(string projectId, string boreholeId, string boxId, string showStartDepth)
        {
            // All three ids are required. showStartDepth is not checked here, but Boolean.Parse
            // throws on null or on any text other than true or false, ignoring case and
            // surrounding white space.
            if (projectId == null) { throw new ArgumentNullException(nameof(projectId)); }
            if (boreholeId == null) { throw new ArgumentNullException(nameof(boreholeId)); }
            if (boxId == null) { throw new ArgumentNullException(nameof(boxId)); }

            _projectId = projectId;
            _boreholeId = boreholeId;
            _boxId = boxId;

            _box = this.Store.State.GetBoxState(_projectId, _boreholeId, _boxId);

            ShowStartDepth = Boolean.Parse(showStartDepth);

            // Id holds the box id; the reset actions and Update use it to address this box.
            Id = _boxId;

            // Creates the image view model through the loader with the box id as its only
            // parameter. A failed load, or a result of another type, becomes null and throws
            // below.
            var imageVm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<SegmentDepthEditingImageViewModel>(
                new MvxBundle(new Dictionary<string, string>
                {
                    { "boxId", boxId}
                }), null), null) as SegmentDepthEditingImageViewModel;

            if (imageVm == null)
            {
                throw new ArgumentNullException(nameof(imageVm), $"Could not load {nameof(SegmentDepthEditingImageViewModel)}");
            }

            Image = imageVm;

            AddChild(imageVm);
        }

        public bool IsBoxActionsMenuVisibile
        {
            get { return _isBoxActionsMenuVisible; }
            set
            {
                if (_isBoxActionsMenuVisible == value)
                    return;

                _isBoxActionsMenuVisible = value;
                // Also raises a change for the command property, whose getter builds a fresh
                // MvxCommand, so bindings re-read it.
                RaisePropertyChanged(nameof(ToggleBoxActionsMenuVisibilityCommand));
                RaisePropertyChanged(nameof(IsBoxActionsMenuVisibile));
                RaisePropertyChanged(() => IsBoxActionsMenuVisibile);
            }
        }

        public bool CanToggleBoxActionsMenu
        {
            get { return !DoesLoaderHaveInfo; }
        }

        public ICommand ToggleBoxActionsMenuVisibilityCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IsBoxActionsMenuVisibile = !IsBoxActionsMenuVisibile;
                });
            }
        }

        public ICommand ResetSegmentsCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Closes the menu before the reset request begins.
                    IsBoxActionsMenuVisibile = false;
                    ResetSegmentsLoader.Start();
                });
            }
        }

        private void ResetSegmentsAction()
        {
            // Dispatches the reset for this box by project, borehole and Id, then re-raises the
            // derived loader flags, since their values may have changed.
            Dispatch(Messages.ActionCreator
                .ResetBoxSegmentsToOriginal(_projectId, _boreholeId, Id)
            );

            RaisePropertyChanged(() => DoesLoaderHaveInfo);
            RaisePropertyChanged(() => CanToggleBoxActionsMenu);
        }


        public ICommand ResetBoxDimensionsCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IsBoxActionsMenuVisibile = false;
                    ResetBoxDimentionsLoader.Start();
                });
            }
        }

        private void ResetBoxDimensionsAction()
        {
            Dispatch(Messages.ActionCreator.ResetBoxDimensions(_projectId, _boreholeId, Id));

            RaisePropertyChanged(() => DoesLoaderHaveInfo);
            RaisePropertyChanged(() => CanToggleBoxActionsMenu);
        }

        protected override void Update(AppState state)
        {

            // Looks up this box's editing state by borehole and Id. Each reset section below runs
            // only when DidChange reports a new last status change for that reset.
            var boxSegmentState = state.SegmentDepthEditingState.GetBoxWithId(_boreholeId, Id);

            bool shouldUpdate = false;

            if (DidChange(boxSegmentState.ResetBoxDimensions.LastStatusChange("ResetBoxDimensions")))
            {
                shouldUpdate = true;
                // Shows the dialog only when this view's loader was loading and the operation is
                // now idle, with no exception and a result object, i.e. when a request finishes
                // successfully.
                if (ResetBoxDimentionsLoader.IsLoading && !boxSegmentState.ResetBoxDimensions.IsBusy && boxSegmentState.ResetBoxDimensions.Exception == null && boxSegmentState.ResetBoxDimensions.Object != null)
                {
                    var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(OkayDialogViewModel), null, null), null) as OkayDialogViewModel;
                    vm.Message = $"The request to reset the box dimensions have been successfuly submitted.{Environment.NewLine}Please allow 5 minutes for processing to finish then refresh the page.";
                    vm.Title = "RESET BOX DIMENSIONS REQUEST SUCCESS";
                    this.ShowDialog(vm);
                }

                // Copies the busy flag and error message into the loader on every change. This
                // comes after the success check, which needs the loader's old IsLoading value.
                ResetBoxDimentionsLoader.IsLoading = boxSegmentState.ResetBoxDimensions.IsBusy;
                ResetBoxDimentionsLoader.ErrorMessage = boxSegmentState.ResetBoxDimensions.ExceptionMessage();
            }


            if (DidChange(boxSegmentState.ResetSegments.LastStatusChange("ResetSegments")))
            {
                shouldUpdate = true;
                if (ResetSegmentsLoader.IsLoading && !boxSegmentState.ResetSegments.IsBusy && boxSegmentState.ResetSegments.Exception == null && boxSegmentState.ResetSegments.Object != null)
                {
                    var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(OkayDialogViewModel), null, null), null) as OkayDialogViewModel;
                    vm.Message = $"The request to reset the segments have been successfuly submitted.{Environment.NewLine}Please allow 5 minutes for processing to finish then refresh the page.";
                    vm.Title = "RESET SEGMENTS REQUEST SUCCESS";
                    this.ShowDialog(vm);
                }

                ResetSegmentsLoader.IsLoading = boxSegmentState.ResetSegments.IsBusy;
                ResetSegmentsLoader.ErrorMessage = boxSegmentState.ResetSegments.ExceptionMessage();
            }

            // Raises the derived flags once, whichever reset changed.
            if (shouldUpdate)
            {
                RaisePropertyChanged(() => DoesLoaderHaveInfo);
                RaisePropertyChanged(() => CanToggleBoxActionsMenu);
            }

        }
    }
}
