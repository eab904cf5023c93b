/*
 * A bindable row for one segment depth series. It exposes the series name, an open command, and a
 * CanOpen flag derived from selection and enablement. Each setter skips unchanged values and
 * raises notifications for its own property and for any derived property that reads it.
 */
using System.ComponentModel;
using System.Windows.Input;
using IXTADOR.Shared.Services.Report.SegmentReport;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class SelectableSegmentReportDisplayModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reads straight through to the series, so it throws NullReferenceException while Series
        /// is null.
        /// </summary>
        public string Name => _series.Name;

        private SegmentDepthSeries _series;
        private ICommand _openNewReport;

        public SegmentDepthSeries Series
        {
            get
            {
                return _series;
            }
            set
            {
                if (Equals(_series, value))
                    return;
                _series = value;
                // Name has no setter of its own, so replacing the series must announce it here.
                OnPropertyChanged("Name");
                OnPropertyChanged("Series");
            }
        }

        public ICommand OpenNewReport
        {
            get
            {
                return _openNewReport;
            }
            set
            {
                if (Equals(_openNewReport, value))
                    return;
                _openNewReport = value;
                OnPropertyChanged("OpenNewReport");
            }
        }


        private bool _isSelected;
        private bool _openSeriesEnabled;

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
                // CanOpen depends on IsSelected, so bindings must be told it may have changed too.
                OnPropertyChanged("CanOpen");
            }
        }

        public bool OpenSeriesEnabled
        {
            get
            {
                return _openSeriesEnabled;
            }
            set
            {
                if (_openSeriesEnabled == value)
                    return;
                _openSeriesEnabled = value;
                // CanOpen also depends on this flag, so both setters that feed it raise its
                // notification.
                OnPropertyChanged("CanOpen");
                OnPropertyChanged("OpenSeriesEnabled");
            }
        }

        /// <summary>
        /// With IsSelected false and OpenSeriesEnabled true this is true; selecting the row or
        /// disabling opening makes it false.
        /// </summary>
        public bool CanOpen => !IsSelected && OpenSeriesEnabled;
    }
}
