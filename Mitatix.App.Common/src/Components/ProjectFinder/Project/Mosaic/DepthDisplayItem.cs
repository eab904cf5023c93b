/*
 * Holds one depth interval, From to To, together with start and end percentages whose setters
 * notify listeners only when the value changes. From is fixed at construction, while To can still
 * be reassigned.
 */
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic
{
    public class DepthDisplayItem : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// The constructor does not set these, so both percentages start at 0 until they are
        /// assigned.
        /// </summary>
        private double _startPercentage;
        private double _endPercentage;

        public DepthDisplayItem(double from, double to)
        {
            From = from;
            To = to;
        }
       
        public double From { get; }
        public double To { get; set; }

        public double StartPercentage
        {
            get => _startPercentage;
            set
            {
                // This is an exact double comparison, so any difference at all counts as a change
                // and raises notifications.
                if (_startPercentage == value)
                {
                    return;
                }

                _startPercentage = value;
                RaisePropertyChanged(nameof(StartPercentage));
                RaisePropertyChanged(() => StartPercentage);
            }
        }

        public double EndPercentage
        {
            get => _endPercentage;
            set
            {
                if (_endPercentage == value)
                {
                    return;
                }

                _endPercentage = value;
                RaisePropertyChanged(nameof(EndPercentage));
                RaisePropertyChanged(() => EndPercentage);
            }
        }
    }
}
