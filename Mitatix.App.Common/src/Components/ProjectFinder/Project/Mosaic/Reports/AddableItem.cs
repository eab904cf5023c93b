/*
 * A bindable description of a report that can be added, exposing its names, type, product,
 * sensors, flags and commands to the UI. Every setter returns early when the new value equals the
 * stored one; otherwise it stores the value and raises a change notification. Because of that
 * check, bindings refresh only on real changes. NameForOrder is derived from Name and
 * OverrideOrderWithName, so both of those setters raise it as well. The commands and the sensor
 * callback are assigned from outside, and the item only holds them for binding.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    public class AddableItem : MvxNotifyPropertyChanged
    {
        private string _name;
        private string _aliasName;
        private string _type;
        private ReportType _reportType;
        private string _overrideOrderWithName;
        private string _productId;
        private bool _isRgbReport;
        private bool _isClusterReport;
        private bool _isImported;
        private bool _canShowOnCore;
        private bool _canShowAsBackground;
        private bool _isVisibleOnCore;
        private bool _isVisibleAsBackground;
        private ICommand _toggleBackgroundVisibility;
        private ICommand _toggleLayerVisibility;
        private bool _isPrivate;
        private bool _isShared;
        private IEnumerable<Sensor> _sensors;
        private ICommand _addCommand;
        private Action<Sensor> _addSpecificSensor;

        public string Name
        {
            get => _name;
            set
            {
                // The static string.Equals compares by value and accepts nulls, so setting null
                // over null, or "A" over an equal "A", raises nothing.
                if (string.Equals(_name, value))
                    return;

                _name = value;
                // NameForOrder falls back to Name, so a rename must notify it as well. Without
                // this, any list sorted by NameForOrder would keep the old position.
                RaisePropertyChanged(() => NameForOrder);
                RaisePropertyChanged(() => Name);
            }
        }
        public string AliasName
        {
            get => _aliasName;
            set
            {
                if (string.Equals(_aliasName, value))
                    return;

                _aliasName = value;
                RaisePropertyChanged(() => AliasName);
            }
        }
        public string Type
        {
            get => _type;
            set
            {
                if (string.Equals(_type, value))
                    return;

                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }
        public ReportType ReportType
        {
            get => _reportType;
            set
            {
                if (_reportType == value)
                    return;

                _reportType = value;
                RaisePropertyChanged(() => ReportType);
            }
        }
        public string ProductId
        {
            get => _productId;
            set
            {
                if (string.Equals(_productId, value))
                    return;

                _productId = value;
                RaisePropertyChanged(() => ProductId);
            }
        }
        public IEnumerable<Sensor> Sensors
        {
            get => _sensors;
            set
            {
                // object.Equals defers to the runtime type; for collections that don't override
                // Equals this is a reference check. A new sequence holding the same sensors still
                // counts as a change, while changing the same collection in place raises nothing.
                if (Equals(_sensors, value))
                    return;

                _sensors = value;
                RaisePropertyChanged(() => Sensors);
            }
        }
        public ICommand AddCommand
        {
            get => _addCommand;
            set
            {
                if (Equals(_addCommand, value))
                    return;

                _addCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }
        public Action<Sensor> AddSpecificSensor
        {
            get => _addSpecificSensor;
            set
            {
                // Delegates compare equal only when they have the same method and target.
                // Assigning a freshly created lambda is therefore normally treated as a change.
                if (Equals(_addSpecificSensor, value))
                    return;

                _addSpecificSensor = value;
                RaisePropertyChanged(() => AddSpecificSensor);
            }
        }
        public string OverrideOrderWithName
        {
            get => _overrideOrderWithName;
            set
            {
                if (string.Equals(_overrideOrderWithName, value))
                    return;

                _overrideOrderWithName = value;
                // The override takes precedence in NameForOrder, so changing it alters the
                // ordering key even when Name stays the same.
                RaisePropertyChanged(() => NameForOrder);
                RaisePropertyChanged(() => OverrideOrderWithName);
            }
        }
        /// <summary>
        /// Only null falls through to Name. For example, an override of null with Name "Depth"
        /// gives "Depth", while an empty-string override gives "" and replaces the name.
        /// </summary>
        public string NameForOrder => OverrideOrderWithName ?? Name;
        public bool IsRgbReport
        {
            get => _isRgbReport;
            set
            {
                if (_isRgbReport == value)
                    return;

                _isRgbReport = value;
                RaisePropertyChanged(() => IsRgbReport);
            }
        }
        public bool IsClusterReport
        {
            get => _isClusterReport;
            set
            {
                if (_isClusterReport == value)
                    return;

                _isClusterReport = value;
                RaisePropertyChanged(() => IsClusterReport);
            }
        }
        public bool IsImported
        {
            get => _isImported;
            set
            {
                if (_isImported == value)
                    return;

                _isImported = value;
                RaisePropertyChanged(() => IsImported);
            }
        }
        public bool CanShowOnCore
        {
            get => _canShowOnCore;
            set
            {
                if (_canShowOnCore == value)
                    return;

                _canShowOnCore = value;
                RaisePropertyChanged(() => CanShowOnCore);
            }
        }
        public bool CanShowAsBackground
        {
            get => _canShowAsBackground;
            set
            {
                if (_canShowAsBackground == value)
                    return;

                _canShowAsBackground = value;
                RaisePropertyChanged(() => CanShowAsBackground);
            }
        }
        public bool IsVisibleOnCore
        {
            get => _isVisibleOnCore;
            set
            {
                // Nothing here ties this flag to CanShowOnCore; the setter stores true even when
                // CanShowOnCore is false.
                if (_isVisibleOnCore == value)
                    return;

                _isVisibleOnCore = value;
                RaisePropertyChanged(() => IsVisibleOnCore);
            }
        }
        public bool IsVisibleAsBackground
        {
            get => _isVisibleAsBackground;
            set
            {
                // This flag is independent of CanShowAsBackground and of IsVisibleOnCore; each is
                // set and notified on its own.
                if (_isVisibleAsBackground == value)
                    return;

                _isVisibleAsBackground = value;
                RaisePropertyChanged(() => IsVisibleAsBackground);
            }
        }
        public ICommand ToggleBackgroundVisibility
        {
            get => _toggleBackgroundVisibility;
            set
            {
                // The item only stores the command. What executing it changes, including
                // IsVisibleAsBackground, depends on whoever assigns it.
                if (Equals(_toggleBackgroundVisibility, value))
                    return;

                _toggleBackgroundVisibility = value;
                RaisePropertyChanged(() => ToggleBackgroundVisibility);
            }
        }
        public ICommand ToggleLayerVisibility
        {
            get => _toggleLayerVisibility;
            set
            {
                if (Equals(_toggleLayerVisibility, value))
                    return;

                _toggleLayerVisibility = value;
                RaisePropertyChanged(() => ToggleLayerVisibility);
            }
        }
        public bool IsPrivate
        {
            get => _isPrivate;
            set
            {
                if (_isPrivate == value)
                    return;

                _isPrivate = value;
                RaisePropertyChanged(() => IsPrivate);
            }
        }
        public bool IsShared
        {
            get => _isShared;
            set
            {
                if (_isShared == value)
                    return;

                _isShared = value;
                RaisePropertyChanged(() => IsShared);
            }
        }

        public static readonly AddableItem Default;
    }
}
