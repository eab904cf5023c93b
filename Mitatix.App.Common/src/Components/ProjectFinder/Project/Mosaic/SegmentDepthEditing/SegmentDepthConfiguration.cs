/*
 * View model holding the depth overlay opacity, which starts at 0.5 and raises a change
 * notification only when a different value is set.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    public class SegmentDepthConfiguration : MvxViewModel
    {
        private double _overlayOpacity = 0.5;
        public double OverlayOpacity
        {
            get => _overlayOpacity;
            set
            {
                if (_overlayOpacity == value) return;
                _overlayOpacity = value;
                RaisePropertyChanged(() => OverlayOpacity);
            }
        }
    }
}
