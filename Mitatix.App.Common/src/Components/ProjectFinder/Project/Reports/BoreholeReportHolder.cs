/*
 * Holds one borehole's column of report items for a bindable view. Items sit in an observable list
 * the view binds to and in a dictionary keyed by the caller's string. AddItem syncs each new item
 * to the holder's depth limits, visible window and width, and registers pausable items as
 * children; RemoveItem undoes this. The getter of TotalWidth lays items out left to right by Order
 * while it sums their widths. UpdateIndicatorPositions turns hover, highlight and datum depths
 * into fractions of the visible window. BoreholeSelectionModel is a selection entry for one
 * borehole that reports each IsSelected change to a callback.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.CrossReport;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    public partial class BoreholeReportHolder : MvxComponent<AppState>, IBoreholeDepthItem
    {
        /// <summary>
        /// Called by ViewBoreholeCommand with the project id and then the borehole id; when it is
        /// null the command does nothing.
        /// </summary>
        private readonly Action<string, string> _viewBoreholeAction;

        /// <summary>
        /// Replacing the collection with a different instance re-raises every property computed
        /// from Items, so width and depth bindings recompute; the keyed dictionary is not touched
        /// here.
        /// </summary>
        public ObservableCollection<IBoreholeItem> Items
        {
            get { return _items; }
            set
            {
                if (Equals(_items, value))
                {
                    return;
                }

                _items = value;

                RaisePropertyChanged(() => TotalWidth);
                RaisePropertyChanged(() => HasData);
                RaisePropertyChanged(() => StartDepth);
                RaisePropertyChanged(() => EndDepth);
                RaisePropertyChanged(() => Items);
            }
        }

        /// <summary>
        /// Optional cross report shown beside the items; while assigned it is a child component and
        /// its TitleWidth counts toward TotalWidth.
        /// </summary>
        public CrossReportViewModel ZoneReportViewModel
        {
            get { return _zoneReport; }
            set
            {
                if (value == _zoneReport)
                {
                    return;
                }

                // A report for another borehole is ignored and the current one is kept; null
                // always passes and clears the report.
                if (value != null && value.BoreholeId != BoreholeId)
                {
                    return;
                }

                // The old report is detached before the swap so it is not kept as a child
                // alongside the new one.
                if (_zoneReport != null)
                {
                    RemoveChild(_zoneReport);
                }

                _zoneReport = value;

                RaisePropertyChanged(() => TotalWidth);
                RaisePropertyChanged(() => ZoneReportViewModel);

                if (_zoneReport != null)
                {
                    AddChild(_zoneReport);
                }
            }
        }

        /// <summary>
        /// Insertion order only; the display order comes from each item's Order, as used by
        /// TotalWidth.
        /// </summary>
        private ObservableCollection<IBoreholeItem> _items =
            new ObservableCollection<IBoreholeItem>();

        /// <summary>
        /// Maps the caller's key to its item; AddItem rejects null and repeated keys, so each key
        /// has exactly one entry.
        /// </summary>
        private Dictionary<string, IBoreholeItem> _itemDictionary =
            new Dictionary<string, IBoreholeItem>();

        private CrossReportViewModel _zoneReport;

        /// <summary>
        /// The base component gets the app store resolved from the MvvmCross container; the ids and
        /// name are fixed for the holder's lifetime.
        /// </summary>
        public BoreholeReportHolder(Action<string, string> viewBoreholeAction, string projectId, string boreholeId, string boreholeName)
            : base(Mvx.Resolve<IStore<AppState>>())
        {
            _viewBoreholeAction = viewBoreholeAction;
            _boreholeId = boreholeId;
            BoreholeName = boreholeName;
            _projectId = projectId;
        }

        private int _order;

        public int Order
        {
            get { return _order; }
            set
            {
                if (_order == value)
                    return;

                _order = value;

                RaisePropertyChanged(() => Order);
            }
        }

        /// <summary>
        /// The depth column is on by default, which reserves 30 units in TotalWidth.
        /// </summary>
        private bool _showDepth = true;

        private int _leftMargin;

        public int LeftMargin
        {
            get { return _leftMargin; }
            set
            {
                if (_leftMargin == value)
                    return;

                _leftMargin = value;

                RaisePropertyChanged(() => LeftMargin);
            }
        }

        private int _reportWidth;

        /// <summary>
        /// The width of the borehole items
        /// </summary>
        public int ReportWidth
        {
            get { return _reportWidth; }
            set
            {
                if (value == _reportWidth)
                {
                    return;
                }

                _reportWidth = value;
                RaisePropertyChanged(() => ReportWidth);

                // Every current item is given the new width here, and AddItem gives it to later
                // items, so all items share one width.
                foreach (var item in Items)
                {
                    item.Width = _reportWidth;
                }

                RaisePropertyChanged(() => TotalWidth);
            }
        }

        /// <summary>
        /// The width of all the items combined
        /// </summary>
        public int TotalWidth
        {
            get
            {
                // Reading this also writes each item's LeftMargin, stacking items in ascending
                // Order, and each item counts at most its MaxWidth. Example: widths 100 and 50
                // with MaxWidth 80 and 200 give margins 0 and 80 and a sum of 130, plus 30 for the
                // depth column, so 160.
                var leftMargin = 0;
                foreach (var item in Items.OrderBy(x => x.Order))
                {
                    item.LeftMargin = leftMargin;
                    var width = Math.Min(item.Width, item.MaxWidth);
                    leftMargin += width;
                }

                // The zone report's title column comes after the items and widens the total by its
                // TitleWidth.
                if (ZoneReportViewModel != null)
                {
                    leftMargin += ZoneReportViewModel.TitleWidth;
                }

                if (ShowDepth)
                {
                    leftMargin += 30;
                }

                return leftMargin;
            }
        }

        public string BoreholeName { get; }

        private readonly string _boreholeId;
        public string BoreholeId { get { return _boreholeId; } }

        private readonly string _projectId;
        public string ProjectId { get { return _projectId; } }

        /// <summary>
        /// Each read builds a new command that passes this holder's project and borehole ids to the
        /// action.
        /// </summary>
        public ICommand ViewBoreholeCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (_viewBoreholeAction == null)
                        return;

                    _viewBoreholeAction(_projectId, _boreholeId);
                });
            }
        }

        public void AddItem(IBoreholeItem boreholeItem, string key)
        {
            // Throws before anything changes, so a rejected item is left out of both the
            // dictionary and Items.
            if (key == null || _itemDictionary.ContainsKey(key))
            {
                throw new Exception($"Cannot add item for key {key}");
            }

            // The item is synced to the current depth limits, visible window and width before it
            // joins Items, so it is consistent when the view first sees it.
            boreholeItem.ChangeDepthLimits(MinDepth, MaxDepth);
            boreholeItem.ChangeVisibleDepth(VisibleStartDepth, VisibleEndDepth);
            _itemDictionary[key] = boreholeItem;
            boreholeItem.Width = ReportWidth;
            Items.Add(boreholeItem);

            // Pausable items become child components here, and RemoveItem detaches them again.
            var viewmodel = boreholeItem as IPausable;
            if (viewmodel != null)
            {
                AddChild(viewmodel);
            }
        }

        public bool ShowDepth
        {
            get { return _showDepth; }
            set
            {
                if (_showDepth == value)
                {
                    return;
                }

                _showDepth = value;
                // Toggling the depth column changes TotalWidth by 30, so both are raised.
                RaisePropertyChanged(() => TotalWidth);
                RaisePropertyChanged(() => ShowDepth);
            }
        }

        public void RemoveItem(string key)
        {
            // Unknown keys are ignored. A found item has its Delegate cleared and leaves both the
            // list and the dictionary, so the two stay in step.
            if (_itemDictionary.ContainsKey(key))
            {
                var viewmodel = _itemDictionary[key];
                if (viewmodel == null)
                {
                    return;
                }

                viewmodel.Delegate = null;

                var pausable = viewmodel as IPausable;
                if (pausable != null)
                {
                    RemoveChild(pausable);
                }

                Items.Remove(viewmodel);
                _itemDictionary.Remove(key);
            }
        }

        public void UpdateReportOrder(IEnumerable<Tuple<string, int>> reportOrder)
        {
            // Each stored item takes Item2 of the first tuple whose Item1 equals its key, and
            // items with no match keep their Order. Example: with items a and b, the tuples (a,2)
            // and (a,5) set a to 2 and leave b alone. The sequence is scanned once per item.
            foreach (var item in _itemDictionary)
            {
                var key = item.Key;
                if (key == null)
                    continue;
                var tuple = reportOrder.FirstOrDefault(x => x.Item1 == key);
                item.Value.Order = tuple?.Item2 ?? item.Value.Order;
            }
        }

        public IBoreholeItem GetItemByKey(string key)
        {
            // Linear scan over the dictionary; returns null when no item is stored under the key.
            foreach (var item in _itemDictionary)
            {
                if (item.Key == key)
                    return item.Value;
            }
            return null;
        }

        public bool HasData
        {
            // True once any item has loaded data; StartDepth and EndDepth look only at loaded
            // items.
            get { return Items.Any(x => x.DataLoaded); }
        }

        public double StartDepth
        {
            get
            {
                // With no loaded data both depths fall back to 0, since Min or Max on an empty
                // sequence would throw.
                if (!HasData)
                {
                    return 0;
                }

                // The shallowest start among loaded items; starts of 2.5 and 4 give 2.5.
                return Items.Where(x => x.DataLoaded)
                    .Min(x => x.StartDepth);
            }
        }

        public double EndDepth
        {
            get
            {
                if (!HasData)
                {
                    return 0;
                }

                // The deepest end among loaded items.
                return Items.Where(x => x.DataLoaded)
                    .Max(x => x.EndDepth);
            }
        }

        /// <summary>
        /// The limits start at the extremes of double. Each change re-raises DepthRange, and
        /// AddItem passes the current values to new items.
        /// </summary>
        private double _minDepth = double.MinValue;
        public double MinDepth
        {
            get { return _minDepth; }
            private set
            {
                if (_minDepth == value)
                {
                    return;
                }

                _minDepth = value;

                RaisePropertyChanged(() => DepthRange);
                RaisePropertyChanged(() => MinDepth);
            }
        }

        private double _maxDepth = double.MaxValue;
        public double MaxDepth
        {
            get { return _maxDepth; }
            private set
            {
                if (_maxDepth == value)
                {
                    return;
                }

                _maxDepth = value;

                RaisePropertyChanged(() => DepthRange);
                RaisePropertyChanged(() => MaxDepth);
            }
        }

	    /// <summary>
	    /// The visible window also starts at the double extremes; AddItem hands it to new items and
	    /// GetDepthPercentage measures against it.
	    /// </summary>
	    private double _visibleStartDepth = double.MinValue;
        public double VisibleStartDepth
        {
            get { return _visibleStartDepth; }
            private set
            {
                if (_visibleStartDepth == value)
                {
                    return;
                }

                _visibleStartDepth = value;

                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => VisibleStartDepth);
            }
        }

        private double _visibleEndDepth = double.MaxValue;
        public double VisibleEndDepth
        {
            get { return _visibleEndDepth; }
            private set
            {
                if (_visibleEndDepth == value)
                {
                    return;
                }

                _visibleEndDepth = value;

                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => VisibleEndDepth);
            }
        }

        public bool ShowDatum => DatumDepth.HasValue;
        public double? DatumDepth
        {
            get => _datumDepth;
            set
            {
                // There is no equality check, so every assignment, even of the same value,
                // re-raises ShowDatum and recomputes all indicator positions.
                _datumDepth = value;
                RaisePropertyChanged(() => ShowDatum);
                UpdateIndicatorPositions();
            }
        }

        private double? _datumDepth;

        /// <summary>
        /// Store updates are ignored; the holder's state changes only through its own members.
        /// </summary>
        protected override void Update(AppState state)
        {
        }

        /// <summary>
        /// A new ReportRange is built from the current limits on each read.
        /// </summary>
        public ReportRange DepthRange => new ReportRange
        {
            From = MinDepth,
            To = MaxDepth,
        };

        public ReportRange VisibleRange => new ReportRange
        {
            From = VisibleStartDepth,
            To = VisibleEndDepth,
        };

        private double _depthIndicatorPercentage;

        public double DepthIndicatorPercentage
        {
            get { return _depthIndicatorPercentage; }
            private set
            {
                if (_depthIndicatorPercentage == value)
                {
                    return;
                }
                _depthIndicatorPercentage = value;
                RaisePropertyChanged(() => DepthIndicatorPercentage);
            }
        }

        private double _datumIndicatorPercentage;
        public double DatumIndicatorPercentage
        {
            get { return _datumIndicatorPercentage; }
            private set
            {
                if (_datumIndicatorPercentage == value)
                {
                    return;
                }
                _datumIndicatorPercentage = value;
                RaisePropertyChanged(() => DatumIndicatorPercentage);
            }
        }

        private void UpdateIndicatorPositions()
        {
            // -1 marks an unset hover or highlight depth, and such an indicator keeps its last
            // value, while a missing datum resets its indicator to 0.
            if (_hoverDepth != -1)
            {
                DepthIndicatorPercentage = GetDepthPercentage(_hoverDepth);
            }

            // The highlight is repositioned only when both of its ends are set.
            if (_highlightDepthStart != -1 && _highlightDepthEnd != -1)
            {
                HighlightStartPercentage = GetDepthPercentage(_highlightDepthStart);
                HighlightEndPercentage = GetDepthPercentage(_highlightDepthEnd);
            }

            if (DatumDepth.HasValue)
            {
                DatumIndicatorPercentage = GetDepthPercentage(DatumDepth.Value);
            }
            else
            {
                //Hide the datum indicator by setting the datum depth to top of the panel.
                DatumIndicatorPercentage = 0;
            }

            RaisePropertyChanged(() => HasDepthIndicator);
        }

        private double GetDepthPercentage(double depth)
        {
            // The result is a fraction of the visible window, not a value from 0 to 100: for a
            // window of 10 to 30, depth 15 gives (15-10)/20 = 0.25. Depths outside the window give
            // values below 0 or above 1, and an empty or inverted window gives 0. While the bounds
            // keep their double defaults the span overflows to infinity, so every depth maps to 0.
            var visibleRange = VisibleEndDepth - VisibleStartDepth;
            if (visibleRange <= 0)
            {
                return 0;
            }

            var percentage = (depth - VisibleStartDepth) / visibleRange;
            return percentage;
        }

        #region indicator

        /// <summary>
        /// Starts at -1, the unset marker; calling SetHoverDepth with -1 keeps the previous
        /// DepthIndicatorPercentage.
        /// </summary>
        private double _hoverDepth = -1;
        public void SetHoverDepth(double hoverDepth)
        {
            _hoverDepth = hoverDepth;

            UpdateIndicatorPositions();
        }

        #endregion

        #region Highlight

        private bool _showHighlight = false;

        public bool ShowHighlight
        {
            get { return _showHighlight; }
            private set
            {
                if (_showHighlight == value)
                    return;

                _showHighlight = value;
                RaisePropertyChanged(() => ShowHighlight);
            }
        }

        private double _highlightStartPercentage;

        public double HighlightStartPercentage
        {
            get { return _highlightStartPercentage; }
            private set
            {
                if (_highlightStartPercentage == value)
                {
                    return;
                }
                _highlightStartPercentage = value;
                RaisePropertyChanged(() => HighlightStartPercentage);
            }
        }

        private double _highlightEndPercentage;

        public double HighlightEndPercentage
        {
            get { return _highlightEndPercentage; }
            private set
            {
                if (_highlightEndPercentage == value)
                {
                    return;
                }
                _highlightEndPercentage = value;
                RaisePropertyChanged(() => HighlightEndPercentage);
            }
        }

        /// <summary>
        /// Both ends start at -1, the unset marker, and both must be set before the highlight is
        /// repositioned.
        /// </summary>
        private double _highlightDepthStart = -1;
        private double _highlightDepthEnd = -1;

        /// <summary>
        /// Clears the highlight indicator
        /// </summary>
        public void ClearHighlight()
        {
            ShowHighlight = false;
            _highlightDepthEnd = -1;
            _highlightDepthStart = -1;
            // The percentages are zeroed here because the -1 markers make UpdateIndicatorPositions
            // skip the highlight; the call after them still refreshes the hover and datum
            // positions.
            HighlightStartPercentage = 0;
            HighlightEndPercentage = 0;
            UpdateIndicatorPositions();
        }

        #endregion
    }

    /// <summary>
    /// Bindable entry for one borehole in a selection list, holding its name, id, display order and
    /// drag-and-drop flags.
    /// </summary>
    public class BoreholeSelectionModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Invoked with this model after each real change of IsSelected; may be null.
        /// </summary>
        private readonly Action<BoreholeSelectionModel> _selectionChanged;

        private string _boreholeName;

        public string BoreholeName
        {
            get { return _boreholeName; }
            set
            {
                if (string.Equals(_boreholeName, value))
                {
                    return;
                }

                _boreholeName = value;

                RaisePropertyChanged(() => BoreholeName);
            }
        }

        private string _boreholeId;

        public string BoreholeId
        {
            get { return _boreholeId; }
            set
            {
                if (string.Equals(_boreholeId, value))
                {
                    return;
                }

                _boreholeId = value;

                RaisePropertyChanged(() => BoreholeId);
            }
        }

        private bool _isSelected;

        private bool _isDragging;

        private int _order;

        public BoreholeSelectionModel(BoreholeState boreholeState, Action<BoreholeSelectionModel> selectionChanged)
        {
            // Name and id are copied from the state once, so later changes to the state do not
            // reach this model.
            BoreholeName = boreholeState.Name;
            BoreholeId = boreholeState._id;

            _selectionChanged = selectionChanged;
        }

        public bool IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging == value)
                    return;
                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public int Order
        {
            get { return _order; }
            set
            {
                if (_order == value)
                    return;

                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        private bool _isDropTarget;
        public bool IsDropTarget
        {
            get { return _isDropTarget; }
            set
            {
                if (_isDropTarget == value)
                {
                    return;
                }

                _isDropTarget = value;
                RaisePropertyChanged(() => IsDropTarget);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;

                RaisePropertyChanged(() => IsSelected);

                // The callback runs after the change notification, so handlers see the new value;
                // setting the same value triggers neither.
                _selectionChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Each read builds a new command. Show and Hide only set IsSelected, so they go through
        /// the same change check and callback.
        /// </summary>
        public ICommand ShowCommand => new MvxCommand(() =>
        {
            IsSelected = true;
        });

        public ICommand HideCommand => new MvxCommand(() =>
        {
            IsSelected = false;
        });
    }
}
