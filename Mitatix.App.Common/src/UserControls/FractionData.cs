/*
 * Holds a numerator and an optional denominator that bindings can observe; each setter stores only
 * a changed value and then raises PropertyChanged with the property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mitatix.App.Common.UserControls
{
    public class FractionData : IFractionData
    {
        private int _numerator;
        private int? _denominator;
        public event PropertyChangedEventHandler PropertyChanged;
        public int Numerator
        {
            get => _numerator;
            set
            {
                if (_numerator != value)
                {
                    _numerator = value;
                    OnPropertyChanged();
                }
            }
        }

        public int? Denominator
        {
            get => _denominator;
            set
            {
                // Returns early when the old and new values match, including when both are null,
                // so no notification fires.
                if (int.Equals(_denominator, value)) return;
                if (_denominator != value)
                {
                    _denominator = value;
                    OnPropertyChanged();
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public FractionData()
        {

        }
        /// <summary>
        /// Writes the fields directly, so constructing an instance raises no PropertyChanged; a
        /// denominator that is left out stays null.
        /// </summary>
        public FractionData(int numerator, int? denominator = null)
        {
            _numerator = numerator;
            _denominator = denominator;
        }
    }
}
