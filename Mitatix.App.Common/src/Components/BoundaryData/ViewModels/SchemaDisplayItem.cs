/*
 * Bindable legend entry for one boundary schema. It copies the display fields from a
 * CrossReportDisplayItem and raises change notifications, including for the derived HasPattern and
 * WpfImagePath when Pattern or PatternColour change.
 */
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.BoundaryData.ViewModels
{
    public class SchemaDisplayItem : MvxNotifyPropertyChanged
    {
        public SchemaDisplayItem()
        {
        }

        /// <summary>
        /// ShortCode is not copied and stays null, and IsHighlighting starts false.
        /// </summary>
        public SchemaDisplayItem(CrossReportDisplayItem item)
        {
            BackgroundColour = item.BackgroundColour;
            Title = item.Title;
            Pattern = item.Pattern;
            PatternColour = item.PatternColour;
            // BoundaryLegendViewModel compares this Id with the hovered item's SchemaId to set
            // IsHighlighting.
            Id = item.SchemaId;
        }
        
        private string _id;
        public string Id
        {
            get { return _id; }
            set
            {
                // An ordinal string comparison, so assigning equal text raises no notification.
                if (string.Equals( _id, value)) { return; }
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        private IHaveColour _backgroundColour;
        public IHaveColour BackgroundColour
        {
            get { return _backgroundColour; }
            set
            {
                // The static Equals uses the colour object's own Equals override if it has one,
                // otherwise reference equality.
                if (Equals(_backgroundColour, value)) { return; }
                _backgroundColour = value;
                RaisePropertyChanged(() => BackgroundColour);

            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals( _title, value)) { return; }
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _shortCode;
        public string ShortCode
        {
            get { return _shortCode; }
            set
            {
                if (string.Equals( _shortCode, value)) { return; }
                _shortCode = value;
                RaisePropertyChanged(() => ShortCode);
            }
        }

        private bool _isHighlighting;
        /// <summary>
        /// Set by BoundaryLegendViewModel on each data or pointer change.
        /// </summary>
        public bool IsHighlighting
        {
            get { return _isHighlighting; }
            set
            {
                if (_isHighlighting == value) { return; }
                _isHighlighting = value;
                RaisePropertyChanged(() => IsHighlighting);

            }
        }

        private IHaveColour _patternColour;
        public IHaveColour PatternColour
        {
            get { return _patternColour; }
            set
            {
                if (Equals(_patternColour, value)) { return; }
                _patternColour = value;
                // WpfImagePath depends on the colour being non-null, so it is raised here.
                // HasPattern depends only on Pattern and is not.
                RaisePropertyChanged(() => WpfImagePath);
                RaisePropertyChanged(() => PatternColour);
            }
        }

        private string _pattern;
        public string Pattern
        {
            get { return _pattern; }
            set
            {
                if (string.Equals( _pattern, value)) { return; }
                _pattern = value;
                // Raises both derived properties before Pattern itself, since both read it.
                RaisePropertyChanged(() => HasPattern);
                RaisePropertyChanged(() => WpfImagePath);
                RaisePropertyChanged(() => Pattern);
            }
        }

        /// <summary>
        /// False for null or "". WpfImagePath checks only for null, so an empty pattern with a
        /// colour gives the LithoImages folder path with no file name.
        /// </summary>
        public bool HasPattern => !string.IsNullOrEmpty(Pattern);

        /// <summary>
        /// Yields a pack URI into the Mitatix assembly's LithoImages folder, e.g. pattern "x.png"
        /// gives "/Mitatix;component/Assets/LithoImages/x.png"; null unless both pattern and colour
        /// are set.
        /// </summary>
        public string WpfImagePath => (Pattern != null) && (PatternColour != null) ? "/Mitatix;component/Assets/LithoImages/" + Pattern : null;
    }
}
