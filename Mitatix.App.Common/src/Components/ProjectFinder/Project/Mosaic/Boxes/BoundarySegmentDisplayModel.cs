/*
 * Keeps a boundary segment's on-screen rectangle as percentages of the display area, plus its
 * stacking order and visibility, on top of a from/to range handled by CrossReportDisplayItem. Each
 * setter ignores an unchanged value; otherwise it stores the value and raises change
 * notifications. Width and height are not stored but derived from the two ends on each axis, so
 * changing an end also notifies the derived size. That lets bound views update size and position
 * without the caller raising anything itself.
 */
using Mitatix.App.Common.Components.BoundaryData;
using System;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes
{
    public class BoundarySegmentDisplayModel : CrossReportDisplayItem
    {
        /// <summary>
        /// The range goes straight to the base constructor. Because the visible field starts false,
        /// setting Visible to true here raises a Visible notification during construction.
        /// </summary>
        public BoundarySegmentDisplayModel(double @from, double to) : base(@from, to)
        {
            Visible = true;
        }

        double percentStartX;

        //X positioning
        public double PercentStartX
        {
            get
            {
                return percentStartX;
            }
            set
            {
                // Exact double comparison: a value that differs only by rounding still counts as a
                // change, and NaN never equals itself, so assigning NaN notifies every time.
                if (percentStartX == value)
                {
                    return;
                }

                percentStartX = value;
                // Width depends on both X ends, so it is notified whenever either end changes,
                // before the end itself.
                RaisePropertyChanged(() => PercentWidth);
                RaisePropertyChanged(() => PercentStartX);
            }
        }
        double percentEndX;

        //X positioning
        public double PercentEndX
        {
            get
            {
                return percentEndX;
            }
            set
            {
                if (percentEndX == value)
                {
                    return;
                }

                percentEndX = value;
                RaisePropertyChanged(() => PercentWidth);
                RaisePropertyChanged(() => PercentEndX);
            }
        }

        double percentStartY;

        //Height positioning
        public double PercentStartY
        {
            get
            {
                return percentStartY;
            }
            set
            {
                if (percentStartY == value)
                {
                    return;
                }

                percentStartY = value;
                // Height depends on both Y ends, so it is notified alongside whichever end
                // changed.
                RaisePropertyChanged(() => PercentHeight);
                RaisePropertyChanged(() => PercentStartY);
            }
        }
        double percentEndY;

        //Height positioning
        public double PercentEndY
        {
            get
            {
                return percentEndY;
            }
            set
            {
                if (percentEndY == value)
                {
                    return;
                }

                percentEndY = value;
                RaisePropertyChanged(() => PercentHeight);
                RaisePropertyChanged(() => PercentEndY);
            }
        }

        //Width
        public double PercentWidth
        {
            get
            {
                // The absolute value keeps width positive if the ends are reversed, e.g. start 0.7
                // and end 0.2 give 0.5.
                return System.Math.Abs(PercentEndX - PercentStartX);
            }
        }

        /// <summary>
        /// Height
        /// </summary>
        public double PercentHeight
        {
            get
            {
                // Same as width: start 0.9 and end 0.4 give 0.5.
                return System.Math.Abs(PercentEndY - PercentStartY);
            }
        }

        int zIndex;

        public int ZIndex
        {
            get
            {
                return zIndex;
            }
            set
            {
                // Only a real change in stacking order raises a notification.
                if (zIndex == value)
                {
                    return;
                }

                zIndex = value;
                RaisePropertyChanged(() => ZIndex);
            }
        }

        bool visible;

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible == value)
                {
                    return;
                }

                visible = value;
                RaisePropertyChanged(() => Visible);
            }
        }
    }
}
