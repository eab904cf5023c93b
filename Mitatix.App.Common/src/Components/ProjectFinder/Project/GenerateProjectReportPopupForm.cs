/*
 * Bindable view models for a report export form: a report type with its interval and sensor
 * choices, the named option list those choices use, and a borehole row that can be checked or
 * disabled. Each setter ignores a value that has not changed and otherwise raises MvvmCross change
 * notifications. Changing the selected interval or sensor invokes the GetBoreholes delegate;
 * Export is only stored and announced here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project
{
    /// <summary>
    /// One report type in the form; its string properties compare ordinally, so a change of case
    /// alone counts as a change.
    /// </summary>
    public class Exportable : MvxNotifyPropertyChanged
    {
        string _id;
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal))
                    return;

                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal))
                    return;

                _displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        string _reportTypeDescription;
        public string ReportTypeDescription
        {
            get => _reportTypeDescription;
            set
            {
                if (string.Equals(_reportTypeDescription, value, StringComparison.Ordinal))
                    return;

                _reportTypeDescription = value;
                RaisePropertyChanged(() => ReportTypeDescription);
            }
        }

        /// <summary>
        /// Each interval option pairs an interval name with that interval's BoreholeReportInfo
        /// entries. A null value means there are no intervals, which HasIntervals reports.
        /// </summary>
        ExportableOption<KeyValuePair<string, IEnumerable<BoreholeReportInfo>>> _intervals;
        public ExportableOption<KeyValuePair<string, IEnumerable<BoreholeReportInfo>>> Intervals
        {
            get => _intervals;
            set
            {
                // ExportableOption does not override equality, so this compares references: a new
                // option object with the same content still raises notifications.
                if (Equals(_intervals, value))
                    return;

                _intervals = value;
                // HasIntervals has no setter and is derived from Intervals, so its change is
                // announced here.
                RaisePropertyChanged(() => HasIntervals);
                RaisePropertyChanged(() => Intervals);
            }
        }

        KeyValuePair<string, IEnumerable<BoreholeReportInfo>> _selectedInterval;
        public KeyValuePair<string, IEnumerable<BoreholeReportInfo>> SelectedInterval
        {
            get => _selectedInterval;
            set
            {
                // KeyValuePair is a struct compared field by field, so choosing the same name with
                // the same collection instance is ignored. The starting selection is the default
                // pair, with a null key and a null value.
                if (_selectedInterval.Equals(value))
                    return;

                _selectedInterval = value;
                RaisePropertyChanged(() => SelectedInterval);

                // The notification is raised before GetBoreholes runs, so the handler already sees
                // the new interval; with no delegate set, nothing reloads.
                GetBoreholes?.Invoke();
            }
        }

        public bool HasIntervals => Intervals != null;

        ExportableOption<KeyValuePair<string, Sensor>> _sensors;
        public ExportableOption<KeyValuePair<string, Sensor>> Sensors
        {
            get => _sensors;
            set
            {
                if (Equals(_sensors, value))
                    return;

                _sensors = value;

                RaisePropertyChanged(() => Sensors);


            }
        }

        KeyValuePair<string, Sensor> _selectedSensor;
        public KeyValuePair<string, Sensor> SelectedSensor
        {
            get => _selectedSensor;
            set
            {
                if (_selectedSensor.Equals(value)) return;
                _selectedSensor = value;

                RaisePropertyChanged(() => SelectedSensor);
                GetBoreholes?.Invoke();

            }
        }

        /// <summary>
        /// Takes no arguments, so any reload has to read the current selections from this object
        /// when it is called.
        /// </summary>
        Action _getBoreholes;
        public Action GetBoreholes
        {
            get => _getBoreholes;
            set
            {
                if (Equals(_getBoreholes, value))
                    return;

                _getBoreholes = value;
                RaisePropertyChanged(() => GetBoreholes);
            }
        }

        Action _export;
        public Action Export
        {
            get => _export;
            set
            {
                if (Equals(_export, value))
                    return;

                _export = value;
                RaisePropertyChanged(() => Export);
            }
        }
    }

    /// <summary>
    /// Options starts as an empty collection, so it is null only if a caller assigns null.
    /// </summary>
    public class ExportableOption<T>
    {
        public string Name { get; set; }
        public ObservableCollection<T> Options { get; set; }= new ObservableCollection<T>();
    }

    /// <summary>
    /// Borehole row whose Tooltip is derived from DisplayName and IsEnabled, which is why both of
    /// those setters also announce Tooltip.
    /// </summary>
    public class ExportableBorehole: MvxNotifyPropertyChanged
    {
        string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if(string.Equals(_displayName, value, StringComparison.Ordinal))
                    return;

                _displayName = value;
                RaisePropertyChanged(()=> Tooltip);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        string _boreholeId;
        public string BoreholeId
        {
            get => _boreholeId;
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
                    return;

                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;

                _isChecked = value;
                RaisePropertyChanged(()=>IsChecked);
            }
        }

        bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                    return;

                _isEnabled = value;
                RaisePropertyChanged(()=> Tooltip);
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// Null while enabled, which means no tooltip. When disabled it builds a sentence: a
        /// DisplayName of "CPT log" gives "This borehole does not contain a CPT log".
        /// </summary>
        public string Tooltip
        {
            get
            {
                return IsEnabled ? null : $"This borehole does not contain a {DisplayName}";
            }
        }
    }
}
