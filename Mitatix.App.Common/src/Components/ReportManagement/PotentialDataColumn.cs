/*
 * Holds the bindable selection state of one CSV column: its index and header tuple, whether it is
 * included, whether it is enabled, a percentage flag and a tooltip. Include and Enabled each run a
 * caller-supplied callback after a real change, letting an owner react, for example by recomputing
 * other columns.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ReportManagement
{
    public class PotentialDataColumn : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Item1 is the index passed to the CSV parser and Item2 the header name written to the
        /// heading row.
        /// </summary>
        private Tuple<int, string> _column;
        public Tuple<int, string> Column
        {
            get => _column;
            set
            {
                // Tuple equality compares the items, so assigning an equal tuple raises no
                // notification.
                if (Equals(_column, value))
                    return;
                _column = value;
                RaisePropertyChanged(nameof(Column));
            }
        }

        private bool _include;
        public bool Include
        {
            get => _include;
            set
            {
                if (_include == value) return;
                _include = value;
                RaisePropertyChanged(nameof(Include));
                // The callback runs after the change notification and only when the value actually
                // changed.
                OnIncludeChanged?.Invoke();
            }
        }

        private Action _onEnabledChanged;
        public Action OnEnabledChanged
        {
            get => _onEnabledChanged;
            set
            {
                // Delegate equality compares target and method, so reassigning the same handler
                // raises no notification.
                if (Equals(_onEnabledChanged, value))
                    return;
                _onEnabledChanged = value;
                RaisePropertyChanged(nameof(OnEnabledChanged));
            }
        }

        private Action _onIncludeChanged;
        public Action OnIncludeChanged
        {
            get => _onIncludeChanged;
            set
            {
                if (Equals(_onIncludeChanged, value))
                    return;
                _onIncludeChanged = value;
                RaisePropertyChanged(nameof(OnIncludeChanged));
            }
        }

        private bool _isPercentage;
        public bool IsPercentage
        {
            get => _isPercentage;
            set
            {
                if (_isPercentage == value) return;
                _isPercentage = value;
                RaisePropertyChanged(nameof(IsPercentage));
            }
        }

        private bool _enabled = true;
        public bool Enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                RaisePropertyChanged(nameof(Enabled));
                OnEnabledChanged?.Invoke();
            }
        }

        private string _tooltip;
        public string Tooltip
        {
            get => _tooltip;
            // Only code in the same assembly can set the tooltip; bindings can only read it.
            internal set
            {
                if (string.Equals(_tooltip, value, StringComparison.Ordinal))
                    return;
                _tooltip = value;
                RaisePropertyChanged(nameof(Tooltip));
            }
        }
    }
}
