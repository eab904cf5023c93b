/*
 * View models for a product tree with filter checkboxes. BaseProductResult holds change-notifying
 * display properties and Show and Hide commands that flip IsVisible and then call an abstract
 * ShowProduct or HideProduct. ImageProductResultViewModel forwards visibility to a callback and
 * exposes opacity when overlaid on a visible layer. AddableItemProductResultViewModel adds its
 * item through the item's own commands, removes it through a settable RemoveAction, and can
 * dispatch a boundary layer message to the store. SensorFilterViewModel and
 * CategoryFilterViewModel each call a show or hide callback whenever their ShowResults checkbox
 * value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.ProductFinder
{
    /// <summary>
    /// A view model representing a product (i.e. layer/report/export) item in the tree component
    /// </summary>
    public abstract class BaseProductResult : MvxViewModel, IProductResult
    {
        /// <summary>
        /// Order starts at int.MaxValue; ImageProductResultViewModel overwrites it with the
        /// subsection's DisplayOrder, while AddableItemProductResultViewModel never sets it, so
        /// addable items keep int.MaxValue.
        /// </summary>
        public BaseProductResult(ICommand viewMoreInfo)
        {
            ViewMoreInfo = viewMoreInfo;
            Order = int.MaxValue;
        }

        /// <summary>
        /// Image product results set this to 0 and addable item results set it to 1.
        /// </summary>
        public int CategoryOrder
        {
            get { return _categoryOrder; }
            protected set
            {
                if (_categoryOrder == value) return;
                _categoryOrder = value;
                RaisePropertyChanged(() => CategoryOrder);
            }
        }

        public string UniqueId
        {
            get { return _uniqueId; }
            protected set
            {
                // Every setter here returns early on an equal value so no change notification
                // fires for a no-op assignment; strings use the static ordinal string.Equals,
                // which also treats two nulls as equal.
                if (string.Equals(_uniqueId, value, StringComparison.Ordinal)) return;
                _uniqueId = value;
                RaisePropertyChanged(() => UniqueId);
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            protected set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public string Description
        {
            get { return _description; }
            protected set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string MoreInformationUrl
        {
            get { return _moreInformationUrl; }
            protected set
            {
                if (string.Equals(_moreInformationUrl, value, StringComparison.Ordinal)) return;
                _moreInformationUrl = value;
                RaisePropertyChanged(() => MoreInformationUrl);
            }
        }

        public int Order
        {
            get { return _order; }
            protected set
            {
                if (_order == value) return;
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        public string SearchableName
        {
            get { return _searchableName; }
            protected set
            {
                if (string.Equals(_searchableName, value, StringComparison.Ordinal)) return;
                _searchableName = value;
                RaisePropertyChanged(() => SearchableName);
            }
        }

        /// <summary>
        /// Null means the product has no sensor; the subclasses then leave the sensor suffix out of
        /// DisplayName and SearchableName.
        /// </summary>
        public Sensor? Sensor
        {
            get { return _sensor; }
            protected set
            {
                if (_sensor == value) return;
                _sensor = value;
                RaisePropertyChanged(() => Sensor);
            }
        }

        /// <summary>
        /// Only replacing the whole set raises notifications, here for CategoryDescription,
        /// Category and Categories; adding to the existing set through Categories.Add, as the
        /// subclass constructors do, raises none.
        /// </summary>
        public ISet<string> Categories
        {
            get { return _categories; }
            protected set
            {
                if (Equals(_categories, value)) return;
                _categories = value;
                RaisePropertyChanged(() => CategoryDescription);
                RaisePropertyChanged(() => Category);
                RaisePropertyChanged(() => Categories);
            }
        }

        /// <summary>
        /// Joins the categories with commas and no spaces, e.g. a set holding "A" and "B" gives
        /// "A,B" in the set's enumeration order; an empty set gives an empty string.
        /// </summary>
        public string CategoryDescription => string.Join(",", Categories);

        public ICommand ViewMoreInfo { get; }

        /// <summary>
        /// Setting IsVisible directly only updates state and notifications; ShowProduct and
        /// HideProduct run only through ShowCommand and HideCommand. ShowCommand and HideCommand
        /// are re-announced so bindings fetch fresh command instances, and ShowOpacity because
        /// subclasses compute it from IsVisible.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                RaisePropertyChanged(() => ShowCommand);
                RaisePropertyChanged(() => HideCommand);
                RaisePropertyChanged(() => ShowOpacity);
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// The expression body builds a new MvxCommand on every read. The guard makes a second
        /// execution while already visible a no-op, and IsVisible is set before ShowProduct runs,
        /// so ShowProduct sees the item as visible.
        /// </summary>
        public ICommand ShowCommand => new MvxCommand(() =>
        {
            if (IsVisible) return;
            IsVisible = true;
            ShowProduct();
        });

        /// <summary>
        /// Mirrors ShowCommand: nothing happens when already hidden, and IsVisible becomes false
        /// before HideProduct is called.
        /// </summary>
        public ICommand HideCommand => new MvxCommand(() =>
        {
            if (!IsVisible) return;
            IsVisible = false;
            HideProduct();
        });

        /// <summary>
        /// Base defaults: no show-on-core action, an empty command, no opacity control and an
        /// opacity of 0; subclasses override the ones they support.
        /// </summary>
        public virtual bool CanShowOnCore => false;

        public virtual ICommand ShowOnCoreCommand => new MvxCommand(() => { });

        public virtual bool ShowOpacity => false;

        public virtual double Opacity => 0;

        /// <summary>
        /// Returns the first element the set enumerates, which is the single category when only one
        /// was added; an empty set gives null.
        /// </summary>
        public string Category => Categories.FirstOrDefault();

        /// <summary>
        /// Only stored and announced here; nothing in this class reads it.
        /// </summary>
        public bool IsDuplicate
        {
            get { return _isDuplicate; }
            set
            {
                if (_isDuplicate == value) return;
                _isDuplicate = value;
                RaisePropertyChanged(() => IsDuplicate);
            }
        }

        /// <summary>
        /// Subclasses perform the actual show or hide; these are called only after IsVisible has
        /// already been changed.
        /// </summary>
        protected abstract void ShowProduct();
        protected abstract void HideProduct();

        private int _categoryOrder;
        private string _uniqueId;
        private string _displayName;
        private string _description;
        private string _moreInformationUrl;
        private int _order;
        private string _searchableName;
        private ISet<string> _categories = new HashSet<string>();
        private Sensor? _sensor;
        private bool _isVisible;
        private bool _isDuplicate;
    }

    /// <summary>
    /// Represents an a processed image on the project pane as a part of the underlying view model
    /// </summary>
    public class ImageProductResultViewModel : BaseProductResult
    {
        /// <summary>
        /// Instantiate a new view model representing a finished image
        /// </summary>
        /// <param name="subSection">The subsection ImageProduct.Service source object</param>
        /// <param name="toggleVisibilityAction"> An action to control visibility of the image (either on or off)  </param>
        public ImageProductResultViewModel(ImageProductSection section, ImageProductSubSection subSection, Action<bool> toggleVisibilityAction, ICommand viewMoreInfo) : base(viewMoreInfo)
        {
            // UniqueId, Sensor and the categories come straight from the subsection and section;
            // the section name becomes the one and only category.
            UniqueId = subSection.UniqueId;
            Sensor = subSection.Sensor;
            _toggleVisibilityAction = toggleVisibilityAction;
            Categories.Add(section.Name);
            // Uses AliasName when set, else Name, and appends the sensor description in
            // parentheses when there is a sensor, e.g. alias "Scan" with a sensor described as D
            // gives "Scan (D)"; without a sensor it is just "Scan".
            DisplayName = $"{subSection.AliasName ?? subSection?.Name}{(Sensor != null ? $" ({Sensor.GetDescription()})" : "") }";
            // Lower-cased name, a space, then the lower-cased sensor description; with no sensor
            // the result ends in the space, e.g. "scan ".
            SearchableName = $"{(subSection.AliasName ?? subSection?.Name)?.ToLowerInvariant()} {Sensor?.GetDescription()?.ToLowerInvariant()}";
            Description = subSection.Description;
            Order = subSection.DisplayOrder;
            MoreInformationUrl = subSection.InfoUrl;
            CategoryOrder = 0;
        }

        /// <summary>
        /// Announces ShowOpacity as well, because ShowOpacity depends on IsOverlayed.
        /// </summary>
        public bool IsOverlayed
        {
            get { return _isOverlayed; }
            set
            {
                if (_isOverlayed == value) return;
                _isOverlayed = value;
                RaisePropertyChanged(() => ShowOpacity);
                RaisePropertyChanged(() => IsOverlayed);
            }
        }

        /// <summary>
        /// All three conditions must hold: overlaid, visible and bound to a ConfiguredLayer;
        /// clearing any one hides the opacity control.
        /// </summary>
        public override bool ShowOpacity => IsOverlayed && IsVisible && VisibleLayer != null;

        /// <summary>
        /// Scales the layer's opacity by 100, e.g. 0.5 becomes 50; with no visible layer the result
        /// is 0.
        /// </summary>
        public override double Opacity => (VisibleLayer?.Opacity ?? 0) * 100;


        /// <summary>
        /// Changing the layer re-announces ShowOpacity and Opacity, since both are computed from
        /// it.
        /// </summary>
        public ConfiguredLayer VisibleLayer
        {
            get { return _visibleLayer; }
            set
            {
                if (Equals(_visibleLayer, value)) return;
                _visibleLayer = value;
                RaisePropertyChanged(nameof(ShowOpacity));
                RaisePropertyChanged(nameof(Opacity));
                RaisePropertyChanged(() => VisibleLayer);
            }
        }

        /// <summary>
        /// Changes the visible value of this image
        /// </summary>
        protected override void HideProduct() =>  _toggleVisibilityAction(false);

        /// <summary>
        /// Changes the visible value of this image
        /// </summary>
        protected override void ShowProduct() => _toggleVisibilityAction(true);

        /// <summary>
        /// Supplied by the creator; HideProduct calls it with false and ShowProduct with true.
        /// </summary>
        private readonly Action<bool> _toggleVisibilityAction;
        private bool _isOverlayed;
        private ConfiguredLayer _visibleLayer;
    }


    /// <summary>
    /// Represents a 'processable' product as part of the view model, which must be explicitly processed and
    /// generated in order to be viewed
    /// </summary>
   public class AddableItemProductResultViewModel : BaseProductResult
    {
        /// <summary>
        /// UniqueId is the item name followed directly by the sensor's enum name with no separator;
        /// with a null sensor it is the name alone.
        /// </summary>
        public AddableItemProductResultViewModel(Mitatix.App.Common.Redux.IStore<AppState> store, AddableItem addableItem, Sensor? sensor, ICommand viewMoreInfo)  : base(viewMoreInfo)
        {
            Item = addableItem;
            Sensor = sensor;
            UniqueId = $"{Item.Name}{sensor}";
            DisplayName = $"{Item.AliasName ?? Item.Name}{(Sensor != null? $" ({Sensor.GetDescription()})" : "")}";
            SearchableName = $"{(Item.AliasName ?? Item.Name)?.ToLowerInvariant()} {Sensor?.GetDescription()?.ToLowerInvariant()}";
            // The item's Type string becomes the one and only category, and CategoryOrder 1 places
            // these after image results, which use 0.
            Categories.Add(Item.Type);
            CategoryOrder = 1;
            // Show-on-core is allowed only for CalculatedExport or a report type whose raw value
            // is -1; ShowOnCoreCommand gives the -1 case the CoreLog provider.
            _canShowOnCore = Item.ReportType == ReportType.CalculatedExport || (int) Item.ReportType == -1;
            _store = store;
        }

        public AddableItem Item { get; }

        public override bool CanShowOnCore => _canShowOnCore;

        /// <summary>
        /// Builds a new command on each read. When allowed, it sets up a half-opaque boundary view
        /// titled with the item name, picking CoreLog for raw report type -1 and BoundaryReport
        /// otherwise, and using the item's first sensor or null. Only BoundaryReport gets the
        /// importedReport provider property. The current project id is read from the store's
        /// navigation state at execution time, not at construction, and goes out in a
        /// ShowBoundaryLayerMessage.
        /// </summary>
        public override ICommand ShowOnCoreCommand => new MvxCommand(() =>
        {
            if (!_canShowOnCore) return;

            var boundaryConfig = new BoundaryViewConfig
            {
                Opacity = 0.5,
                ProviderId = Item.ProductId,
                ProviderType = (int)Item.ReportType == -1 ? BoundaryDataProviders.CoreLog : BoundaryDataProviders.BoundaryReport,
                Sensor = Item.Sensors?.FirstOrDefault(),
                Title = Item.Name
            };

            if (boundaryConfig.ProviderType == BoundaryDataProviders.BoundaryReport)
            {
                boundaryConfig.ProviderProps = new Dictionary<string,object>{ ["importedReport"] = Item.IsImported };
            }

            var currentProject = _store.State.NavigationState.ProjectId;

            _store.Dispatch(new Boxes.Messages.ShowBoundaryLayerMessage(currentProject, boundaryConfig));
        });

        /// <summary>
        /// With a sensor, only that sensor is added through AddSpecificSensor; without one, the
        /// item's general AddCommand runs with a null parameter.
        /// </summary>
        protected override void ShowProduct()
        {
            if (Sensor != null)
            {
                Item.AddSpecificSensor((Sensor)Sensor);
            }
            else
            {
                Item.AddCommand.Execute(null);
            }
        }

        /// <summary>
        /// Set from outside after construction; until it is set, HideProduct does nothing except
        /// the IsVisible change already made by HideCommand.
        /// </summary>
        public Action RemoveAction
        {
            get { return _removeAction; }
            set
            {
                if (Equals(_removeAction, value)) return;
                _removeAction = value;
                RaisePropertyChanged(() => RemoveAction);
            }
        }

        protected override void HideProduct() => RemoveAction?.Invoke();

        private bool _canShowOnCore;
        private readonly Redux.IStore<AppState> _store;
        private Action _removeAction;
    }

    /// <summary>
    /// A view model representing a sensor filter checkbox
    /// </summary>
    public class SensorFilterViewModel : MvxViewModel
    {
        /// <summary>
        /// This overload leaves the display name unset, so DisplayName is built from the sensor and
        /// the product count.
        /// </summary>
        public SensorFilterViewModel(Sensor sensor, Action<Sensor?> showResults, Action<Sensor?>  hideResults)
        {
            Sensor = sensor;
            ShowSensorResults = showResults;
            HideSensorResults = hideResults;
        }

        /// <summary>
        /// This overload leaves Sensor null, so the show and hide callbacks receive null, and
        /// DisplayName shows the given text with no count.
        /// </summary>
        public SensorFilterViewModel(string displayName, Action<Sensor?> showResults, Action<Sensor?> hideResults)
        {
            _displayName = displayName;
            ShowSensorResults = showResults;
            HideSensorResults = hideResults;
        }

        public Sensor? Sensor { get; }

        public int ProductCount
        {
            get { return _productCount; }
            set
            {
                if (_productCount == value) return;
                _productCount = value;
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => ProductCount);
            }
        }

        /// <summary>
        /// A non-blank fixed name wins and ignores ProductCount; otherwise it is the sensor name, a
        /// space and the count in parentheses, e.g. count 3 gives "S (3)" for a sensor S, and count
        /// 0 gives "S " with the trailing space.
        /// </summary>
        public string DisplayName => !string.IsNullOrWhiteSpace(_displayName) ? 
            _displayName : $"{Sensor} {(ProductCount > 0 ? $"({ProductCount})" : string.Empty)}";

        public Action<Sensor?> ShowSensorResults
        {
            get { return _showSensorResults; }
            set
            {
                if (Equals(_showSensorResults, value)) return;
                _showSensorResults = value;
                RaisePropertyChanged(() => ShowSensorResults);
            }
        }

        public Action<Sensor?> HideSensorResults
        {
            get { return _hideSensorResults; }
            set
            {
                if (Equals(_hideSensorResults, value)) return;
                _hideSensorResults = value;
                RaisePropertyChanged(() => HideSensorResults);
            }
        }

        /// <summary>
        /// The notification is raised before the callback runs, and assigning the current value
        /// returns early, so a callback fires once per actual change.
        /// </summary>
        public bool ShowResults
        {
            get { return _showResults; }
            set
            {
                if (_showResults == value) return;
                _showResults = value;
                RaisePropertyChanged(() => ShowResults);
                if (_showResults)
                    ShowSensorResults(Sensor);
                else
                    HideSensorResults(Sensor);
            }
        }

        private string _displayName;
        private int _productCount;
        private Action<Sensor?> _showSensorResults;
        private Action<Sensor?> _hideSensorResults;
        /// <summary>
        /// Starts checked; since the field is initialised directly, no show callback runs for this
        /// first value.
        /// </summary>
        private bool _showResults = true;
    }

    /// <summary>
    /// A view model representing a category filter checkbox
    /// </summary>
    public class CategoryFilterViewModel : MvxViewModel
    {
        /// <summary>
        /// A category name containing "QAQC" (case-sensitive) starts unchecked; the field is
        /// written directly, so the hide callback is not invoked at construction.
        /// </summary>
        public CategoryFilterViewModel(string category, Action<string> showResults, Action<string> hideResults)
        {
            CategoryName = category;
            ShowSensorResults = showResults;
            HideSensorResults = hideResults;
            if (category.Contains("QAQC"))
                _showResults = false;
        }

        /// <summary>
        /// Renaming re-announces DisplayName, since DisplayName is built from CategoryName.
        /// </summary>
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                if (string.Equals(_categoryName, value, StringComparison.Ordinal)) return;
                _categoryName = value;
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => CategoryName);
            }
        }

        public int ProductCount
        {
            get { return _productCount; }
            set
            {
                if (_productCount == value) return;
                _productCount = value;
                RaisePropertyChanged(() => DisplayName);
                RaisePropertyChanged(() => ProductCount);
            }
        }

        /// <summary>
        /// Category name, a space, then the count in parentheses when positive, e.g. "Logs (4)";
        /// with a count of 0 it is "Logs " with the trailing space.
        /// </summary>
        public string DisplayName => CategoryName + " " + (ProductCount > 0 ? $"({ProductCount})" : string.Empty);
        /// <summary>
        /// Both callbacks are get-only, fixed by the constructor, and receive the category name
        /// instead of a sensor.
        /// </summary>
        public Action<string> ShowSensorResults { get; }
        public Action<string> HideSensorResults { get; }

        /// <summary>
        /// Same pattern as the sensor filter: the notification comes first, then the show or hide
        /// callback with CategoryName, and only on an actual change.
        /// </summary>
        public bool ShowResults
        {
            get { return _showResults; }
            set
            {
                if (_showResults == value) return;
                _showResults = value;
                RaisePropertyChanged(() => ShowResults);
                if (_showResults)
                    ShowSensorResults(CategoryName);
                else
                    HideSensorResults(CategoryName);
            }
        }

        private string _categoryName;
        private int _productCount;
        private bool _showResults = true;
    }
}
