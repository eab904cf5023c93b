/*
 * A view model for one box in a depth mosaic. It reads start and end depths from a BoxState and
 * holds one overlay image plus a collection of side-by-side images kept sorted by DisplayGrouping.
 * It passes visibility, hover, depth-point and quality changes on to all of those images. Height
 * is AspectRatio times the last positive width given to UpdateHeightForWidth. The constructor
 * compares this box's start with the previous box's end to decide whether to show the start depth.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public class BoxDisplayModel : MvxNotifyPropertyChanged, IHeightMeasurer
    {
        /// <summary>
        /// BoxStart and BoxEnd read this on every access, so they are not cached in this class.
        /// </summary>
        private readonly BoxState _box;

        public string _id { get; set; }

        public string BoxName { get; set; }

        public double? BoxStart => _box.BoxStart;

        public double? BoxEnd => _box.BoxEnd;

        /// <summary>
        /// IsBefore and IsInBox return false unless both ends are present.
        /// </summary>
        public bool HasDepth => (BoxStart != null && BoxEnd != null);

        /// <summary>
        /// Set only by the constructor, when a gap to the previous box is detected; otherwise it
        /// stays null.
        /// </summary>
        public string MissingDepthTooltip { get; }

        private bool _showEndDepth;
        private bool _showBoxName;
        private double _width;
        private double _aspectRatio;
        private bool _isVisible;
        /// <summary>
        /// Holds the enum default until SetQuality changes it; AddGroupedImage applies it to each
        /// new image.
        /// </summary>
        private DisplayQuality _quality;
        private TrayOverlayImageViewModel _image;
        private bool _overlay;

        public double AspectRatio { get => _aspectRatio; set => _aspectRatio = value; }

        /// <summary>
        /// Non-positive widths are ignored, so Height keeps its last value. Example: AspectRatio
        /// 1.5 and width 200 give Height 300. The notification is raised only when the height
        /// actually changes.
        /// </summary>
        public void UpdateHeightForWidth(double width)
        {
            if (width <= 0)
            {
                return;
            }

            _width = width;

            var height = AspectRatio * _width;

            if (height != Height)
            {
                Height = height;
                RaisePropertyChanged(() => Height);
            }
        }

        /// <summary>
        /// Stays 0 until UpdateHeightForWidth has been called with a positive width.
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// The width argument is not used; the result is the Height stored by the last
        /// UpdateHeightForWidth call.
        /// </summary>
        public double DisplayHeightFor(double width)
        {
            return Height;
        }

        /// <summary>
        /// The "0.##" format shows at most two decimals and no trailing zeros: 12.50 gives "12.5"
        /// and 3.456 gives "3.46". The result is null when the depth is null.
        /// </summary>
        public string FormattedBoxStart => BoxStart?.ToString("0.##");

        public string FormattedBoxEnd => BoxEnd?.ToString("0.##");
        /// <summary>
        /// Each underscore becomes a line break, so "A_B" shows on two lines.
        /// </summary>
        public string FormattedBoxName => BoxName?.Replace("_", "\n");

        public bool ShowStartDepth { get; }

        public TrayOverlayImageViewModel Image => _image;

        public bool ShowEndDepth
        {
            get => _showEndDepth;
            set
            {
                if (value == _showEndDepth)
                {
                    return;
                }

                _showEndDepth = value;
                RaisePropertyChanged(() => ShowEndDepth);
            }
        }

        public bool OverlayImages
        {
            get => _overlay;
            set
            {
                if (value == _overlay)
                {
                    return;
                }

                _overlay = value;
                RaisePropertyChanged(() => OverlayImages);
                
            }
        }

        /// <summary>
        /// AddGroupedImage keeps this in ascending DisplayGrouping order.
        /// </summary>
        private ObservableCollection<TraySideBySideImageViewModel> _groupedImages =
            new ObservableCollection<TraySideBySideImageViewModel>();
        
        public ObservableCollection<TraySideBySideImageViewModel> GroupedImages => _groupedImages;
        
        public bool ShowBoxName
        {
            get => _showBoxName;
            set
            {
                if (value == _showBoxName)
                {
                    return;
                }

                _showBoxName = value;
                RaisePropertyChanged(() => ShowBoxName);
            }
        }

        public BoxDisplayModel(BoxState box, TrayOverlayImageViewModel imageViewModel, double? previousBoxEnd = null)
        {
            _id = box._id;
            if (box.Name != null)
            {
                BoxName = box.Name;
            }

            _box = box;
            _image = imageViewModel;
            // 0.01 is the tolerance for a contiguous box. Previous end 10.0 with start 10.005
            // hides the start depth. Previous end 10 with start 12 shows it, with the tooltip
            // "Missing Depth: 10 - 12". If BoxStart is null but previousBoxEnd is set, the
            // difference is null, the code uses 0, and the start is hidden.
            ShowStartDepth = previousBoxEnd == null || System.Math.Abs((box.BoxStart - previousBoxEnd) ?? 0) > 0.01;
            if (previousBoxEnd != null && ShowStartDepth)
            {
                MissingDepthTooltip = string.Format("Missing Depth: {0:0.##} - {1}", previousBoxEnd.Value, FormattedBoxStart);
            }
        }

        public bool IsBefore(double depth)
        {
            if (!HasDepth)
            {
                return false;
            }

            return depth < BoxStart.Value;
        }

        public bool IsInBox(double depth)
        {
            if (!HasDepth)
            {
                return false;
            }

            // Both ends are inclusive, so a depth equal to a shared boundary matches both
            // neighbouring boxes.
            return ((depth >= BoxStart.Value) && (depth <= BoxEnd.Value));
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                // The new value is pushed to the overlay image and to every grouped image.
                _image.IsVisible = _isVisible;
                foreach (var item in _groupedImages)
                {
                    item.IsVisible = _isVisible;
                }

                RaisePropertyChanged(() => IsVisible);
                // Image and GroupedImages are announced again only when the box becomes visible.
                if (_isVisible)
                {
                    RaisePropertyChanged(() => Image);
                    RaisePropertyChanged(() => GroupedImages);
                }
            }
        }

        public System.Action Selected { get; internal set; }

        public void ShowDepthPoints(bool value)
        {
            _image.ShowDepthPointsSelected = value;
            foreach (var item in GroupedImages)
            {
                item.ShowDepthPointsSelected = value;
            }
        }

        /// <summary>
        /// The new item first receives the box's current visibility and quality. It is then
        /// inserted before the first item with a larger DisplayGrouping. Example: with [1,3],
        /// inserting 2 gives [1,2,3]; inserting 3 appends it after the existing 3.
        /// </summary>
        public void AddGroupedImage(TraySideBySideImageViewModel viewModel)
        {
            viewModel.IsVisible = IsVisible;
            viewModel.SetImageQuality(_quality);
            for (int i = 0; i < _groupedImages.Count; i++)
            {
                if (_groupedImages[i].DisplayGrouping > viewModel.DisplayGrouping)
                {
                    _groupedImages.Insert(i, viewModel);
                    return;
                }
            }
            _groupedImages.Add(viewModel);
        }

        public void RemoveGroupedImage(TraySideBySideImageViewModel viewModel)
        {
            _groupedImages.Remove(viewModel);
        }

        public List<int> CurrentDisplayGroups()
        {
            // The result is in collection order, which is ascending DisplayGrouping.
            return _groupedImages.Select(x => x.DisplayGrouping).ToList();
        }

        public void HoverOut()
        {
            _image.HoverOut();
            foreach (var image in _groupedImages)
            {
                image.HoverOut();
            }
        }

        public void HoverOverAtDepth(double depth)
        {
            _image.HoverOverAtDepth(depth);
            foreach (var image in _groupedImages)
            {
                image.HoverOverAtDepth(depth);
            }
        }

        public void SetQuality(DisplayQuality displayQuality)
        {
            if (displayQuality == _quality)
            {
                return;
            }

            // A ratio below 1 uses the requested quality, and 1 or more forces High. Example: with
            // AspectRatio 1.2, a Low request applies High. The early return compares against the
            // stored value, so under a forced High a repeated Low request still reapplies High.
            if (AspectRatio < 1)
            {
                _quality = displayQuality;
            }
            else
            {
                _quality = DisplayQuality.High;
            }

            _image.SetImageQuality(_quality);
            foreach (var image in _groupedImages)
            {
                image.SetImageQuality(_quality);
            }
        }

        public List<TraySideBySideImageViewModel> GroupsNotIn(List<int> displayGoups)
        {
            // Returns the grouped images whose DisplayGrouping is not in the given list; the
            // collection itself is not changed.
            return _groupedImages.Where(x => !displayGoups.Contains(x.DisplayGrouping)).ToList();
        }
    }
}
