using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    /// <summary>
    /// The depth side of the holder: its limits, its visible window and the highlight, each
    /// handed on to every report column it holds.
    /// </summary>
    public partial class BoreholeReportHolder
    {
        /// <summary>
        /// Moves the outer depth limits of the holder and of every column, not the visible window.
        /// </summary>
        public void ChangeDepthLimits(double min, double max)
        {
            MinDepth = min;
            MaxDepth = max;

            foreach (var item in Items)
            {
                item.ChangeDepthLimits(min, max);
            }

            RaisePropertyChanged(() => IsZoomed);
        }

        /// <summary>
        /// Shows the given window, kept inside the depth limits, in the holder and every column.
        /// </summary>
        public void ChangeVisibleDepth(double start, double end)
        {
            VisibleStartDepth = Math.Max(start, MinDepth);
            VisibleEndDepth = Math.Min(end, MaxDepth);

            foreach (var item in Items)
            {
                item.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);
            }

            UpdateIndicatorPositions();
            RaisePropertyChanged(() => IsZoomed);
        }

        /// <summary>
        /// Marks the depth window from start to end, for example the window another borehole shows.
        /// </summary>
        public void SetHighlight(double start, double end)
        {
            _highlightDepthStart = start;
            _highlightDepthEnd = end;
            ShowHighlight = true;
            UpdateIndicatorPositions();
        }

        /// <summary>
        /// True when the visible window shows less than the depth limits.
        /// </summary>
        public bool IsZoomed => VisibleStartDepth > MinDepth || VisibleEndDepth < MaxDepth;

        /// <summary>
        /// True when a hover depth is set and falls inside the visible window.
        /// </summary>
        public bool HasDepthIndicator => _hoverDepth != -1 && DepthIndicatorPercentage >= 0 && DepthIndicatorPercentage <= 1;
    }
}
