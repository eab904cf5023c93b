/*
 * Builds a searchable product list for the current borehole from the store state and narrows it by
 * sensor filters, category filters and free text. Update receives each new AppState and rebuilds
 * the image-product entries and the report-item entries only when their change markers or item
 * counts differ; it then syncs both lists into ProductResults. Filter items are switched through
 * their ShowResults values. Their callbacks and the Selected* setters wrap batches of switches
 * with a shared counter, so that each batch ends in one recompute of the display texts and one
 * FilterChanged call. MatchFilter tests one result against all three filters, and MatchProduct
 * serves text matching for products not yet shown. Picking a product or a filter item works like a
 * tap: the change is applied, and the selection is cleared again 200 ms later on the main thread.
 */
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Report.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Components.Website;
using Mitatix.App.Common.Components.Website.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.Utilities;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.ProductFinder
{
    public class ProductFinderViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Raised by UpdateFilter once no batch of filter changes is open, so listeners re-run
        /// MatchFilter against the new sensor, category and text state.
        /// </summary>
        private Action _filterChanged;
        public Action FilterChanged
        {
            get
            {
                return _filterChanged;
            }
            set
            {
                if (Equals(_filterChanged, value))
                {
                    return;
                }

                _filterChanged = value;
                RaisePropertyChanged(() => FilterChanged);
            }
        }

        private OverlayConfigurationViewModel _configurationViewModel;
        public OverlayConfigurationViewModel ConfigurationViewModel
        {
            get
            {
                return _configurationViewModel;
            }
            set
            {
                if (Equals(_configurationViewModel, value))
                {
                    return;
                }

                _configurationViewModel = value;
                RaisePropertyChanged(() => ConfigurationViewModel);
            }
        }

        /// <summary>
        /// A new command is built on every read. The lambda opens the website view model before it
        /// dispatches the navigation. new Uri throws on a null or unparsable string, so the view is
        /// already shown by the time that failure happens.
        /// </summary>
        public ICommand ShowWebsiteCommand
        {
            get
            {
                return new MvxCommand<string>(
                    (url) =>
                    {
                        ShowViewModel<WebsiteWithCloseViewModel>();

                        var uri = new Uri(url);
                        Dispatch(new NavigateToUrl(uri, true, "Additional information"));
                    });
            }
        }

        /// <summary>
        /// Selecting the "Any sensors" item goes through the SelectedSensorFilter setter, which
        /// switches every sensor item back on.
        /// </summary>
        public ICommand ClearSensorFilter
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        SelectedSensorFilter = _allSensorFilterItem;
                    });
            }
        }

        /// <summary>
        /// False both before the filters are initialized (null item) and while the "Any sensors"
        /// item is on. UpdateSensorsToFilter raises a change for it after each recompute.
        /// </summary>
        public bool CanClearSensors
        {
            get
            {
                return _allSensorFilterItem?.ShowResults == false;
            }
        }

        /// <summary>
        /// Same rule as CanClearSensors, for the "All categories" item, refreshed by
        /// UpdateCategoriesToFilter.
        /// </summary>
        public bool CanClearCategories
        {
            get
            {
                return _allCategoryFilterItem?.ShowResults == false;
            }
        }

        public ICommand ClearCategoryFilter
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        SelectedCategoryFilter = _allCategoryFilterItem;
                    });
            }
        }

        public string Title
        {
            get
            {
                return "Products";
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
                if (string.Equals(_boreholeId, value))
                {
                    return;
                }
                _boreholeId = value;
                RaisePropertyChanged(() => BoreholeId);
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
                if (string.Equals(_projectId, value))
                {
                    return;
                }
                _projectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// The same instance is kept for the life of the view model, because UpdateProductResults
        /// edits it in place rather than replacing it.
        /// </summary>
        private MvxObservableCollection<IProductResult> _productResults = new MvxObservableCollection<IProductResult>();
        public MvxObservableCollection<IProductResult> ProductResults
        {
            get
            {
                return _productResults;
            }
            set
            {
                if (Equals(_productResults, value))
                {
                    return;
                }

                _productResults = value;
                // NotVisibleProducts is derived from this collection, so its change is announced
                // together with the replacement.
                RaisePropertyChanged(() => NotVisibleProducts);
                RaisePropertyChanged(() => ProductResults);
            }
        }

        public IEnumerable<IProductResult> NotVisibleProducts
        {
            get
            {
                // Lazy query: it is re-evaluated against the current IsVisible values on each
                // enumeration rather than cached.
                return ProductResults.Where(x => !x.IsVisible);
            }
        }

        /// <summary>
        /// Toggles between the full result list and the quick-search mode used by FilterText and
        /// SelectedProduct. The extra ShowResultListChanged callback fires only on a real change.
        /// </summary>
        public bool ShowResultList
        {
            get
            {
                return _showResultList;
            }
            set
            {
                if (_showResultList == value) { return; }
                _showResultList = value;
                RaisePropertyChanged(() => ShowResultList);
                ShowResultListChanged?.Invoke();
            }
        }

        private Action _showResultListChanged;
        public Action ShowResultListChanged
        {
            get
            {
                return _showResultListChanged;
            }
            set
            {
                if (Equals(_showResultListChanged, value))
                {
                    return;
                }

                _showResultListChanged = value;
                RaisePropertyChanged(() => ShowResultListChanged);
            }
        }

        private ICommand _showResultsCommand;
        public ICommand ShowResultsCommand
        {
            get
            {
                return _showResultsCommand;
            }
            private set
            {
                if (Equals(_showResultsCommand, value))
                {
                    return;
                }
                _showResultsCommand = value;
                RaisePropertyChanged(() => ShowResultsCommand);
            }
        }

        private ICommand _hideResultsCommand;
        public ICommand HideResultsCommand
        {
            get
            {
                return _hideResultsCommand;
            }
            private set
            {
                if (Equals(_hideResultsCommand, value))
                {
                    return;
                }
                _hideResultsCommand = value;
                RaisePropertyChanged(() => HideResultsCommand);
            }
        }
        /// <summary>
        /// Nesting depth of open filter batches. Zero means changes are applied at once; each
        /// Increase must be paired with a Decrease, or UpdateFilter and the "All" item callbacks
        /// stay silent for good.
        /// </summary>
        private int _processFilterUpdateCounter;
        private bool ProcessFilterUpdates
        {
            get
            {
                return _processFilterUpdateCounter == 0;
            }
        }

        private void IncreaseProcessFilterUpdatesCounter()
        {
            _processFilterUpdateCounter++;
        }

        /// <summary>
        /// Closing the outermost batch does the deferred work once: it refreshes both display texts
        /// and the All items, then fires FilterChanged. For example, if SelectedSensorFilter
        /// switches five items, the nested callbacks lift the counter to 2 and drop it back to 1
        /// several times, and only the final drop to 0 reaches this block.
        /// </summary>
        private void DecreaseProcessFilterUpdatesCounter()
        {
            _processFilterUpdateCounter--;
            if (ProcessFilterUpdates)
            {
                UpdateSensorsToFilter();
                UpdateCategoriesToFilter();
                UpdateFilter();
            }
        }

        private MvxObservableCollection<SensorFilterViewModel> _sensorFilterItems = new MvxObservableCollection<SensorFilterViewModel>();
        public MvxObservableCollection<SensorFilterViewModel> SensorFilterItems
        {
            get
            {
                return _sensorFilterItems;
            }
            set
            {
                if (Equals(_sensorFilterItems, value))
                {
                    return;
                }

                _sensorFilterItems = value;
                RaisePropertyChanged(() => SensorFilterItems);
            }
        }

        /// <summary>
        /// Setting a value acts as a tap. "Any sensors" turns every sensor item on; any other item
        /// becomes the only one on. The selection is then reset to null, so the same item can be
        /// tapped again.
        /// </summary>
        public SensorFilterViewModel SelectedSensorFilter
        {
            get
            {
                return _selectedSensorFilter;
            }
            set
            {
                if (_selectedSensorFilter == value)
                {
                    return;
                }

                _selectedSensorFilter = value;
                RaisePropertyChanged(() => SelectedSensorFilter);

                // A reset to null only raises the property change and leaves the filters as they
                // are.
                if (_selectedSensorFilter != null)
                {
                    // Opening a batch makes the "Any sensors" callbacks return early while the
                    // loop below changes ShowResults, so they cannot undo the loop's choices.
                    IncreaseProcessFilterUpdatesCounter();

                    foreach (var sensorFilter in SensorFilterItems)
                    {
                        // Example with the items Any, No sensor, S1 and S2: tapping S1 leaves only
                        // S1 on, and Any is turned off too. Tapping Any turns all four on.
                        sensorFilter.ShowResults = _selectedSensorFilter == _allSensorFilterItem || sensorFilter == value;
                    }

                    // Closing the batch triggers the single display refresh and FilterChanged for
                    // the whole loop.
                    DecreaseProcessFilterUpdatesCounter();

                    if (_selectedSensorFilter != null)
                    {
                        // The reset runs on a thread-pool continuation, so it is sent back to the
                        // main thread before the bound property is touched.
                        Task.Delay(200)
                            .ContinueWith((task) =>
                            {
                                Dispatcher.RequestMainThreadAction(() =>
                                {
                                    SelectedSensorFilter = null;
                                }, true);
                            });
                    }
                }
            }
        }

        private string _sensorFilterDisplay;
        public string SensorFilterDisplay
        {
            get
            {
                return _sensorFilterDisplay;
            }
            set
            {
                if (_sensorFilterDisplay == value)
                {
                    return;
                }

                _sensorFilterDisplay = value;
                RaisePropertyChanged(() => SensorFilterDisplay);
            }
        }

        private MvxObservableCollection<CategoryFilterViewModel> _categoryFilterItems = new MvxObservableCollection<CategoryFilterViewModel>();
        public MvxObservableCollection<CategoryFilterViewModel> CategoryFilterItems
        {
            get
            {
                return _categoryFilterItems;
            }
            set
            {
                if (Equals(_categoryFilterItems, value))
                {
                    return;
                }

                _categoryFilterItems = value;
                RaisePropertyChanged(() => CategoryFilterItems);
            }
        }

        /// <summary>
        /// Tap semantics as for SelectedSensorFilter, with one difference: "All categories" turns
        /// on every category whose name does not contain "QAQC".
        /// </summary>
        public CategoryFilterViewModel SelectedCategoryFilter
        {
            get
            {
                return _selectedCategoryFilter;
            }
            set
            {
                if (_selectedCategoryFilter == value)
                {
                    return;
                }

                _selectedCategoryFilter = value;
                RaisePropertyChanged(() => SelectedCategoryFilter);

                if (_selectedCategoryFilter != null)
                {
                    IncreaseProcessFilterUpdatesCounter();

                    foreach (var categoryFilter in CategoryFilterItems)
                    {
                        // Example with the items All, Logs and QAQC Checks: tapping All leaves
                        // Logs and All on and QAQC Checks off. Tapping QAQC Checks leaves only
                        // that item on.
                        categoryFilter.ShowResults = (_allCategoryFilterItem == _selectedCategoryFilter && !categoryFilter.CategoryName.Contains("QAQC")) || categoryFilter == value;
                    }

                    DecreaseProcessFilterUpdatesCounter();

                    if (_selectedCategoryFilter != null)
                    {
                        // Clears the selection after the delay on the main thread, as the sensor
                        // setter does.
                        Task.Delay(200)
                            .ContinueWith((task) =>
                            {
                                Dispatcher.RequestMainThreadAction(() =>
                                {
                                    SelectedCategoryFilter = null;
                                }, true);
                            });
                    }
                }
            }
        }

        private string _categoryFilterDisplay;
        public string CategoryFilterDisplay
        {
            get
            {
                return _categoryFilterDisplay;
            }
            set
            {
                if (_categoryFilterDisplay == value)
                {
                    return;
                }

                _categoryFilterDisplay = value;
                RaisePropertyChanged(() => CategoryFilterDisplay);
            }
        }

        private IProductResult _selectedProduct;
        /// <summary>
        /// Picking a product toggles it: a shown product runs its HideCommand and a hidden one its
        /// ShowCommand. The selection is then cleared after 200 ms and the filter re-run, since
        /// visibility affects MatchProduct and NotVisibleProducts.
        /// </summary>
        public IProductResult SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                if (_selectedProduct == value)
                {
                    return;
                }
                _selectedProduct = value;
                RaisePropertyChanged(() => SelectedProduct);

                if (_selectedProduct != null)
                {
                    if (_selectedProduct.IsVisible)
                    {
                        _selectedProduct.HideCommand.Execute(null);
                    }
                    else
                    {
                        _selectedProduct.ShowCommand.Execute(null);
                    }

                    Task.Delay(200)
                        .ContinueWith((task) =>
                        {
                            Dispatcher.RequestMainThreadAction(() =>
                            {
                                SelectedProduct = null;
                                UpdateFilter();
                            }, true);
                        });
                }

                // In quick-search mode, picking a product ends the search by clearing the text.
                // This also runs for the delayed null reset, where clearing again has no further
                // effect.
                if (!ShowResultList)
                {
                    FilterText = null;
                }
            }
        }

        private bool _isQuickSearching;
        public bool IsQuickSearching
        {
            get
            {
                return _isQuickSearching;
            }
            set
            {
                if (_isQuickSearching == value)
                {
                    return;
                }

                _isQuickSearching = value;
                RaisePropertyChanged(() => IsQuickSearching);
            }
        }
        private bool _showResultList;

        private bool _forceExpand;
        public bool ForceExpand
        {
            get
            {
                return _forceExpand;
            }
            set
            {
                if (_forceExpand == value) { return; }
                _forceExpand = value;
                RaisePropertyChanged(() => ForceExpand);
                RaisePropertyChanged(() => ForceExpand);
            }
        }

        /// <summary>
        /// Each change stores a lowercased copy for MatchFilter, tracks whether the text turned
        /// empty or non-empty, and always ends with UpdateFilter.
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText;
            }
            set
            {
                if (string.Equals(_filterText, value))
                {
                    return;
                }
                _filterText = value;
                RaisePropertyChanged(() => FilterText);

                // Lowercased once here so that each MatchFilter call can use an ordinal substring
                // search without converting case again.
                _lowerCaseFilterText = _filterText?.ToLowerInvariant();

                // Only the switches between empty and non-empty text matter for ForceExpand.
                // Typing "ab" after "a" leaves both flags false and sends nothing to the
                // debouncer.
                var hadNoFilterText = _hasNoFilterText;
                _hasNoFilterText = String.IsNullOrWhiteSpace(_filterText);

                // While the full list is shown, typing changes neither the quick-search flag nor
                // the forced expansion.
                if (!ShowResultList)
                {
                    if (!_hasNoFilterText
                        && !IsQuickSearching)
                    {
                        IsQuickSearching = true;
                    }

                    // The debouncer applies only the last value within 500 ms, so typing a letter
                    // and deleting it at once ends with ForceExpand unchanged.
                    if (hadNoFilterText != _hasNoFilterText)
                    {
                        _forceExpandDebouncer?.Debounce(!_hasNoFilterText);
                    }
                }

                UpdateFilter();
            }
        }
        private string _filterText;
        private string _lowerCaseFilterText;
        /// <summary>
        /// Starts true to match the null _filterText, so the first non-empty text counts as a
        /// switch.
        /// </summary>
        private bool _hasNoFilterText = true;
        private SensorFilterViewModel _selectedSensorFilter;
        /// <summary>
        /// Created on the first data update; null until then, which CanClearSensors and the
        /// callbacks check for.
        /// </summary>
        private SensorFilterViewModel _allSensorFilterItem;
        /// <summary>
        /// Stands for results whose Sensor is null in MatchFilter.
        /// </summary>
        private SensorFilterViewModel _noSensorFilterItem;
        private CategoryFilterViewModel _allCategoryFilterItem;
        private CategoryFilterViewModel _selectedCategoryFilter;

        /// <summary>
        /// Defaults to MatchProductFunction from the constructor. It is a settable property so a
        /// view can bind to it or replace it.
        /// </summary>
        public Func<string, object, bool> MatchProduct
        {
            get
            {
                return _matchProductFunction;
            }
            set
            {
                if (Equals(_matchProductFunction, value))
                {
                    return;
                }

                _matchProductFunction = value;
                RaisePropertyChanged(() => MatchProduct);
            }
        }

        /// <summary>
        /// Looked up on each call rather than stored, so the current report configuration instance
        /// is used every time. Callers must handle a null result.
        /// </summary>
        private Func<ReportConfigurationViewModel> _getReportConfigurationViewModel = ReportConfigurationViewModel.GetCurrent;
        private DebounceUtility<bool> _forceExpandDebouncer;
        /// <summary>
        /// Rebuilt from scratch when the image-product data changes. Entries with a repeated
        /// UniqueId stay in the list, marked IsDuplicate.
        /// </summary>
        private List<ImageProductResultViewModel> _imageProductResultViewModels = new List<ImageProductResultViewModel>();
        /// <summary>
        /// Replaced as a whole list when the count of addable items changes.
        /// </summary>
        private List<AddableItemProductResultViewModel> _reportProductResultViewModels = new List<AddableItemProductResultViewModel>();
        public ProductFinderViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            ShowResultsCommand = new MvxCommand(() =>
            {
                ShowResultList = true;
            });
            HideResultsCommand = new MvxCommand(() =>
            {
                HideResults();
            });

            // Installs the default matcher; see MatchProductFunction for its rules.
            MatchProduct = MatchProductFunction;

            // ForceExpand is set through the dispatcher after 500 ms without a new value, so only
            // the settled expand state reaches the view.
            _forceExpandDebouncer = new DebounceUtility<bool>(
                TimeSpan.FromMilliseconds(500),
                (value) =>
                {
                    ForceExpand = value;
                },
                Dispatcher);
        }

        /// <summary>
        /// Leaves the list view and resets every sensor and category item to shown, including QAQC
        /// categories, inside one batch. This yields a single refresh and FilterChanged when
        /// DecreaseProcessFilterUpdatesCounter runs.
        /// </summary>
        private void HideResults()
        {
            IncreaseProcessFilterUpdatesCounter();
            ShowResultList = false;
            foreach (var sensorFilter in SensorFilterItems)
            {
                sensorFilter.ShowResults = true;
            }
            foreach (var categoryFilter in CategoryFilterItems)
            {
                categoryFilter.ShowResults = true;
            }
            // The selection and the text are cleared only after the delay, on the main thread.
            // FilterText = null then fires its own UpdateFilter.
            Task.Delay(200).ContinueWith((task) =>
            {
                Dispatcher.RequestMainThreadAction(() =>
                {
                    SelectedProduct = null;
                    FilterText = null;
                }, true);
            });
            DecreaseProcessFilterUpdatesCounter();
        }

        /// <summary>
        /// Runs for each new AppState. The steps are ordered: the ids must be set before the
        /// borehole lookups, the filters must exist before products add their sensor and category
        /// items, and ProductResults is synced only after both product lists have been rebuilt.
        /// </summary>
        protected override void Update(AppState state)
        {
            // Lets the report configuration see the state first, so its AddableItems are current
            // when UpdateReportProducts counts them below.
            _getReportConfigurationViewModel()?.UpdatePublic(state);
            BoreholeId = state.NavigationState.BoreholeId;
            ProjectId = state.NavigationState.ProjectId;
            // With no borehole selected, only the ids are updated; the product lists keep their
            // last contents.
            if (BoreholeId == null)
            {
                return;
            }

            var boreholeState = AppStateSelectors.GetBoreholeState(state, BoreholeId);

            if (boreholeState == null) { return; }

            // Loading state is updated even when there is no data yet, so the view can show
            // progress before the first results.
            IsLoading = boreholeState.ImageProducts.IsFetching;
            if (!boreholeState.HasData)
            {
                return;
            }

            // The All and No sensor items are created once, on the first update that has data.
            InitializeFiltersIfNeeded();

            bool updatedProductResults = false;
            // The two update calls report whether their lists were rebuilt. Either one is enough
            // to resync ProductResults.
            if (UpdateImageProducts(boreholeState, state))
            {
                updatedProductResults = true;
            }

            // Runs after the image products are rebuilt so that newly built entries are on the
            // list it updates, although it acts only when the layer change date moves.
            UpdateLayersVisibility(state);

            if (UpdateReportProducts())
            {
                updatedProductResults = true;
            }
            UpdateReportItemsVisibility();

            // Skipping the sync when nothing was rebuilt avoids needless collection diffs on
            // unrelated state changes.
            if (updatedProductResults)
            {
                UpdateProductResults();
            }
        }

        /// <summary>
        /// Each group is initialized once; its All item being null is the marker that it has not
        /// been set up yet.
        /// </summary>
        private void InitializeFiltersIfNeeded()
        {
            if (_allSensorFilterItem == null)
            {
                InitializeSensorFilters();
            }
            if (_allCategoryFilterItem == null)
            {
                InitializeCategoryFilters();
            }
        }

        /// <summary>
        /// Creates the fixed "Any sensors" and "No sensor" items. Sensor items found in the data
        /// are appended after them by AddNewImageProduct.
        /// </summary>
        private void InitializeSensorFilters()
        {
            // The first callback switches every item that is off back on; the second switches
            // every item off. Both return early while a batch is open, so they act only when the
            // All item is toggled on its own, not as a side effect of other changes.
            _allSensorFilterItem = new SensorFilterViewModel("Any sensors", (sensor) =>
            {
                if (!ProcessFilterUpdates) { return; }
                IncreaseProcessFilterUpdatesCounter();
                foreach (var sensorFilterItem in SensorFilterItems.Where(x => !x.ShowResults))
                {
                    sensorFilterItem.ShowResults = true;
                }
                DecreaseProcessFilterUpdatesCounter();
            }, (sensor) =>
            {
                if (!ProcessFilterUpdates) { return; }
                IncreaseProcessFilterUpdatesCounter();
                foreach (var sensorFilterItem in SensorFilterItems.Where(x => x.ShowResults))
                {
                    sensorFilterItem.ShowResults = false;
                }
                DecreaseProcessFilterUpdatesCounter();
            });
            // Added first, so it always leads the list and is skipped by the counts in
            // UpdateSensorsToFilter.
            SensorFilterItems.Add(_allSensorFilterItem);

            // The first callback refreshes the display text and the filter. The second turns "Any
            // sensors" off inside a batch, so the All item's own off-callback returns early
            // instead of switching every other sensor off as well.
            _noSensorFilterItem = new SensorFilterViewModel("No sensor", (sensor) =>
            {
                UpdateSensorsToFilter();
                UpdateFilter();
            }, (sensor) =>
            {
                IncreaseProcessFilterUpdatesCounter();
                if (_allSensorFilterItem != null)
                {
                    _allSensorFilterItem.ShowResults = false;
                }
                DecreaseProcessFilterUpdatesCounter();
            });
            SensorFilterItems.Add(_noSensorFilterItem);

            // Sets the initial display text once these two items exist.
            UpdateSensorsToFilter();
        }

        /// <summary>
        /// Creates the fixed "All categories" item, whose turn-on callback skips names containing
        /// "QAQC". Other categories are added from the data by AddMissingCategories.
        /// </summary>
        private void InitializeCategoryFilters()
        {
            _allCategoryFilterItem = new CategoryFilterViewModel("All categories", (categoryName) =>
            {
                if (!ProcessFilterUpdates) { return; }
                IncreaseProcessFilterUpdatesCounter();
                foreach (var categoryFilterItem in CategoryFilterItems.Where(x => !x.ShowResults))
                {
                    // QAQC categories are never switched on by the All item; they must be picked
                    // one at a time.
                    if (!categoryFilterItem.CategoryName.Contains("QAQC"))
                    {
                        categoryFilterItem.ShowResults = true;
                    }
                }
                DecreaseProcessFilterUpdatesCounter();
            }, (categoryName) =>
            {
                if (!ProcessFilterUpdates) { return; }
                IncreaseProcessFilterUpdatesCounter();
                foreach (var categoryFilterItem in CategoryFilterItems.Where(x => x.ShowResults))
                {
                    categoryFilterItem.ShowResults = false;
                }
                DecreaseProcessFilterUpdatesCounter();
            });
            CategoryFilterItems.Add(_allCategoryFilterItem);

            UpdateCategoriesToFilter();
        }

        /// <summary>
        /// Rebuilds the image entries only when the image products' modified date changes. It
        /// flattens sensors into non-background sections and then into subsections, skipping
        /// background subsections and the product shown as the bottom layer (Order 0). Each entry
        /// gets a visibility callback that dispatches layer messages.
        /// </summary>
        private bool UpdateImageProducts(BoreholeState boreholeState, AppState state)
        {
            if (!DidChange(boreholeState.ImageProducts.ModifiedDate, "ImageProductModifiedDate")) { return false; }
            _imageProductResultViewModels.Clear();
            var layerConfig = Selectors.GetLayerConfigForBorehole(state, BoreholeId);
            // The layer with Order 0 is excluded from the results, which prevents the background
            // layer from being offered as a product.
            var backgroundLayer = layerConfig.VisibleLayers.FirstOrDefault(x => x.Order == 0);

            var sensors = new List<IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ImageProductSensor>();
            sensors.AddRange(boreholeState.ImageProducts.Sensors);
            // Entries are sorted by DisplayName before the duplicate check, so the first entry in
            // that order with a given UniqueId becomes the primary one.
            foreach (var item in sensors
                        .SelectMany(x => x.Sections
                            .Where(y => !y.IsBackground)
                            .Select(y => new
                            {
                                Sensor = x,
                                Section = y
                            }))
                        .SelectMany(x => x.Section.SubSections
                            .Where(y => !y.IsBackground
                                        && y.UniqueId != backgroundLayer?.Product?.UniqueId)
                            .Select(y => new ImageProductResultViewModel(x.Section, y, (isVisible) =>
                            {
                                // Showing dispatches a single show message. Hiding also removes
                                // the layer from the workspace before it dispatches the hide
                                // message.
                                if (isVisible)
                                {
                                    Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, y));
                                }
                                else
                                {
                                    Dispatch(new RemoveLayerFromWorkspaceMessage(y.UniqueId));
                                    Dispatch(new HideLayerMessage(y.UniqueId));
                                }
                            }, ShowWebsiteCommand)))
                        .OrderBy(x => x.DisplayName))
            {
                // Example: subsection X appears under sections "Logs" and "Images". The first
                // entry keeps its place and gains both categories, and the second is marked
                // IsDuplicate so MatchFilter drops it.
                var existingImageResult = _imageProductResultViewModels.FirstOrDefault(x => x.UniqueId == item.UniqueId);
                if (existingImageResult != null)
                {
                    UpdateExistingImageProductCategories(existingImageResult, item);
                    item.IsDuplicate = true;
                }
                // Duplicates are added as well; they stay in ProductResults but never pass
                // MatchFilter.
                AddNewImageProduct(item);
            }
            return true;
        }

        /// <summary>
        /// Merges the categories of a later copy into the primary entry without repeating any, so
        /// filtering by either category finds the primary entry.
        /// </summary>
        private void UpdateExistingImageProductCategories(ImageProductResultViewModel existingItem, ImageProductResultViewModel newItem)
        {
            foreach (var category in newItem.Categories)
            {
                if (!existingItem.Categories.Contains(category))
                {
                    existingItem.Categories.Add(category);
                }
            }
        }

        /// <summary>
        /// Registers the entry and makes sure its sensor and categories are available as filter
        /// items.
        /// </summary>
        private void AddNewImageProduct(ImageProductResultViewModel item)
        {
            _imageProductResultViewModels.Add(item);

            // One filter item per distinct sensor value. Entries without a sensor are covered by
            // the "No sensor" item.
            if (item.Sensor != null && !SensorFilterItems.Any(x => x.Sensor == item.Sensor))
            {
                SensorFilterItems.Add(new SensorFilterViewModel(item.Sensor.Value, (sensor) =>
                {
                    UpdateSensorsToFilter();
                    UpdateFilter();
                }, (sensor) =>
                {
                    // Turning one sensor off turns "Any sensors" off inside a batch, so the All
                    // item's callback does not cascade and switch off every other sensor.
                    IncreaseProcessFilterUpdatesCounter();
                    if (_allSensorFilterItem != null)
                    {
                        _allSensorFilterItem.ShowResults = false;
                    }
                    DecreaseProcessFilterUpdatesCounter();
                }));
                UpdateSensorsToFilter();
            }

            // Categories come from both image and report entries, so both paths share this method.
            AddMissingCategories(item.Categories);
        }

        /// <summary>
        /// Adds a filter item for each category name not yet listed, matched by exact name. New
        /// items start in whatever ShowResults state their constructor gives them.
        /// </summary>
        private void AddMissingCategories(IEnumerable<string> categories)
        {
            foreach (var category in categories)
            {
                // Repeated names within one call are added once, because the check sees items
                // added earlier in the same loop.
                if (!CategoryFilterItems.Any(x => x.CategoryName == category))
                {
                    CategoryFilterItems.Add(new CategoryFilterViewModel(category, (section) =>
                    {
                        UpdateCategoriesToFilter();
                        UpdateFilter();
                    }, (section) =>
                    {
                        IncreaseProcessFilterUpdatesCounter();
                        if (_allCategoryFilterItem != null)
                        {
                            _allCategoryFilterItem.ShowResults = false;
                        }
                        DecreaseProcessFilterUpdatesCounter();
                    }));
                    UpdateCategoriesToFilter();
                }
            }
        }

        /// <summary>
        /// Marks image entries as shown or hidden from the borehole's configured visible layers,
        /// matched on product UniqueId. The visibility pass runs only when the set of visible
        /// layers actually differs from the stored copy.
        /// </summary>
        private bool UpdateLayersVisibility(AppState state)
        {
            var layerConfig = Selectors.GetLayerConfigForBorehole(state, BoreholeId);
            // The return value is not used by Update.
            if (!DidChange(layerConfig.LayersChangedDate, "LayerChangedDate")) { return false; }

            // The set counts as changed if the counts differ or any current layer is missing from
            // the stored copy. This is a membership check, so a pure reordering of the same layers
            // is not treated as a change.
            if (_visibleConfiguredLayers.Count != layerConfig.VisibleLayers.Count()
                || layerConfig.VisibleLayers
                    .Any(x => !_visibleConfiguredLayers.Contains(x)))
            {
                _visibleConfiguredLayers = layerConfig.VisibleLayers.ToList();
                foreach (var product in _imageProductResultViewModels)
                {
                    var visibleLayer = _visibleConfiguredLayers.FirstOrDefault(x => x.Product.UniqueId == product.UniqueId);

                    if (visibleLayer == null)
                    {
                        product.IsVisible = false;
                        product.VisibleLayer = null;
                    }
                    else
                    {
                        product.IsVisible = true;
                        product.VisibleLayer = visibleLayer;
                    }
                }
                UpdateFilter();
            }

            // Overlay mode is applied to every image entry whenever the layer date moves, even if
            // the visible set is the same.
            foreach (var product in _imageProductResultViewModels)
            {
                product.IsOverlayed = !layerConfig.SideBySide;
            }
            return true;
        }

        /// <summary>
        /// Last seen number of addable report items; it is the only change signal for the report
        /// entries.
        /// </summary>
        private int _addableCount;
        /// <summary>
        /// Rebuilds the report entries when the count of addable items changes. An item with
        /// sensors yields one entry per sensor, and an item without sensors yields one entry with a
        /// null sensor. For example, an item with sensors A and B gives two entries, and an item
        /// with none gives one.
        /// </summary>
        private bool UpdateReportProducts()
        {
            var configurationViewModel = _getReportConfigurationViewModel();
            if (configurationViewModel == null)
            {
                return false;
            }

            // A change that keeps the same count, such as swapping one item for another, does not
            // trigger a rebuild.
            if (_addableCount == configurationViewModel.AddableItems.Count())
            {
                return false;
            }
            _addableCount = configurationViewModel.AddableItems.Count();

            _reportProductResultViewModels = configurationViewModel.AddableItems
                .SelectMany(x =>
                {
                    var viewModels = new List<AddableItemProductResultViewModel>();
                    // Null and empty sensor lists are treated alike and produce the single
                    // sensorless entry.
                    if (x.Sensors != null
                        && x.Sensors.Count() > 0)
                    {
                        foreach (var sensor in x.Sensors)
                        {
                            viewModels.Add(new AddableItemProductResultViewModel(Store, x, sensor, ShowWebsiteCommand));
                        }
                    }
                    else
                    {
                        viewModels.Add(new AddableItemProductResultViewModel(Store, x, null, ShowWebsiteCommand));
                    }
                    return viewModels;
                })
                .ToList();
            // Report categories join the category filters just as image categories do.
            foreach (var newItem in _reportProductResultViewModels)
            {
                AddMissingCategories(newItem.Categories);
            }

            return true;
        }

        /// <summary>
        /// When the borehole's report change time moves, it clears every report entry's visible
        /// state and remove action, then marks the entries that match items currently placed on the
        /// borehole.
        /// </summary>
        private void UpdateReportItemsVisibility()
        {
            var boreholeInstnace = BoreholeItemsContainerViewModel.GetCurrent();
            // No borehole container means nothing can be shown, so the entries keep their previous
            // state.
            if (boreholeInstnace == null
                || !DidChange(boreholeInstnace.ReportsChangedDateTime, "BoreholeReports")) { return; }

            // Each entry is reset before matching, so entries whose item was removed from the
            // borehole become hidden again.
            foreach (var item in _reportProductResultViewModels)
            {
                item.IsVisible = false;
                item.RemoveAction = null;
            }
            UpdateVisibilityForItems();
            UpdateVisibilityForBoundaryItems();
            UpdateFilter();
        }

        /// <summary>
        /// Matches each placed item to a report entry and makes that entry visible with a remove
        /// action bound to it.
        /// </summary>
        private void UpdateVisibilityForItems()
        {
            var boreholeInstnace = BoreholeItemsContainerViewModel.GetCurrent();
            if (boreholeInstnace == null) { return; }
            foreach (var visibleItem in boreholeInstnace.Items)
            {
                
                // A null SensorType becomes a null sensor, which then matches the sensorless
                // entries built in UpdateReportProducts.
                Sensor? reportSensor = null;
                if (visibleItem.Model?.SensorType != null)
                {
                    reportSensor = (Sensor)visibleItem.Model.SensorType;
                }
                
                // An entry matches on sensor plus alias name, or on alias name equal to the item's
                // title. Only the first matching entry is marked.
                var product = _reportProductResultViewModels.FirstOrDefault(x =>
                    (x.Sensor == reportSensor && x.Item.AliasName == visibleItem.Model?.AliasName)
                    || x.Item.AliasName == visibleItem.Title);
                if (product != null)
                {
                    product.IsVisible = true;
                    // The action captures this container and this item, so removing later acts on
                    // the item as it was placed at this update.
                    product.RemoveAction = () =>
                    {
                        boreholeInstnace.RemoveItem(visibleItem);
                    };
                }
            }
        }
        /// <summary>
        /// Same matching as UpdateVisibilityForItems, applied to the container's boundary items.
        /// </summary>
        private void UpdateVisibilityForBoundaryItems()
        {
            var boreholeInstnace = BoreholeItemsContainerViewModel.GetCurrent();
            if (boreholeInstnace == null) { return; }
            foreach (var visibleItem in boreholeInstnace.BoundaryItems)
            {
                Sensor? reportSensor = null;
                if (visibleItem.Model?.SensorType != null)
                {
                    reportSensor = (Sensor)visibleItem.Model.SensorType;
                }

                var product = _reportProductResultViewModels.FirstOrDefault(x =>
                    (x.Sensor == reportSensor && x.Item.AliasName == visibleItem.Model?.AliasName)
                    || x.Item.AliasName == visibleItem.Title);
                if (product != null)
                {
                    product.IsVisible = true;
                    product.RemoveAction = () =>
                    {
                        boreholeInstnace.RemoveItem(visibleItem);
                    };
                }
            }
        }

        /// <summary>
        /// Brings ProductResults in line with the image and report lists by removing and adding
        /// single items on the same collection. Bound views therefore get per-item change notices
        /// instead of a new collection.
        /// </summary>
        private void UpdateProductResults()
        {
            var newCollection = new List<IProductResult>(_imageProductResultViewModels);
            newCollection.AddRange(_reportProductResultViewModels);

            // A copy is iterated because items are removed from the live collection inside the
            // loop.
            foreach (var item in ProductResults.ToList())
            {
                if (!newCollection.Contains(item))
                {
                    ProductResults.Remove(item);
                }
            }

            // Items that remain keep their positions; new ones are appended at the end, image
            // entries before report entries.
            foreach (var item in newCollection)
            {
                if (!ProductResults.Contains(item))
                {
                    ProductResults.Add(item);
                }
            }
            UpdateFilter();
        }

        /// <summary>
        /// Recomputes the sensor summary text. The "Any sensors" item is excluded from the counts,
        /// while "No sensor" is included. Example with No sensor, S1 and S2: two of them on gives
        /// "2 sensors", all three gives "All sensors", and none gives "No sensors selected".
        /// </summary>
        private void UpdateSensorsToFilter()
        {
            var selectedCount = SensorFilterItems.Count(x => x != _allSensorFilterItem && x.ShowResults);
            string message;
            // When the filters are first created there is only the "No sensor" item, so the text
            // reads "All sensors" if it is on.
            if (selectedCount == SensorFilterItems.Count(x => x != _allSensorFilterItem))
            {
                message = "All sensors";
            }
            else
            {
                switch (selectedCount)
                {
                    case 0:
                        message = "No sensors selected";
                        break;
                    case 1:
                        message = SensorFilterItems.First(x => x.ShowResults).DisplayName;
                        break;
                    default:
                        message = string.Format("{0} sensors", selectedCount);
                        break;
                }
            }
            SensorFilterDisplay = message;

            // When every sensor item is on, "Any sensors" is switched on as well, so its state
            // matches the selection and CanClearSensors becomes false.
            if (_allSensorFilterItem != null && selectedCount == SensorFilterItems.Count(x => x != _allSensorFilterItem))
            {
                _allSensorFilterItem.ShowResults = true;
            }

            RaisePropertyChanged(() => CanClearSensors);
        }

        /// <summary>
        /// Recomputes the category summary text. QAQC categories count toward the number selected
        /// but not toward the "all" threshold. Example with Logs, Images and QAQC Checks: Logs and
        /// Images on gives "All categories"; Logs alone gives its name; Logs and QAQC Checks gives
        /// "All categories", since 2 reaches the threshold of 2.
        /// </summary>
        private void UpdateCategoriesToFilter()
        {
            var selectedCount = CategoryFilterItems.Count(x => x != _allCategoryFilterItem && x.ShowResults);
            string message;
            if (selectedCount < CategoryFilterItems.Count(x => x != _allCategoryFilterItem && !x.CategoryName.Contains("QAQC")))
            {
                switch (selectedCount)
                {
                    case 0:
                        message = "No categories selected";
                        break;
                    case 1:
                        message = CategoryFilterItems.First(x => x.ShowResults).DisplayName;
                        break;
                    default:
                        message = string.Format("{0} categories", selectedCount);
                        break;
                }
            }
            else
            {
                message = "All categories";
            }
            CategoryFilterDisplay = message;

            // Uses the same threshold as the message, so "All categories" turns on whenever at
            // least as many items are on as there are non-QAQC categories.
            if (_allCategoryFilterItem != null && selectedCount >= CategoryFilterItems.Count(x => x != _allCategoryFilterItem && !x.CategoryName.Contains("QAQC")))
            {
                _allCategoryFilterItem.ShowResults = true;
            }

            RaisePropertyChanged(() => CanClearCategories);
        }

        private Func<string, object, bool> _matchProductFunction;
        private List<ConfiguredLayer> _visibleConfiguredLayers = new List<ConfiguredLayer>();
        /// <summary>
        /// A result passes if it is not a duplicate, its sensor is among the sensor items that are
        /// on, one of its categories is among the category items that are on, and the text is empty
        /// or found in its SearchableName.
        /// </summary>
        public bool MatchFilter(IProductResult productResult)
        {
            // Duplicates exist only so their categories merge into the primary entry; they are
            // never listed.
            if (productResult.IsDuplicate) { return false; }
            // A null sensor on the result also passes through the "No sensor" item.
            if (SensorFilterItems.Any(sensorFilter => sensorFilter.ShowResults ? sensorFilter.Sensor == productResult.Sensor : false)
                || (_noSensorFilterItem.ShowResults && productResult.Sensor == null))
            {
                // A result needs just one of its categories to be on.
                if (CategoryFilterItems
                    .Any(categoryFilter => categoryFilter.ShowResults && productResult.Categories.Contains(categoryFilter.CategoryName)))
                {
                    // Ordinal comparison against the lowercased filter text, so it finds matches
                    // only where SearchableName holds the same lowercase form.
                    return _hasNoFilterText || productResult.SearchableName.IndexOf(_lowerCaseFilterText, StringComparison.Ordinal) >= 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Fires FilterChanged only when no batch is open. Inside a batch, the closing
        /// DecreaseProcessFilterUpdatesCounter fires it once at the end.
        /// </summary>
        private void UpdateFilter()
        {
            if (!ProcessFilterUpdates)
            {
                return;
            }
            FilterChanged?.Invoke();
        }

        /// <summary>
        /// Default MatchProduct. It rejects anything that is not an IProductResult and any product
        /// already visible, accepts all remaining products for blank input, and otherwise looks for
        /// the lowercased input inside SearchableName.
        /// </summary>
        private bool MatchProductFunction(string inputText, object productItem)
        {
            var product = productItem as IProductResult;
            if (product == null)
            {
                return false;
            }

            // Visible products are left out, so the suggestions offer only products that can still
            // be added.
            if (product.IsVisible)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(inputText))
            {
                return true;
            }

            // Unlike MatchFilter, this ignores the sensor and category filters and duplicate
            // marking, and it uses the culture-sensitive Contains.
            return product.SearchableName.Contains(inputText.ToLowerInvariant());
        }
    }
}
