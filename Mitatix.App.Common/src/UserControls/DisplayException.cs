/*
 * Holds one exception for data binding and raises PropertyChanged for Exception whenever a
 * different exception is assigned.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mitatix.App.Common.UserControls
{
    public class DisplayException : INotifyPropertyChanged
    {
        private Exception _exception;
        public Exception Exception
        {
            get { return _exception; }
            set
            {
                // Object.Equals treats two nulls or the same instance as equal, so reassigning
                // either raises no notification.
                if (Equals(_exception, value)) return;
                _exception = value;
                OnPropertyChanged();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
