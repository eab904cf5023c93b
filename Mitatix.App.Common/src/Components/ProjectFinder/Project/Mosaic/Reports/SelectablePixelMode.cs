/*
 * A bindable option for choosing a PixelMode. It holds a name, a description, a selection flag and
 * a CanUse predicate that tests a SegmentReportDisplayModel. Each setter returns early when the
 * value is unchanged; otherwise it stores the value and raises PropertyChanged with the property
 * name as a literal string.
 */
using System;
using System.ComponentModel;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class SelectablePixelMode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _name;
        private PixelMode _pixelMode;
        private string _description;
        private bool _isSelected;
        /// <summary>
        /// Null until assigned, so code that calls CanUse must handle the unset case.
        /// </summary>
        private Func<SegmentReportDisplayModel, bool> _canUse;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;
                _name = value;
                // The literal must match the property name exactly; renaming the property without
                // changing this string leaves bindings silently stale.
                OnPropertyChanged("Name");
            }
        }

        public PixelMode PixelMode
        {
            get
            {
                return _pixelMode;
            }
            set
            {
                if (_pixelMode == value)
                    return;
                _pixelMode = value;
                OnPropertyChanged("PixelMode");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                OnPropertyChanged("Description");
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
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public Func<SegmentReportDisplayModel, bool> CanUse
        {
            get
            {
                return _canUse;
            }
            // Only code in the same assembly can set the predicate; others can read and call it.
            internal set
            {
                if (Equals(_canUse, value))
                    return;
                _canUse = value;
                // Equals(object, object) on delegates treats two distinct delegates with the same
                // target and method as equal, so such a reassignment raises nothing.
                OnPropertyChanged("CanUse");
            }
        }
    }
}
