/*
 * Presents a borehole's captured length and its unit as a measurable value. Both are read live
 * from the borehole state on each get. Update changes no data and only raises change
 * notifications, so bound views re-read the values.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class DepthData : IMeasurable
    {
        private BoreholeState _borehole;

        public string Name { get => "Depth"; }

        public event PropertyChangedEventHandler PropertyChanged;

        public DepthData(BoreholeState borehole)
        {
            _ = borehole ?? throw new ArgumentNullException(nameof(borehole));

            _borehole = borehole;
            Update();            
        }

        private void Update()
        {
            OnPropertyChanged(nameof(Value));
            OnPropertyChanged(nameof(Unit));
        }

        public double Value
        {
            // A missing captured length shows as 0.
            get => _borehole.CapturedLength != null ? _borehole.CapturedLength.Value : 0;
        }

        public string Unit
        {
            // Feet only when IsInFeet is set and true. Null or false gives metres.
            get => _borehole.IsInFeet != null && (bool)_borehole.IsInFeet ? "ft" : "m";
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnResume()
        {
            Update();
        }

        /// <summary>
        /// Sorts by the raw number whatever the unit, so 10 ft and 10 m sort as equal.
        /// </summary>
        public double SortBy => Value;
    }
}
