/*
 * Backs one report entry in a report selection list, built from a ReportSelectionModelOptions bag
 * and raising property change notices for binding. Three caller callbacks report outward:
 * selection toggles, a range set or cleared through the range selector, and a new graph type. The
 * range flow runs through SpecifyRangeCommand: it opens a ReportRangeSelector over TotalRange, and
 * the selector's result writes ConstrainedRange, fires the limit callback and closes the panel.
 * Derived flags such as CanShowConfig depend on several fields, so each setter they read re-raises
 * them.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes;
using Mitatix.App.Common.General.Extensions;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports.Models
{
    public class ReportSelectionModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Caller callbacks, set once in the constructor; each is skipped when null.
        /// </summary>
        private readonly Action<ReportSelectionModel> _selectionChanged;
        private readonly Action<ReportSelectionModel> _reportLimitChanged;
        private readonly Action<ReportSelectionModel> _selectedGraphTypeChanged;

        private bool _isSelected;
        private bool _canShowConfig;

        public bool CanShowConfig
        {
            // True only for single-series reports that are selected and have a total range;
            // IsSelected and TotalRange re-raise it since both feed it.
            get => _canShowConfig && IsSelected && TotalRange != null;
        }

        private bool _canShowGraphTypeSelectDialog;

        public bool CanShowGraphTypeSelectDialog
        {
            // Needs clustering enabled in the settings passed at construction and a single- or
            // multi-series report type; ReportType re-raises it.
            get => _canShowGraphTypeSelectDialog && ( ReportType == ReportType.SingleSeriesSelection || ReportType == ReportType.MultiSeriesSelection );
        }

        private ObservableCollection< ReportGraphTypeModel > _graphTypes;

        public ObservableCollection< ReportGraphTypeModel > GraphTypes
        {
            get => _graphTypes;
            set
            {
                // Reference equality: assigning a new collection with the same items still
                // notifies.
                if( Equals( _graphTypes, value ) )
                {
                    return;
                }

                _graphTypes = value;
                RaisePropertyChanged( () => GraphTypes );
            }
        }

        /// <summary>
        /// Read-only flags fixed at construction from the options.
        /// </summary>
        public bool IsImportedReport { get; }

        public bool IsBoundaryData { get; }

        private ReportGraphTypeModel _selectedGraphType;

        public ReportGraphTypeModel SelectedGraphType
        {
            get => _selectedGraphType;
            set
            {
                // Reference compare; a new selection notifies and then calls the graph type
                // callback with this model.
                if( value == _selectedGraphType )
                {
                    return;
                }

                _selectedGraphType = value;
                RaisePropertyChanged( () => SelectedGraphType );
                RaisePropertyChanged( () => SelectedGraphType );
                _selectedGraphTypeChanged?.Invoke( this );
            }
        }

        /// <summary>
        /// Set once in the constructor from Name, so it keeps any sensor suffix added there but not
        /// later renames.
        /// </summary>
        public string OriginalName { get; }
        
        private string _name; // The caller changes this for a 'pretty' name - use OriginalName to access the original

        public string Name
        {
            get => _name;
            set
            {
                // Case-insensitive compare: a change only in letter case is ignored and raises no
                // notice; the same holds for the other string setters.
                if( string.Equals( _name, value, StringComparison.OrdinalIgnoreCase) )
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged( () => Name );
            }
        }

        /// <summary>
        /// Nullable, so a report can have no sensor; then no suffix is added to Name.
        /// </summary>
        private Sensor? _sensor;

        public Sensor? Sensor
        {
            get => _sensor;
            set
            {
                if( _sensor == value )
                {
                    return;
                }

                _sensor = value;
                RaisePropertyChanged( () => Sensor );
            }
        }

        private string _productId;

        public string ProductId
        {
            get => _productId;
            set
            {
                if( string.Equals( _productId, value, StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                _productId = value;
                RaisePropertyChanged( () => ProductId );
            }
        }

        private string _type;

        public string Type
        {
            get => _type;
            set
            {
                if( string.Equals( _type, value, StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                _type = value;
                RaisePropertyChanged( () => Type );
            }
        }

        private ReportType _reportType;

        public ReportType ReportType
        {
            get => _reportType;
            set
            {
                if( _reportType == value )
                {
                    return;
                }

                _reportType = value;
                // CanShowGraphTypeSelectDialog reads ReportType, so it is re-raised on each
                // change.
                RaisePropertyChanged( () => CanShowGraphTypeSelectDialog );
                RaisePropertyChanged( () => ReportType );
            }
        }

        private List< string > _intervals;

        public List< string > Intervals
        {
            get => _intervals;
            set
            {
                // Assigning a new list notifies; changing the current list's items in place raises
                // no notice.
                if( Equals( _intervals, value ) )
                {
                    return;
                }

                _intervals = value;
                RaisePropertyChanged( () => Intervals );
            }
        }

        private string _selectedIntervalName;

        public string SelectedIntervalName
        {
            get => _selectedIntervalName;
            set
            {
                if( string.Equals( _selectedIntervalName, value, StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                _selectedIntervalName = value;
                RaisePropertyChanged( () => SelectedIntervalName );
            }
        }

        private bool _isDragging;

        public bool IsDragging
        {
            get => _isDragging;
            set
            {
                if( _isDragging == value )
                {
                    return;
                }

                _isDragging = value;
                RaisePropertyChanged( () => IsDragging );
            }
        }

        private int _order;

        public int Order
        {
            get => _order;
            set
            {
                if( _order == value )
                {
                    return;
                }

                _order = value;
                RaisePropertyChanged( () => Order );
            }
        }

        private bool _isDropTarget;

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set
            {
                if( _isDropTarget == value )
                {
                    return;
                }

                _isDropTarget = value;
                RaisePropertyChanged( () => IsDropTarget );
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if( _isSelected == value )
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged( () => CanShowConfig );
                RaisePropertyChanged( () => IsSelected );
                // The callback runs after the notices, with IsSelected already holding the new
                // value.
                _selectionChanged?.Invoke( this );
            }
        }

        private string _initialSeries;

        public string InitialSeries
        {
            get => _initialSeries;
            set
            {
                if( string.Equals( _initialSeries, value, StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                _initialSeries = value;
                RaisePropertyChanged( () => InitialSeries );
            }
        }
        
        private bool _isGraphTypeSelectDialogOpen;

        public bool IsGraphTypeSelectDialogOpen
        {
            get => _isGraphTypeSelectDialogOpen;
            set
            {
                if( _isGraphTypeSelectDialogOpen == value )
                {
                    return;
                }

                _isGraphTypeSelectDialogOpen = value;
                RaisePropertyChanged( () => IsGraphTypeSelectDialogOpen );
                RaisePropertyChanged( () => IsGraphTypeSelectDialogOpen );
            }
        }

        private string _uniqueId;

        public string UniqueId
        {
            get => _uniqueId;
            set
            {
                if( string.Equals( _uniqueId, value, StringComparison.OrdinalIgnoreCase ) )
                {
                    return;
                }

                _uniqueId = value;
                RaisePropertyChanged( () => UniqueId );
            }
        }

        /// <summary>
        /// Copies the options, derives Type and Name, stores the callbacks and fills GraphTypes;
        /// Settings must be non-null since ClusteringEnabled is read from it.
        /// </summary>
        public ReportSelectionModel( ReportSelectionModelOptions options, Action<ReportSelectionModel> selectionChanged, Action<ReportSelectionModel> reportLimitChanged, Action<ReportSelectionModel> selectedGraphTypeChanged )
        {
            // These setters run before the callbacks are stored, but none of them invokes a
            // callback anyway.
            Sensor = options.Sensor;
            Intervals = options.Intervals;
            ReportType = options.ReportType;
            ProductId = options.ProductId;

            IsImportedReport = options.IsImportedReport;
            IsBoundaryData = options.IsBoundaryData;

            // An explicit ReportTypeString wins; otherwise the label follows ReportType, with any
            // type not named here falling to the spectral label.
            Type = options.ReportTypeString ?? ( ReportType == ReportType.MultiSeriesSelection ? "Mineral Reports" : ReportType == ReportType.Boundary ? "Boundary Report" : ReportType == ReportType.CoreLog ? "Lithology" : "Spectral Report" );

            // The sensor description is appended in brackets unless the report name already
            // contains it; e.g. name N with description D becomes "N (D)", while "N (D)" stays as
            // it is. ReportName must be non-null when a sensor is set.
            var sensorString = Sensor?.GetDescription();
            if( sensorString != null && !options.ReportName.Contains( sensorString ) )
            {
                Name = $"{options.ReportName} ({sensorString})";
            }
            else
            {
                Name = options.ReportName;
            }

            OriginalName = Name;

            _selectionChanged = selectionChanged;
            _reportLimitChanged = reportLimitChanged;
            _selectedGraphTypeChanged = selectedGraphTypeChanged;
            // Defaults to the first interval, or null when Intervals is null or empty.
            SelectedIntervalName = Intervals?.FirstOrDefault();

            // Only single-series reports may open the range panel; CanShowConfig adds the
            // selection and TotalRange checks on top.
            _canShowConfig = ReportType == ReportType.SingleSeriesSelection;
            _canShowGraphTypeSelectDialog = options.Settings.ClusteringEnabled;

            // Multi-series reports list mineral graph types without requirements; single-series
            // ones list spectral types without requirements plus histograms whatever they require;
            // other report types leave GraphTypes null.
            switch( ReportType )
            {
                case ReportType.MultiSeriesSelection:
                    GraphTypes = GraphTypeMap.MineralReportGraphTypes.Where( x => x.Requirements == null || !x.Requirements.Any() ).ToObservableCollection();
                    break;
                case ReportType.SingleSeriesSelection:
                    GraphTypes = GraphTypeMap.SpectralReportGraphTypes.Where( x => x.Requirements == null || !x.Requirements.Any() || x.Type == ReportDisplayType.Histogram ).ToObservableCollection();
                    break;
            }
        }

        /// <summary>
        /// Each read builds a new command; Show and Hide just set IsSelected, so its setter's
        /// notices and callback follow.
        /// </summary>
        public ICommand ShowCommand => new MvxCommand( () => { IsSelected = true; } );

        public ICommand HideCommand => new MvxCommand( () => { IsSelected = false; } );

        public ICommand SpecifyRangeCommand => new MvxCommand( () =>
        {
            // Without a total range there is nothing to pick from, so the command does nothing.
            if( TotalRange == null )
            {
                return;
            }

            // Toggles the panel; a selector is built only when it opens, seeded with the total
            // range and the current constraint.
            ShowConfig = !ShowConfig;
            if( ShowConfig )
            {
                RangeSelector = new ReportRangeSelector( TotalRange, ConstrainedRange, result =>
                {
                    // The callback reads RangeSelector, so the selector must still be set when it
                    // reports; it is cleared only after both branches.
                    if( result == ReportRangeSelector.Result.RangeSet )
                    {
                        // The selector's min, max and exclusion flag become the new constraint
                        // before the limit callback fires, so the callback reads the new range.
                        ConstrainedRange = new ReportRange
                        {
                            From = RangeSelector.SelectedMinValue,
                            To = RangeSelector.SelectedMaxValue,
                            IsExcluded = RangeSelector.RangeValuesExcluded
                        };

                        _reportLimitChanged?.Invoke( this );
                    }

                    if( result == ReportRangeSelector.Result.AutoCalculate )
                    {
                        // A null ConstrainedRange marks the auto-calculated case; the limit
                        // callback fires here as well.
                        ConstrainedRange = null;
                        _reportLimitChanged?.Invoke( this );
                    }

                    // Any result, including ones handled by neither branch, closes the panel and
                    // drops the selector.
                    ShowConfig = false;
                    RangeSelector = null;
                } );
            }
        } );

        public ICommand ShowGraphTypeSelectDialogCommand => new MvxCommand( () =>
        {
            // Only opens the dialog; closing is left to whoever resets
            // IsGraphTypeSelectDialogOpen.
            IsGraphTypeSelectDialogOpen = true;
        } );

        private ReportRange _totalRange;

        public ReportRange TotalRange
        {
            get => _totalRange;
            set
            {
                // On a change the panel closes and the selector is dropped, since a selector built
                // over the old range no longer fits.
                if( _totalRange == value )
                {
                    return;
                }

                _totalRange = value;
                RaisePropertyChanged( () => CanShowConfig );
                // SpecifyRangeCommand is re-raised along with range state in several setters so
                // its binding is read again.
                RaisePropertyChanged( () => SpecifyRangeCommand );
                RaisePropertyChanged( () => TotalRange );
                ShowConfig = false;
                RangeSelector = null;
            }
        }

        private ReportRange _constrainedRange;

        public ReportRange ConstrainedRange
        {
            get => _constrainedRange;
            set
            {
                // Null is a valid value here, meaning the range is auto-calculated.
                if( Equals( _constrainedRange, value ) )
                {
                    return;
                }

                _constrainedRange = value;
                RaisePropertyChanged( () => SpecifyRangeCommand );
                RaisePropertyChanged( () => ConstrainedRange );
            }
        }

        private bool _showConfig;

        public bool ShowConfig
        {
            get => _showConfig;
            set
            {
                if( _showConfig == value )
                {
                    return;
                }

                _showConfig = value;
                RaisePropertyChanged( () => SpecifyRangeCommand );
                RaisePropertyChanged( () => ShowConfig );
            }
        }

        private ReportRangeSelector _rangeSelector;

        public ReportRangeSelector RangeSelector
        {
            get => _rangeSelector;
            set
            {
                // Set to a new selector when the panel opens, and back to null when the selector
                // reports or TotalRange changes.
                if( Equals( _rangeSelector, value ) )
                {
                    return;
                }

                _rangeSelector = value;
                RaisePropertyChanged( () => SpecifyRangeCommand );
                RaisePropertyChanged( () => RangeSelector );
            }
        }


        private WorkspaceSeriesExtended _workspaceSeries;

        public WorkspaceSeriesExtended WorkspaceSeries
        {
            get => _workspaceSeries;
            internal set
            {
                if( Equals( _workspaceSeries, value ) )
                {
                    return;
                }

                _workspaceSeries = value;
                RaisePropertyChanged( () => WorkspaceSeries );
            }
        }

        internal WorkspaceSeriesScopeIdentifier GetSettingScope()
        {
            // Returns null when no workspace series has been set.
            return WorkspaceSeries?.SettingScope;
        }
    }
}
