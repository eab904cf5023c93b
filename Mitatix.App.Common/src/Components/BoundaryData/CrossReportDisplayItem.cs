/*
 * Holds the bindable display state of one cross-report row placed on a boundary span given by
 * from/to values. It raises change notifications through the base class whenever a property
 * actually changes. Each setter returns early on an equal value, so bindings refresh only on real
 * changes. Setting Pattern also refreshes the derived HasPattern and WpfImagePath. Setting a
 * non-null ViewPropertiesAction builds the ViewZonePropertiesCommand that a view binds to, so that
 * action must be assigned before the command exists.
 */
using System;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.BoundaryData
{
    public class CrossReportDisplayItem : BoundaryDisplay
    {
        private string _shortCode;
        private object _source;
        private string _schemaId;
        private string _sourceId;
        private string _description;
        private double? _tempFrom;
        private double? _tempTo;
        private bool _isEditable;
        private IHaveColour _patternColour;
        private string _pattern;

        public string ShortCode
        {
            get { return _shortCode; }
            set
            {
                // String setters compare case-insensitively under the current culture, so changing
                // only letter case, such as "ab" to "AB", keeps the old text and raises no
                // notification.
                if (string.Equals(_shortCode, value, StringComparison.CurrentCultureIgnoreCase))
                    return;
                _shortCode = value;
                RaisePropertyChanged(() => ShortCode);
            }
        }

        public object Source
        {
            get { return _source; }
            set
            {
                // This uses object.Equals, so a different instance that compares equal through its
                // own Equals override is not stored.
                if (Equals(_source, value))
                    return;
                _source = value;
                RaisePropertyChanged(() => Source);
            }
        }

        public string SchemaId
        {
            get { return _schemaId; }
            set
            {
                if (string.Equals(_schemaId, value, StringComparison.CurrentCultureIgnoreCase))
                    return;
                _schemaId = value;
                RaisePropertyChanged(() => SchemaId);
            }
        }
        public string SourceId
        {
            get { return _sourceId; }
            set
            {
                if (string.Equals(_sourceId, value, StringComparison.CurrentCultureIgnoreCase))
                    return;
                _sourceId = value;
                RaisePropertyChanged(() => SourceId);
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.CurrentCultureIgnoreCase))
                    return;
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public double? TempFrom
        {
            get { return _tempFrom; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing a set temperature does notify.
                if (Nullable.Equals(_tempFrom, value))
                    return;
                _tempFrom = value;
                RaisePropertyChanged(() => TempFrom);
            }
        }

        public double? TempTo
        {
            get { return _tempTo; }
            set
            {
                if (Nullable.Equals(_tempTo, value))
                    return;
                _tempTo = value;
                RaisePropertyChanged(() => TempTo);
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable == value)
                    return;
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
            }
        }

        public IHaveColour PatternColour
        {
            get { return _patternColour; }
            set
            {
                if (Equals(_patternColour, value))
                    return;
                _patternColour = value;
                RaisePropertyChanged(() => PatternColour);
            }
        }

        public string Pattern
        {
            get { return _pattern; }
            set
            {
                if (string.Equals(_pattern, value, StringComparison.CurrentCultureIgnoreCase))
                    return;
                _pattern = value;
                // The derived properties are announced together with Pattern because they have no
                // setters of their own and read Pattern on demand.
                RaisePropertyChanged(() => HasPattern);
                RaisePropertyChanged(() => WpfImagePath);
                RaisePropertyChanged(() => Pattern);
            }
        }

        public bool HasPattern
        {
            // False for both null and empty.
            get { return !string.IsNullOrEmpty(Pattern); }
        }

        public string WpfImagePath
        {
            get
            {
                // Only null yields no path. Any other value, including empty, is appended to the
                // asset folder; for example, "a.png" gives
                // "/Mitatix;component/Assets/LithoImages/a.png".
                if (Pattern != null)
                {
                    return "/Mitatix;component/Assets/LithoImages/" + Pattern;
                }
                return null;
            }
        }

        private Action<CrossReportDisplayItem> _viewPropertiesAction;

        public Action<CrossReportDisplayItem> ViewPropertiesAction
        {
            get { return _viewPropertiesAction; }
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again neither renotifies nor rebuilds the command.
                if (Equals(_viewPropertiesAction, value))
                {
                    return;
                }

                _viewPropertiesAction = value;
                RaisePropertyChanged(() => ViewPropertiesAction);

                // create command here
                if (_viewPropertiesAction != null)
                {
                    // The command reads the field when it executes, so it invokes the most
                    // recently assigned action and passes this item as the argument.
                    ViewZonePropertiesCommand = new MvxCommand(() => _viewPropertiesAction(this));
                }
            }
        }

        private ICommand _viewZonePropertiesCommand;
        public ICommand ViewZonePropertiesCommand
        {
            get { return _viewZonePropertiesCommand; }
            // The setter is private, so the command is only produced from ViewPropertiesAction.
            private set
            {
                if (Equals(_viewZonePropertiesCommand, value))
                {
                    return;
                }

                _viewZonePropertiesCommand = value;
                RaisePropertyChanged(() => ViewZonePropertiesCommand);
            }
        }

        /// <summary>
        /// The span values go straight to the base class, and every other property starts at its
        /// default until set.
        /// </summary>
        public CrossReportDisplayItem(double from, double to) :
            base(from, to)
        {
        }
    }
}
