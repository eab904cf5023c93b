/*
 * Bindable view item for one classification class number, holding its selection flags, display
 * colour and a three-state data flag. Each setter returns early when the value is unchanged, so
 * PropertyChanged fires only on real changes.
 */
using IXTADOR.Shared.Services.General;
using IXTADOR.Shared.Services.General.Colour;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels
{
    public class ClassNumber : MvxNotifyPropertyChanged, ISelectableListItem
    {
        private int _number;
        private bool _isSelected;
        private bool _shadowSelected;
        private IHaveColour _colour;
        /// <summary>
        /// Three states read by EditableMineralClassMappingDisplay: true is shown as available,
        /// false as zero reflectance values, and null as unable to load. The collection ToOriginal
        /// drops only a class whose value is false.
        /// </summary>
        private bool? _hasData;

        public int Number
        {
            get
            {
                return _number;
            }
            set
            {
                if (_number == value) return;
                _number = value;
                RaisePropertyChanged(() => Number);
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
        public bool ShadowSelected
        {
            get
            {
                return _shadowSelected;
            }
            set
            {
                if (_shadowSelected == value) return;
                _shadowSelected = value;
                RaisePropertyChanged(() => ShadowSelected);
            }
        }
        public IHaveColour Colour
        {
            get
            {
                return _colour;
            }
            set
            {
                // The static Equals is used so that a null current or new colour is compared
                // without throwing; with both non-null it calls the colour's own Equals.
                if (Equals(_colour, value)) return;
                _colour = value;
                RaisePropertyChanged(() => Colour);
            }
        }

        public bool? HasData
        {
            get
            {
                return _hasData;
            }
            set
            {
                // Both nullable values are boxed, so null to null counts as equal and raises
                // nothing, and null to false counts as a change.
                if (Equals(_hasData, value)) return;
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }
    }
}
