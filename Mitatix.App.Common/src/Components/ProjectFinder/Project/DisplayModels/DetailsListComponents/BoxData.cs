/*
 * Wraps a BoreholeState as a fraction row that shows only a box count and has no denominator.
 * Setting Borehole raises change notices for every value derived from it. The constructor then
 * copies the borehole's capture dates, and OnResume re-announces the displayed values so bound
 * views read them again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class BoxData : IFractionData, INotifyPropertyChanged, INewerBaseDependency
    {

        /// <summary>
        /// Backing value for CaptureDates; it stays null until UpdateCaptureDates finds both a
        /// latest and an oldest date on the borehole.
        /// </summary>
        private CaptureDates captureDates;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Numerator => BoxCount;

        public int? Denominator => null;


        public CaptureDates CaptureDates
        {
            get
            {
                return captureDates;
            }
            set
            {
                if (object.Equals(captureDates, value))
                {
                    return;
                }
                captureDates = value;
                OnPropertyChanged(nameof(CaptureDates));
            }
        }

        public string Name { get; } = "Box";

        private BoreholeState borehole;

        public BoxData(BoreholeState borehole)
        {

            // The null check matters because BoxCount and UpdateCaptureDates dereference Borehole
            // without guarding it.
            Borehole = borehole ?? throw new ArgumentNullException(nameof(borehole));

            UpdateCaptureDates();

        }

        public BoreholeState Borehole
        {
            get
            {
                return borehole;
            }
            set
            {
                if (object.Equals(borehole, value))
                {
                    return;
                }
                borehole = value;
                OnPropertyChanged(nameof(BoxCount));
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(Borehole));
            }
        }

        /// <summary>
        /// An explicit count on the borehole wins over the size of its box list: BoxCount null with
        /// five boxes gives 5, and both missing gives 0.
        /// </summary>
        public int BoxCount => Borehole.BoxCount ?? Borehole.Boxes?.Count ?? 0;

        public IComparable SortBy => (IComparable)BoxCount;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Leaves the current dates untouched unless the borehole has capture dates with both ends
        /// set, so partial data never replaces an existing range.
        /// </summary>
        public void UpdateCaptureDates()
        {
            if (Borehole.CaptureDetails?.CaptureDates == null ||
                Borehole.CaptureDetails.CaptureDates.Latest == null ||
                Borehole.CaptureDetails.CaptureDates.Oldest == null)
            {
                return;
            }

            CaptureDates = Borehole.CaptureDetails.CaptureDates;

            // Raised again here even when the setter already announced the change, or skipped it
            // because the value was equal.
            OnPropertyChanged(nameof(CaptureDates));
        }

        public void OnResume()
        {
            OnPropertyChanged(nameof(BoxCount));
            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
        }
    }
}
