/*
 * An empty report item that shows no depth data. It only carries state for binding. Most settable
 * properties return early when the value is unchanged, then store it and raise a change
 * notification, so bindings see real changes only. The depth, visibility, selection and
 * categorization calls do nothing, and ZoomRatio is fixed at 1. Two read-only flags compare this
 * instance with what the current report settings side panel is hovering over or has linked. Those
 * flags refresh only when a caller invokes the matching Raise method, because nothing here watches
 * the panel.
 */
using System;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Report.Settings;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Models;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports
{
    /// <summary>
    /// Implements both item interfaces so it can be used wherever either is expected, yet its depth
    /// members keep no data and its interface methods change nothing.
    /// </summary>
    public class EmptyReportViewModel : MvxNotifyPropertyChanged, IBoreholeItem, IBoreholeDepthItem
    {
        
        private string _title;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // The ordinal check treats two nulls as equal, so assigning null to an already
                // null title raises nothing; a value that differs only in case still counts as a
                // change.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _clientId;

        public string ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                if (string.Equals(_clientId, value, StringComparison.Ordinal))
                    return;
                _clientId = value;
                RaisePropertyChanged(() => ClientId);
            }
        }

        private string _projectId;

        public string ProjectId
        {
            get
            {
                return _projectId;
            }
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal))
                    return;
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private string _boreholeId;

        public string BoreholeId
        {
            get
            {
                return _boreholeId;
            }
            set
            {
                if (string.Equals(_boreholeId, value, StringComparison.Ordinal))
                    return;
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
            }
        }

        public string FileId { get; }

        private bool _isImportedReport;

        public bool IsImportedReport
        {
            get
            {
                return _isImportedReport;
            }
            set
            {
                if (_isImportedReport == value)
                    return;
                _isImportedReport = value;
                RaisePropertyChanged(() => IsImportedReport);
            }
        }

        private int _order;

        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                if (_order == value)
                    return;
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        private int _displayOrder;

        public int DisplayOrder
        {
            get
            {
                return _displayOrder;
            }
            set
            {
                if (_displayOrder == value)
                    return;
                _displayOrder = value;
                RaisePropertyChanged(() => DisplayOrder);
            }
        }

        private string _instanceId;

        public string InstanceId
        {
            get
            {
                return _instanceId;
            }
            set
            {
                if (string.Equals(_instanceId, value, StringComparison.Ordinal))
                    return;
                _instanceId = value;
                RaisePropertyChanged(() => InstanceId);
            }
        }

        #region Depth Report ViewModel - so we can display things in common control per series.
        /// <summary>
        /// These values are stored and announced but never read by the empty depth methods further
        /// down, so changing them has no effect inside this class.
        /// </summary>
        private bool _dataLoaded;

        public bool DataLoaded
        {
            get
            {
                return _dataLoaded;
            }
            set
            {
                if (_dataLoaded == value)
                    return;
                _dataLoaded = value;
                RaisePropertyChanged(() => DataLoaded);
            }
        }

        private double _endDepth;

        public double EndDepth
        {
            get
            {
                return _endDepth;
            }
            set
            {
                // Exact double comparison: 10.0 and 10.0000001 count as different and raise a
                // notification, while NaN never equals itself, so assigning NaN raises a
                // notification on every assignment.
                if (_endDepth == value)
                    return;
                _endDepth = value;
                RaisePropertyChanged(() => EndDepth);
            }
        }

        private double _startDepth;

        public double StartDepth
        {
            get
            {
                return _startDepth;
            }
            set
            {
                if (_startDepth == value)
                    return;
                _startDepth = value;
                RaisePropertyChanged(() => StartDepth);
            }
        }

        private double _visibleStartDepth;

        public double VisibleStartDepth
        {
            get
            {
                return _visibleStartDepth;
            }
            set
            {
                if (_visibleStartDepth == value)
                    return;
                _visibleStartDepth = value;
                RaisePropertyChanged(() => VisibleStartDepth);
            }
        }

        private double _visibleEndDepth;

        public double VisibleEndDepth
        {
            get
            {
                return _visibleEndDepth;
            }
            set
            {
                if (_visibleEndDepth == value)
                    return;
                _visibleEndDepth = value;
                RaisePropertyChanged(() => VisibleEndDepth);
            }
        }

        #endregion

        private int _maxWidth;

        public int MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                if (_maxWidth == value)
                    return;
                _maxWidth = value;
                RaisePropertyChanged(() => MaxWidth);
            }
        }

        private int _width;

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (_width == value)
                    return;
                _width = value;
                RaisePropertyChanged(() => Width);
                RaisePropertyChanged(() => Width);
            }
        }

        private bool _allowExport;

        public bool AllowExport
        {
            get
            {
                return _allowExport;
            }
            set
            {
                if (_allowExport == value)
                    return;
                _allowExport = value;
                RaisePropertyChanged(() => AllowExport);
            }
        }

        private bool _canConfigure;

        public bool CanConfigure
        {
            get
            {
                return _canConfigure;
            }
            set
            {
                if (_canConfigure == value)
                    return;
                _canConfigure = value;
                RaisePropertyChanged(() => CanConfigure);
            }
        }

        /// <summary>
        /// Equals(object, object) returns true for two nulls and otherwise defers to the delegate's
        /// own equality, so reassigning the same instance raises nothing.
        /// </summary>
        private IBoreholeItemDelegate _delegate;

        public IBoreholeItemDelegate Delegate
        {
            get
            {
                return _delegate;
            }
            set
            {
                if (Equals(_delegate, value))
                    return;
                _delegate = value;
                RaisePropertyChanged(() => Delegate);
            }
        }

        private bool _isDragging;

        public bool IsDragging
        {
            get
            {
                return _isDragging;
            }
            set
            {
                if (_isDragging == value)
                    return;
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        private bool _isDropTarget;

        public bool IsDropTarget
        {
            get
            {
                return _isDropTarget;
            }
            set
            {
                if (_isDropTarget == value)
                    return;
                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        private int _leftMargin;

        public int LeftMargin
        {
            get
            {
                return _leftMargin;
            }
            set
            {
                if (_leftMargin == value)
                    return;
                _leftMargin = value;
                RaisePropertyChanged(() => LeftMargin);
            }
        }

        private bool _showTooltip;

        public bool ShowTooltip
        {
            get
            {
                return _showTooltip;
            }
            set
            {
                if (_showTooltip == value)
                    return;
                _showTooltip = value;
                RaisePropertyChanged(() => ShowTooltip);
            }
        }

        /// <summary>
        /// Starts true, so a new item counts as visible until something sets it to false.
        /// </summary>
        private bool _isVisible = true;

        private Action<string> _openSeriesCallback;

        /// <summary>
        /// Unlike the other properties, this setter raises no notification, so a binding will not
        /// see a replaced callback; code must read the property at the moment it invokes it.
        /// </summary>
        public Action<string> OpenSeriesCallback
        {
            get
            {
                return _openSeriesCallback;
            }
            set
            {
                if (Equals(_openSeriesCallback, value))
                    return;
                _openSeriesCallback = value;
            }
        }

        /// <summary>
        /// Accepts the new limits and ignores them; StartDepth and EndDepth stay as they were.
        /// </summary>
        public void ChangeDepthLimits(double min, double max)
        {

        }

        public void ChangeNamedDataVisibility(string dataName, bool isVisible)
        {
            
        }

        public void ChangeVisibleDepth(double start, double end)
        {
            
        }

        public void SelectNamedData(string dataName)
        {
            
        }

        /// <summary>
        /// Always 1, whatever the depth properties hold, so anything scaling by this ratio leaves
        /// the item unscaled.
        /// </summary>
        public double ZoomRatio()
        {
            return 1;
        }

        public void ChangeCategorizationSettings(string dataName, CategorizationSettings settings)
        {
            
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// IsMouseOverInReportSettingsOpen has no backing field and depends on side panel state, so
        /// whoever changes the hovered report must call this for bindings to re-read it.
        /// </summary>
        public void RaiseIsMouseOverInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsMouseOverInReportSettingsOpen);
        }

        public bool IsMouseOverInReportSettingsOpen
        {
            get
            {
                // When no side panel is current, the item cannot be the hovered one, so the result
                // is false.
                var reportSettings = ReportSettingsSidePanelViewModel.GetCurrent();
                if (reportSettings == null)
                    return false;
                // Any null along the null-conditional chain yields null, and null compared with
                // this is false, so a panel with no hover target also gives false.
                return (reportSettings.ViewModel?.HoverOverDepthReportDisplayModel?.ViewModel == this);
            }
        }

        /// <summary>
        /// Same pattern as the hover flag: bindings re-read IsLinkedInReportSettingsOpen only when
        /// this is called.
        /// </summary>
        public void RaiseIsLinkedInReportSettingsOpenPropertyChanged()
        {
            RaisePropertyChanged(() => IsLinkedInReportSettingsOpen);
        }

        public bool IsLinkedInReportSettingsOpen
        {
            get
            {
                var reportSettings = ReportSettingsSidePanelViewModel.GetCurrent();
                if (reportSettings == null)
                    return false;
                // True only when the panel's selected linkable report wraps this very instance; a
                // missing panel model or selection gives false.
                return (reportSettings.ViewModel?.SelectedLinkableDepthReport?.ViewModel == this);
            }
        }
    }
}
