/*
 * A depth interval, with from and to passed to the base, that carries a background colour and a
 * title for display. Both values notify on change.
 */
using IXTADOR.Shared.Services.General.Colour;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class BoundaryDisplay : DepthDisplayItem
    {
        private IHaveColour _backgroundColour;
        private string _title;

        public BoundaryDisplay(double from, double to) : base(from, to)
        {
        }

        public IHaveColour BackgroundColour
        {
            get => _backgroundColour;
            set
            {
                if (Equals(_backgroundColour, value))
                    return;

                _backgroundColour = value;
                RaisePropertyChanged(() => BackgroundColour);
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// The setter ignores assigning the same colour instance. Calling this re-raises the
        /// notification when that instance's own colour has changed.
        /// </summary>
        public void NotifyColourChange() => RaisePropertyChanged(() => BackgroundColour);
    }
}
