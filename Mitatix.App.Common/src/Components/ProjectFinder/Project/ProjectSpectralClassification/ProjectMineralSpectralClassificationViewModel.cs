/*
 * Drives a project's spectral classification page: the borehole list, the sensor and
 * classification-group pickers, the mineral list, and a reflectance-versus-wavelength graph built
 * from class-mean spectra. State flows in from the application store through Update, which
 * compares last-updated stamps and rebuilds only the affected parts. User choices go back out as
 * dispatched actions, and their results return on the next Update rather than being applied
 * locally. The graph keeps shared state across calls: wavelength limits, a clamped visible window,
 * Y-axis limits, and lists of mineral and library series with their selected and hidden flags.
 * ResetData must run before the graph is rebuilt after a filter change, so the first series added
 * sets the wavelength limits again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.Files.DataTransferObjects;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.SubComponents;
using Mitatix.App.Common.General;
using Mitatix.App.Common.General.Extensions;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.Services.Spectral;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification
{
    /// <summary>
    /// Page component whose data arrives through the store-driven Update override and whose edits
    /// leave as dispatched actions. Messenger subscriptions are opened in the constructor, dropped
    /// in OnPause and reopened in OnResume.
    /// </summary>
    public class
        ProjectMineralSpectralClassificationViewModel : MvxComponent<AppState>,
            IProjectSpectralClassificationPage
    {
        /// <summary>
        /// The two background colours and the two axis colour strings are the pairs that
        /// DarkBackground switches between.
        /// </summary>
        private static IHaveColour LightBackgroundColor { get; } = new HaveColour { R = 0xff, G = 0xff, B = 0xff };
        private static IHaveColour DarkBackgroundColor { get; } = new HaveColour { R = 0x00, G = 0x00, B = 0x00 };
        private static string LightAxisColor { get; } = "#11222222";
        private static string DarkAxisColor { get; } = "#88DDDDDD";
        /// <summary>
        /// Every borehole item built from project state, before any filtering or sorting. Boreholes
        /// holds the subset actually shown. UpdateHasHiddenSelectedBoreholes and
        /// UnselectHiddenBoreholesCommandHandler compare the two lists by borehole id.
        /// </summary>
        private readonly List<ProjectMineralSpectralClassificationBoreholeItemViewModel>
            _allBoreholes = new List<ProjectMineralSpectralClassificationBoreholeItemViewModel>();

        public ProjectMineralSpectralClassificationViewModel(
            ISpectralFileRetriever spectralFileRetriever,
            IClassMeanLibraryRetriever boxLibraryRetriever,
            IMvxMessenger messenger,
            IMvxViewModelLoader viewModelLoader,
            IConnectivityWatcher connectivity,
            ISpectralImageExporter exporter,
            IStore<AppState> store) : base(store)
        {
            _store = store;
            // Each loader receives a load callback. BoreholeLoader is started by Initialize.
            // MineralLoader's IsLoading is set by Update from the selected boreholes' own loaders.
            // FilterLoader's callback is the parameterless ChangeSelectedMineralFilter, which
            // picks a usable filter again.
            BoreholeLoader = new LoaderViewModel(LoadBoreholes)
            {
                LoadingMessage = "Loading Boreholes...",
                NoResultsMessage = "There are no boreholes in this project."
            };
            MineralLoader = new LoaderViewModel(LoadMinerals)
            {
                LoadingMessage = "Loading Minerals",
                NoResultsMessage = "There are no minerals for the selected boreholes."
            };
            FilterLoader = new LoaderViewModel(ChangeSelectedMineralFilter)
            {
                LoadingMessage = "Loading Selected Filter"
            };
            _spectralFileRetriever = spectralFileRetriever;
            _boxLibraryRetriever = boxLibraryRetriever;
            _viewModelLoader = viewModelLoader;
            _connectivity = connectivity;
            _messenger = messenger;
            _exporter = exporter;
            _store = store;

            // Subscribing here means messages are handled before the first OnResume. OnResume
            // reopens a subscription only when its token is null, so the same handler is not
            // registered twice.
            _spectralRangeSelected =
                _messenger.Subscribe<RangeSpecifiedEvent>(HandleRangeSpecified);
            _librarySelectedToken =
                _messenger.Subscribe<LibraryMineralSelectedMessage>(HandleLibraryMineralAdded);
            _selectAllClassesInMineralToken =
                _messenger.Subscribe<SelectAllClassesInMineralMessage>(HandleSelectAllClassesInMineral);


            // The project id is read straight from navigation state here, because the ProjectId
            // property is only set later, when Initialize runs on the first Update.
            var projectId = _store.State.NavigationState.ProjectId;
            var project = AppStateSelectors.GetProject(_store.State, projectId);
            var permissionSet = project?.PermissionSet;

            // The borehole filter child is created through the view model loader with the project
            // id in its bundle. The 'as' cast yields null if the loader returns any other type.
            // AddChild then attaches it to this component.
            BoreholeFilter =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProjectMineralBoreholeFilterViewModel>(
                        new MvxBundle(new Dictionary<string, string>
                        {
                            { "projectId", projectId }
                        }), null), null) as
                    ProjectMineralBoreholeFilterViewModel;
            AddChild(BoreholeFilter);

            // Each check action forwards its toggle to a property setter, and that setter applies
            // the option to the series on the graph.
            var darkBackgroundAction = new CheckActionViewModel
            {
                Checked = x =>
                {
                    DarkBackground = x;
                },
                Name = "Dark Background",
                Hint = "Changes the background to black so that light color lines can be better seen"
            };
            // Every collapsed action except Add Library is enabled or disabled together by
            // EnableCollapsedActions and DisableCollapsedActions, depending on whether any mineral
            // series exist.
            CollapsedActions.Add(darkBackgroundAction);


            var removeBackgroundAction = new CheckActionViewModel
            {
                Checked = x =>
                {
                    ApplyHull = x;
                },
                Name = "Remove Background",
                Hint =
                    "The background removal tool applies a straight line convex hull to the data points and plots the resultant depth at that wavelength. This process does not represent the same hull quotient or background removal data that an application such as ENVI would generate."
            };
            CollapsedActions.Add(removeBackgroundAction);

            var showReferenceGridAction = new CheckActionViewModel
            {
                Checked = x =>
                {
                    ShowReferenceGrid = x;
                },
                Name = "Show Reference Grid",
                Hint =
                    "This option shows the 1400,1900,2200 and 2300 wavelengths for easy reference."
            };
            CollapsedActions.Add(showReferenceGridAction);


            // Kept in a field because HandleLibraryMineralAdded sets its IsChecked when a library
            // spectrum is added.
            _normalizeAction = new CheckActionViewModel
            {
                Checked = x =>
                {
                    Normalize = x;
                },
                Name = "Normalize",
                Hint =
                    "Apply an ipsative normalisation on the graph to reduce energy effects."
            };
            CollapsedActions.Add(_normalizeAction);

            // SpecifyDepth opens a dialog seeded with the current visible wavelength window.
            var specifyRangeAction = new ActionViewModel
            {
                Name = "Specify Range",
                Command = new MvxCommand(SpecifyDepth),
                IsEnabled = true
            };
            CollapsedActions.Add(specifyRangeAction);


            // Starts disabled and is also disabled by ResetData. The VisibleStartX setter enables
            // it once a real start wavelength is set. The bulk enable and disable loops skip it on
            // purpose.
            _addFromLibraryAction = new ActionViewModel
            {
                Name = "Add Library",
                Command = new MvxCommand(AddFromLibrary),
                IsEnabled = false
            };
            CollapsedActions.Add(_addFromLibraryAction);

            // Lives in MainActions rather than CollapsedActions. UpdateIsZoomed keeps its
            // IsEnabled equal to IsZoomed.
            _zoomFullExtentAction = new ZoomFullExtentViewModel
            {
                IsEnabled = false,
                Command = new MvxCommand(ZoomToFullExtent)
            };
            MainActions.Add(_zoomFullExtentAction);
        }

        /// <summary>
        /// ProjectId is null until Initialize has run, so the filter request is only dispatched
        /// once the page knows its project.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            if (ProjectId != null)
            {
                Dispatch(new GetAvailableSpectralFiltersForSelectedBoreholes(ProjectId, false));
            }

            // Reopens only the subscriptions that OnPause cleared. A token that is still non-null
            // is left alone.
            if (_spectralRangeSelected == null)
            {
                _spectralRangeSelected =
                    _messenger.Subscribe<RangeSpecifiedEvent>(HandleRangeSpecified);
            }

            if (_librarySelectedToken == null)
            {
                _librarySelectedToken =
                    _messenger.Subscribe<LibraryMineralSelectedMessage>(HandleLibraryMineralAdded);
            }

            if (_selectAllClassesInMineralToken == null)
            {
                _selectAllClassesInMineralToken =
                    _messenger.Subscribe<SelectAllClassesInMineralMessage>(HandleSelectAllClassesInMineral);
            }
        }

        /// <summary>
        /// Each token is unsubscribed, disposed and set to null. The null value is what OnResume
        /// checks to decide what to reopen.
        /// </summary>
        public override void OnPause()
        {
            if (_spectralRangeSelected != null)
            {
                _messenger.Unsubscribe<RangeSpecifiedEvent>(_spectralRangeSelected);
                _spectralRangeSelected.Dispose();
                _spectralRangeSelected = null;
            }

            if (_librarySelectedToken != null)
            {
                _messenger.Unsubscribe<LibraryMineralSelectedMessage>(_librarySelectedToken);
                _librarySelectedToken.Dispose();
                _librarySelectedToken = null;
            }

            if (_selectAllClassesInMineralToken != null)
            {
                _messenger.Unsubscribe<SelectAllClassesInMineralMessage>(_selectAllClassesInMineralToken);
                _selectAllClassesInMineralToken.Dispose();
                _selectAllClassesInMineralToken = null;
            }

            base.OnPause();
        }

        /// <summary>
        /// The wavelength limits are updated before the visible window. The VisibleStartX and
        /// VisibleEndX setters clamp against these limits, so the new window is not cut back to the
        /// old ones. The flag makes CreateSpectralSeries limit any series built later to the same
        /// range.
        /// </summary>
        private void HandleRangeSpecified(RangeSpecifiedEvent obj)
        {
            _hasSpecifiedRange = true;
            _minWaveLength = obj.MinValue;
            _maxWaveLength = obj.MaxValue;
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;
            // Only the series yielded by AllSpectralSeries are limited: non-hidden mineral series
            // and library series.
            foreach (var data in AllSpectralSeries)
            {
                data.LimitRange(obj.MinValue, obj.MaxValue);
            }

            RaisePropertyChanged(() => WavelengthRangeLimit);
        }

        /// <summary>
        /// The library series identifier is built from the current sensor and classification group.
        /// Without both, the message is ignored and nothing is added.
        /// </summary>
        private void HandleLibraryMineralAdded(LibraryMineralSelectedMessage obj)
        {
            if (SelectedSensor == null || SelectedClassificationGroup == null)
            {
                return;
            }

            var library = new ClassMeanLibrary(obj.Mineral, obj.Mineral.Title);
            var identifier = new HyperspectralSeriesIdentifier
            {
                Sensor = SelectedSensor.Sensor,
                ClassificationGroup = SelectedClassificationGroup.ClassificationGroup,
                IsLibrary = true
            };
            // Library series take a colour from the allocator, while mineral series take theirs
            // from the mapping. RemoveCommand returns the colour to the allocator, then refreshes
            // the Y limits and the graph.
            var newData = CreateSpectralSeries(library, identifier, false);
            _colorAllocator.AllocateColor(newData);
            newData.RemoveCommand = new MvxCommand(() =>
            {
                _addedLibraryData.Remove(newData);
                _colorAllocator.ReleaseColor(newData);
                UpdateMaxAndMinYValues();
                RaiseAllSpectralSeriesChanged();
            });
            _addedLibraryData.Add(newData);
            // Adding a library spectrum also checks the Normalize action.
            _normalizeAction.IsChecked = true;
            UpdateMaxAndMinYValues();
            RaiseAllSpectralSeriesChanged();
            RaisePropertyChanged(() => ShowSelectText);
        }

        /// <summary>
        /// Messages for other projects are ignored. Only series that are visible, not yet selected
        /// and whose identifier names this mineral's title are selected.
        /// </summary>
        private void HandleSelectAllClassesInMineral(SelectAllClassesInMineralMessage message)
        {
            if (message.ProjectId != ProjectId)
            {
                return;
            }

            var mineral = message.Mineral;
            _selectedMineralGroupSpectralData
                .Where(x => !x.IsSelected && !x.IsHidden && x.Identifier.Mineral == mineral.Title)
                .ToList()
                .ForEach(x => x.IsSelected = true);

            RaisePropertyChangedOfMoreOptions();
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// Each getter returns a new MvxCommand. Several setters raise PropertyChanged for these
        /// names so bindings read them again.
        /// </summary>
        public ICommand SelectAllSeriesCommand => new MvxCommand(SelectAllSeriesCommandHandler);
        public ICommand ReassignSelectedSeriesCommand => new MvxCommand(ReassignSelectedSeriesCommandHandler);
        public ICommand UnselectHiddenBoreholesCommand => new MvxCommand(UnselectHiddenBoreholesCommandHandler);
        public ICommand HideLibrarySeriesCommand => new MvxCommand(HideLibrarySeriesCommandHandler);
        public ICommand HideSelectedSeriesCommand => new MvxCommand(HideSelectedSeriesCommandHandler);
        public ICommand ShowHiddenSeriesCommand => new MvxCommand(ShowHiddenSeriesCommandHandler);

        /// <summary>
        /// Affects only mineral series that are neither hidden nor already selected. Library series
        /// keep their selection.
        /// </summary>
        private void SelectAllSeriesCommandHandler()
        {
            IsMoreOptionsOpen = false;
            _selectedMineralGroupSpectralData
                .Where(x => !x.IsSelected && !x.IsHidden)
                .ToList()
                .ForEach(x => x.IsSelected = true);

            RaisePropertyChangedOfMoreOptions();
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// The reassign dialog receives only the project id. ShowDialog presents it.
        /// </summary>
        private void ReassignSelectedSeriesCommandHandler()
        {
            IsMoreOptionsOpen = false;

            var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ReassignSelectedSeriesDialogViewModel>(
                new MvxBundle(new Dictionary<string, string>()
                {
                    {
                        "projectId", ProjectId
                    }
                }),
                null),
                null) as ReassignSelectedSeriesDialogViewModel;
            ShowDialog(viewModel);
        }

        public LoaderViewModel BoreholeLoader { get; }
        public LoaderViewModel MineralLoader { get; }
        public LoaderViewModel FilterLoader { get; }

        /// <summary>
        /// True when a selected borehole is missing from the displayed, filtered Boreholes. The
        /// value is recomputed by UpdateHasHiddenSelectedBoreholes.
        /// </summary>
        private bool hasHiddenSelectedBoreholes;

        public bool HasHiddenSelectedBoreholes
        {
            get => hasHiddenSelectedBoreholes;
            set
            {
                if (hasHiddenSelectedBoreholes == value) return;
                hasHiddenSelectedBoreholes = value;
                RaisePropertyChanged(nameof(HasHiddenSelectedBoreholes));
            }
        }

        /// <summary>
        /// Library series are removed rather than hidden. The snapshot taken by ToList is needed
        /// because each RemoveCommand removes its series from _addedLibraryData, and removing items
        /// from a List while enumerating it throws.
        /// </summary>
        private void HideLibrarySeriesCommandHandler()
        {
            IsMoreOptionsOpen = false;
            var selectedSeries = _addedLibraryData
                .Where(s => s.IsSelected)
                .ToList();

            foreach (var dataSeries in selectedSeries)
            {
                dataSeries.RemoveCommand?.Execute(null);
            }

            RaisePropertyChangedOfMoreOptions();
            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Hidden series are also deselected. HiddenSeries is then rebuilt, and the selection
        /// change is pushed through SelectedSeriesChangedHandler, which dispatches it when it
        /// differs from the store's copy.
        /// </summary>
        private void HideSelectedSeriesCommandHandler()
        {
            IsMoreOptionsOpen = false;
            _selectedMineralGroupSpectralData
                .Where(x => x.IsSelected)
                .ToList()
                .ForEach(x =>
                {
                    x.IsHidden = true;
                    x.IsSelected = false;
                });

            UpdateHiddenSeries();
            SelectedSeriesChangedHandler(this, false);
            RaiseAllSpectralSeriesChanged();
            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Every hidden series is shown again and selected, so the restored series remain selected
        /// as a group.
        /// </summary>
        private void ShowHiddenSeriesCommandHandler()
        {
            IsMoreOptionsOpen = false;
            _selectedMineralGroupSpectralData
                .Where(_x => _x.IsHidden)
                .ToList()
                .ForEach(x =>
                {
                    x.IsHidden = false;
                    x.IsSelected = true;
                });

            UpdateHiddenSeries();
            SelectedSeriesChangedHandler(this, true);
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// HiddenSeries is the record CreateSpectralSeries checks, by identifier, to mark rebuilt
        /// series as hidden again. It must therefore be refreshed whenever IsHidden flags change.
        /// </summary>
        private void UpdateHiddenSeries()
        {
            HiddenSeries.Clear();
            HiddenSeries.AddRange(_selectedMineralGroupSpectralData
                .Where(x => x.IsHidden));

            RaisePropertyChanged(() => CanShowHiddenSeries);
            RaisePropertyChanged(() => CanHideSelectedSeries);
        }

        /// <summary>
        /// Replaced as a whole by UpdateBoreholeFilter and SortBoreholes. The reference check means
        /// only a new collection instance raises the notifications.
        /// </summary>
        private ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel> _boreholes =
            new ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel>();

        public ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel> Boreholes
        {
            get => _boreholes;
            private set
            {
                if (Equals(_boreholes, value))
                {
                    return;
                }
                _boreholes = value;
                RaisePropertyChanged(() => UnselectHiddenBoreholesCommand);
                RaisePropertyChanged(() => HasResults);
                RaisePropertyChanged(() => IsZoomed);
                RaisePropertyChanged(() => Boreholes);
                RaisePropertyChanged(() => HasResults);
            }
        }

        /// <summary>
        /// Counts only displayed boreholes, so a filter that hides every borehole makes this false,
        /// and IsZoomed with it.
        /// </summary>
        public bool HasResults
        {
            get { return Boreholes.Count > 0; }
        }

        /// <summary>
        /// Starts enabled. RaiseAllSpectralSeriesChanged is the code that turns it off and back on.
        /// </summary>
        private bool _isTooltipEnabled = true;

        public bool IsTooltipEnabled
        {
            get => _isTooltipEnabled;
            private set
            {
                if (_isTooltipEnabled == value) return;
                _isTooltipEnabled = value;
                RaisePropertyChanged(() => IsTooltipEnabled);
                RaisePropertyChanged(() => IsTooltipEnabled);
            }
        }

        /// <summary>
        /// IsTooltipEnabled is false while the AllSpectralSeries notification is raised and true
        /// again afterwards, so bindings see both changes around each graph refresh.
        /// </summary>
        private void RaiseAllSpectralSeriesChanged()
        {
            IsTooltipEnabled = false;
            RaisePropertyChanged(() => AllSpectralSeries);
            IsTooltipEnabled = true;
        }

        /// <summary>
        /// Replaced as a whole by UpdateMinerals, either with the selected filter's MineralGroups
        /// or with a new empty collection.
        /// </summary>
        private MvxObservableCollection<MineralGroupDisplayModel> _minerals =
            new MvxObservableCollection<MineralGroupDisplayModel>();

        public MvxObservableCollection<MineralGroupDisplayModel> Minerals
        {
            get => _minerals;
            set
            {
                if (Equals(_minerals, value))
                {
                    return;
                }
                _minerals = value;
                RaisePropertyChanged(() => Minerals);
            }
        }

        public ProjectMineralBoreholeFilterViewModel BoreholeFilter { get; }

        private string selectText;

        public string SelectText
        {
            get => selectText;
            private set
            {
                if (string.Equals(selectText, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectText = value;
                RaisePropertyChanged(() => SelectText);
            }
        }

        /// <summary>
        /// Count() runs the AllSpectralSeries iterator. The result is true only when there are no
        /// visible mineral series, no library series, and the borehole loader is idle.
        /// </summary>
        public bool ShowSelectText => AllSpectralSeries.Count() == 0 && !BoreholeLoader.IsLoading;

        private string projectId;

        /// <summary>
        /// Set once, by Initialize. Changing it also re-raises the command properties that use the
        /// project id.
        /// </summary>
        public string ProjectId
        {
            get { return projectId; }
            private set
            {
                if (string.Equals(projectId, value, StringComparison.Ordinal))
                {
                    return;
                }
                projectId = value;
                RaisePropertyChanged(() => ReassignSelectedSeriesCommand);
                RaisePropertyChanged(() => HideSelectedSeriesCommand);
                RaisePropertyChanged(() => ShowHiddenSeriesCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }

        private ProjectState projectState;

        public ProjectState ProjectState
        {
            get { return projectState; }
            private set
            {
                if (Equals(projectState, value))
                {
                    return;
                }
                projectState = value;
                RaisePropertyChanged(() => ProjectState);
            }
        }

        private List<string> products;

        public List<string> Products
        {
            get { return products; }
            set
            {
                if (Equals(products, value))
                {
                    return;
                }
                products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        /// <summary>
        /// Counts library series as well as visible mineral series.
        /// </summary>
        public bool HasSpectralResults
        {
            get { return AllSpectralSeries.Any(); }
        }

        /// <summary>
        /// Rebuilt by PopulateSensors from the keys of the available filters.
        /// </summary>
        public ObservableCollection<SensorDisplayModel> Sensors { get; } =
            new ObservableCollection<SensorDisplayModel>();

        /// <summary>
        /// Holds the groups for a single sensor, highest Rank first. PopulateClassificationGroups
        /// replaces the contents only when they differ.
        /// </summary>
        public ObservableCollection<ClassificationGroupDisplayModel>
            ClassificationGroups { get; } =
            new ObservableCollection<ClassificationGroupDisplayModel>();

        /// <summary>
        /// Mirror of the store's selected series, kept by UpdateSelectedSeries.
        /// CreateSpectralSeries uses it to restore selection on rebuilt series, and
        /// SelectedSeriesChangedHandler uses it to skip dispatches that would change nothing.
        /// </summary>
        public ObservableCollection<ProjectHyperspectralSeries> SelectedSpectralSeries { get; } =
            new ObservableCollection<ProjectHyperspectralSeries>();

        public List<ProjectHyperspectralSeries> HiddenSeries { get; } = new List<ProjectHyperspectralSeries>();

        /// <summary>
        /// Lazy iterator, so each enumeration reads the lists as they are at that moment. Visible
        /// mineral series come first, then library series. Code that changes either list while
        /// using the result must take a snapshot first.
        /// </summary>
        public IEnumerable<ProjectHyperspectralSeries> AllSpectralSeries
        {
            get
            {
                foreach (var series in _selectedMineralGroupSpectralData.Where(x => !x.IsHidden))
                {
                    yield return series;
                }

                foreach (var series in _addedLibraryData)
                {
                    yield return series;
                }
            }
        }

        /// <summary>
        /// Series for the selected filter, boreholes and minerals, including hidden ones.
        /// UpdateMineralSpectralGraph clears and refills this list on every rebuild.
        /// </summary>
        private readonly List<ProjectHyperspectralSeries>
            _selectedMineralGroupSpectralData = new List<ProjectHyperspectralSeries>();

        /// <summary>
        /// Library spectra the user added. They survive graph rebuilds but are cleared by ResetData
        /// when the filter changes.
        /// </summary>
        private readonly List<ProjectHyperspectralSeries> _addedLibraryData = new List<ProjectHyperspectralSeries>();

        private readonly SpectralColorAllocator _colorAllocator = new SpectralColorAllocator();

        /// <summary>
        /// True at start and after ResetData. EnsureDataIsVisible takes the wavelength limits from
        /// the first series that has wavelengths, then clears the flag so later series leave the
        /// limits alone.
        /// </summary>
        private bool _mustSetRangeData = true;

        private IHaveColour _backgroundColor = LightBackgroundColor;
        private string _axisColor = LightAxisColor;

        public string AxisColor
        {
            get => _axisColor;
            set
            {
                if (string.Equals(_axisColor, value, StringComparison.Ordinal))
                {
                    return;
                }
                _axisColor = value;
                RaisePropertyChanged(() => AxisColor);
                RaisePropertyChanged(() => AxisColor);
            }
        }

        private bool _darkBackground;

        /// <summary>
        /// Switches background, axis colour and the label colour of every mineral series, hidden
        /// ones included, plus every library series. Series created later get the light label
        /// colour from CreateSpectralSeries.
        /// </summary>
        public bool DarkBackground
        {
            get { return _darkBackground; }
            set
            {
                if (_darkBackground == value)
                {
                    return;
                }
                _darkBackground = value;
                RaisePropertyChanged(() => DarkBackground);
                BackgroundColor = _darkBackground ? DarkBackgroundColor : LightBackgroundColor;
                AxisColor = _darkBackground ? DarkAxisColor : LightAxisColor;
                foreach (var dataSeries in _selectedMineralGroupSpectralData)
                {
                    dataSeries.LabelColor = _darkBackground ? "#FFFFFF" : "#000000";
                }

                foreach (var dataSeries in _addedLibraryData)
                {
                    dataSeries.LabelColor = _darkBackground ? "#FFFFFF" : "#000000";
                }

                RaisePropertyChanged(() => DarkBackground);
            }
        }

        /// <summary>
        /// Compared by reference, so assigning a different instance with the same colour still
        /// raises the notification.
        /// </summary>
        public IHaveColour BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                if (_backgroundColor != value)
                {
                    _backgroundColor = value;
                    RaisePropertyChanged(() => BackgroundColor);
                    RaisePropertyChanged(() => BackgroundColor);
                }
            }
        }

        private bool _applyHull;

        /// <summary>
        /// Pushed to each series in AllSpectralSeries. Background removal changes the plotted
        /// values, so the Y limits are recomputed before the graph is refreshed.
        /// CreateSpectralSeries applies the current flag to new series.
        /// </summary>
        public bool ApplyHull
        {
            get { return _applyHull; }
            set
            {
                if (_applyHull == value)
                {
                    return;
                }
                _applyHull = value;
                RaisePropertyChanged(() => ApplyHull);
                foreach (var data in AllSpectralSeries)
                {
                    data.ApplyHull = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => ApplyHull);
                RaiseAllSpectralSeriesChanged();
            }
        }


        private bool _showReferenceGrid;

        public bool ShowReferenceGrid
        {
            get { return _showReferenceGrid; }
            set
            {
                if (_showReferenceGrid == value)
                {
                    return;
                }
                _showReferenceGrid = value;
                RaisePropertyChanged(() => ShowReferenceGrid);
                RaisePropertyChanged(() => ShowReferenceGrid);
            }
        }


        private bool _normalize;

        /// <summary>
        /// Works like ApplyHull: the flag goes to the current series, the Y limits are recomputed
        /// from the changed values, and CreateSpectralSeries carries the flag to series created
        /// later.
        /// </summary>
        public bool Normalize
        {
            get { return _normalize; }
            set
            {
                if (_normalize == value)
                {
                    return;
                }
                _normalize = value;
                RaisePropertyChanged(() => Normalize);
                foreach (var data in AllSpectralSeries)
                {
                    data.Normalize = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => Normalize);
                RaiseAllSpectralSeriesChanged();
            }
        }

        /// <summary>
        /// The outer wavelength limits of the data, unlike VisibleRange, which is the zoomed
        /// window. After ResetData it spans double.MinValue to double.MaxValue until the first
        /// series sets real limits.
        /// </summary>
        public ReportRange WavelengthRangeLimit =>
            new ReportRange
            {
                From = _minWaveLength,
                To = _maxWaveLength
            };


        /// <summary>
        /// Y-axis limits written by UpdateMaxAndMinYValues. ResetData writes the backing fields
        /// directly, without raising any notification.
        /// </summary>
        private double _minValue;

        public double MinValue
        {
            get { return _minValue; }
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                RaisePropertyChanged(() => MinValue);
                RaisePropertyChanged(() => MinValue);
            }
        }

        private double _maxValue;

        public double MaxValue
        {
            get { return _maxValue; }
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
                RaisePropertyChanged(() => MaxValue);
            }
        }

        /// <summary>
        /// Outer wavelength bounds. The visible start and end are clamped to these values.
        /// </summary>
        private double _minWaveLength;
        private double _maxWaveLength;
        private double _visibleStartX;
        private double _visibleEndX;
        private double _xStep;

        private readonly IClassMeanLibraryRetriever _boxLibraryRetriever;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IConnectivityWatcher _connectivity;
        private readonly ISpectralFileRetriever _spectralFileRetriever;
        private readonly IMvxMessenger _messenger;
        private readonly ISpectralImageExporter _exporter;
        private readonly IStore<AppState> _store;
        private MvxSubscriptionToken _spectralRangeSelected;
        private MvxSubscriptionToken _librarySelectedToken;
        private MvxSubscriptionToken _selectAllClassesInMineralToken;
        private readonly ActionViewModel _addFromLibraryAction;

        /// <summary>
        /// While panning, the visible start and end setters keep the window at _zoomWidth, the
        /// width captured when Panning last changed.
        /// </summary>
        private bool _panning;
        private bool _hasSpecifiedRange;
        private ProjectHyperspectralSeries _hoverSeries;
        private readonly ZoomFullExtentViewModel _zoomFullExtentAction;
        private readonly CheckActionViewModel _normalizeAction;


        private double _zoomWidth = 0;
        private bool _isCollapsedActionsOpen;
        private bool _isMoreOptionsOpen;

        /// <summary>
        /// The window width is captured on every change of the flag. With a visible window of 1000
        /// to 1500, starting to pan stores 500, and the setters then hold the window at that width
        /// against the limits.
        /// </summary>
        public bool Panning
        {
            get { return _panning; }
            set
            {
                if (_panning == value)
                {
                    return;
                }

                _panning = value;
                _zoomWidth = VisibleEndX - VisibleStartX;
            }
        }

        /// <summary>
        /// While panning, the start is capped at the upper limit minus the window width, so the
        /// window cannot run past the right edge. It is then raised to at least the lower limit.
        /// With limits 350 to 2500 and width 500, a request of 2200 becomes 2000 and a request of
        /// 200 becomes 350.
        /// </summary>
        public double VisibleStartX
        {
            get { return _visibleStartX; }
            set
            {
                if (_visibleStartX == value)
                {
                    return;
                }
                if (_panning)
                {
                    value = Math.Min(_maxWaveLength - _zoomWidth, value);
                }
                _visibleStartX = value >= _minWaveLength ? value : _minWaveLength;
                RaisePropertyChanged(() => HideLibrarySeriesCommand);
                RaisePropertyChanged(() => HideSelectedSeriesCommand);
                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => IsZoomed);
                RaisePropertyChanged(() => VisibleStartX);
                // A new window changes both the tick spacing and which samples are visible, so the
                // step size and the Y limits are recomputed here.
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => VisibleStartX);
                RaisePropertyChanged(() => VisibleRange);
                UpdateIsZoomed();
                // Tests the requested value before the lower clamp. Add Library therefore stays
                // disabled only when the request is double.MinValue, the unset bound ResetData
                // leaves, for example ZoomToFullExtent before any data has loaded.
                _addFromLibraryAction.IsEnabled = value > double.MinValue;
            }
        }

        /// <summary>
        /// Mirrors the start setter. While panning, the end is raised to at least the lower limit
        /// plus the width, then capped at the upper limit. With limits 350 to 2500 and width 500, a
        /// request of 600 becomes 850 and a request of 3000 becomes 2500.
        /// </summary>
        public double VisibleEndX
        {
            get { return _visibleEndX; }
            set
            {
                if (_visibleEndX == value)
                {
                    return;
                }
                if (_panning)
                {
                    value = Math.Max(_minWaveLength + _zoomWidth, value);
                }
                _visibleEndX = value <= _maxWaveLength ? value : _maxWaveLength;
                RaisePropertyChanged(() => HideLibrarySeriesCommand);
                RaisePropertyChanged(() => HideSelectedSeriesCommand);
                RaisePropertyChanged(() => VisibleRange);
                RaisePropertyChanged(() => IsZoomed);
                RaisePropertyChanged(() => VisibleEndX);
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => VisibleEndX);
                UpdateIsZoomed();
                RaisePropertyChanged(() => VisibleRange);
            }
        }

        /// <summary>
        /// The getter builds a new ReportRange on each read. The setter writes the fields directly,
        /// skipping the clamping, step and Y-limit updates done by the individual setters. A null
        /// value restores the full extent.
        /// </summary>
        public ReportRange VisibleRange
        {
            get
            {
                return new ReportRange
                {
                    From = VisibleStartX,
                    To = VisibleEndX,
                };
            }
            set
            {
                if (Equals(VisibleRange, value))
                {
                    return;
                }

                _visibleStartX = value?.From ?? _minWaveLength;
                _visibleEndX = value?.To ?? _maxWaveLength;
                UpdateIsZoomed();
                RaisePropertyChanged(() => VisibleRange);
            }
        }

        public double XStep
        {
            get { return _xStep; }
            set
            {
                if (_xStep == value)
                {
                    return;
                }
                _xStep = value;
                RaisePropertyChanged(() => XStep);
                RaisePropertyChanged(() => XStep);
            }
        }

        /// <summary>
        /// False right after ResetData, because the visible bounds then equal the sentinel limits.
        /// </summary>
        public bool IsZoomed => HasResults && (VisibleStartX > _minWaveLength || VisibleEndX < _maxWaveLength);

        /// <summary>
        /// A non-null value is not stored here. The setter dispatches a filter for that group and
        /// the current sensor, and the field is set when the store answers through
        /// UpdateSelectedSpectralClassificationFilter. The current sensor must therefore be
        /// non-null. A null value clears the field directly.
        /// </summary>
        public ClassificationGroupDisplayModel SelectedClassificationGroup
        {
            get => _selectedClassificationGroup;
            set
            {
                if (_selectedClassificationGroup == value)
                {
                    return;
                }

                if (value == null)
                {
                    _selectedClassificationGroup = null;
                    RaisePropertyChanged(() => SelectedClassificationGroup);
                    return;
                }

                ChangeSelectedMineralFilter(value.ClassificationGroup, _selectedSensor.Sensor);
            }
        }

        private SensorDisplayModel _selectedSensor;

        /// <summary>
        /// A null value keeps the current sensor when it is still listed and only re-notifies the
        /// view. Otherwise the selection is cleared.
        /// </summary>
        public SensorDisplayModel SelectedSensor
        {
            get => _selectedSensor;
            set
            {
                if (Equals(_selectedSensor, value))
                {
                    return;
                }

                if (_selectedSensor == value)
                {
                    return;
                }

                var newValue = value;
                if (newValue == null)
                {
                    if (Sensors.Any() && Sensors.Contains(_selectedSensor))
                    {
                        RaisePropertyChanged(() => SelectedSensor);
                    }
                    else
                    {
                        _selectedSensor = null;
                        RaisePropertyChanged(() => SelectedSensor);
                    }
                }
                else
                {
                    // For a new sensor, a group is chosen from the filters for that sensor: the
                    // current group if that sensor has it, otherwise the Auto Dominant
                    // Classification group, otherwise the highest-ranked group. The pair is then
                    // dispatched, and the field updates when the store answers.
                    var selected = GetFirstClassificationGroup(
                        _availableSpectralFilters.Keys
                            .Where(x => x.Sensor == newValue.Sensor)
                            .Select(x => x.ClassificationGroup)
                            .Select(x => x.ToDisplayModel(_fileTypeAliases))
                            .OrderByDescending(x => x.Rank)
                            .ToList(),
                        _selectedClassificationGroup
                            ?.ClassificationGroup);
                    ChangeSelectedMineralFilter(selected?.ClassificationGroup, value?.Sensor);
                }
            }
        }

        private bool _initialized;
        private ClassificationGroupDisplayModel _selectedClassificationGroup;

        /// <summary>
        /// Turns the filter loader on before dispatching. Only an exact sensor and group pair among
        /// the available filters is dispatched. The loader state is overwritten from the store's
        /// busy flag on the next Update.
        /// </summary>
        private void ChangeSelectedMineralFilter(ClassificationGroup classificationGroup, Sensor? sensor)
        {
            FilterLoader.IsLoading = true;
            var filter = _availableSpectralFilters.Keys
                .FirstOrDefault(x => x.ClassificationGroup == classificationGroup && x.Sensor == sensor);
            if (filter != null)
            {
                Dispatch(ActionCreator.ChangeSelectedProjectSpectralClassificationFilter(ProjectId, filter));
            }
        }

        /// <summary>
        /// Falls back in three steps: the current pair; then the preferred sensor and group from
        /// the displayed lists; then the first available filter of any kind. Nothing is dispatched
        /// only when no filters exist.
        /// </summary>
        private void ChangeSelectedMineralFilter()
        {
            var selectedClassificationGroup = _selectedClassificationGroup;
            var selectedSensor = _selectedSensor;

            var filter = _availableSpectralFilters.Keys
                .FirstOrDefault(x => x.ClassificationGroup == selectedClassificationGroup?.ClassificationGroup &&
                                     x.Sensor == selectedSensor?.Sensor);
            if (filter == null)
            {
                selectedClassificationGroup =
                    GetFirstClassificationGroup(ClassificationGroups, _selectedClassificationGroup?.ClassificationGroup);
                selectedSensor = GetFirstSensor(Sensors, _selectedSensor?.Sensor);
                filter = _availableSpectralFilters.Keys
                    .FirstOrDefault(x => x.ClassificationGroup == selectedClassificationGroup?.ClassificationGroup &&
                                         x.Sensor == selectedSensor?.Sensor);
                if (filter == null)
                {
                    filter = _availableSpectralFilters.Keys
                        .FirstOrDefault();
                }
            }

            if (filter == null)
            {
                return;
            }

            Dispatch(ActionCreator.ChangeSelectedProjectSpectralClassificationFilter(ProjectId, filter));
        }

        /// <summary>
        /// Picks the previously selected sensor if it is listed, then the first listed sensor that
        /// is one of the three named types, then the first sensor. Among the three named types,
        /// list order decides, not the order written here. An empty list gives null.
        /// </summary>
        private static SensorDisplayModel GetFirstSensor(
            IEnumerable<SensorDisplayModel> sensors, Sensor? selectedSensor)
        {
            SensorDisplayModel selected = null;
            if (selectedSensor.HasValue)
            {
                selected = sensors.FirstOrDefault(x =>
                    x.Sensor == selectedSensor);
            }

            if (selected == null)
                selected = sensors.FirstOrDefault(x =>
                    x.Sensor == Sensor.SpectraCore || x.Sensor == Sensor.LaboratoryPro ||
                    x.Sensor == Sensor.HyLogger3);
            if (selected == null)
            {
                selected = sensors.FirstOrDefault();
            }

            return selected;
        }

        /// <summary>
        /// Uses the same fallback chain as GetFirstSensor: the current group, then the group with
        /// that title, then the first group. With the lazy query from
        /// GetClassificationGroupDisplayModels, each FirstOrDefault runs the query again and builds
        /// new display models.
        /// </summary>
        private static ClassificationGroupDisplayModel GetFirstClassificationGroup(
            IEnumerable<ClassificationGroupDisplayModel> classificationGroups, ClassificationGroup selectedClassificationGroup)
        {
            ClassificationGroupDisplayModel selected = null;
            if (selectedClassificationGroup != null)
            {
                selected = classificationGroups.FirstOrDefault(x =>
                    x.ClassificationGroup == selectedClassificationGroup);
            }

            if (selected == null)
                selected = classificationGroups.FirstOrDefault(x =>
                    x.ClassificationGroup
                        .GROUPTITLE == "Auto Dominant Classification");
            if (selected == null)
            {
                selected = classificationGroups.FirstOrDefault();
            }

            return selected;
        }

        /// <summary>
        /// Load callback for BoreholeLoader. It only clears the mineral series, because the
        /// borehole items themselves are built in UpdateBoreholeList from store state.
        /// </summary>
        private void LoadBoreholes()
        {
            _selectedMineralGroupSpectralData.Clear();
        }

        private void LoadMinerals()
        {
        }

        /// <summary>
        /// Replays the mineral selection once the view can receive it. The pending list may be
        /// null, in which case UpdateUpdateSelectedMinerals uses the store's selection from the
        /// ProjectState captured by Initialize.
        /// </summary>
        public void ViewLoadedEvent()
        {
            if (_initialized)
            {
                UpdateUpdateSelectedMinerals(ProjectState, _selectedMineralsToAssignAfterLoad);
            }
        }

        /// <summary>
        /// Runs only once, from the first Update. It keeps a snapshot of the project state and its
        /// file type aliases for building display models, then starts the borehole loader.
        /// </summary>
        public void Initialize(AppState state)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            ProjectId = state.NavigationState.ProjectId;
            if (ProjectId != null)
            {
                ProjectState = AppStateSelectors.GetProject(state, ProjectId);

                _fileTypeAliases = ProjectState.FileTypeAliases;

                BoreholeLoader.Start();
            }
        }

        /// <summary>
        /// Each section compares a last-updated stamp under its own key and sets flags. The flags
        /// decide which rebuilds run afterwards, in an order where later steps depend on earlier
        /// ones.
        /// </summary>
        protected override async void Update(AppState appState)
        {
            Initialize(appState);

            var projectMineralState = AppStateSelectors.GetProject(appState, ProjectId);

            var spectralClassificationState = projectMineralState.SpectralClassification;
            var pageChanged = false;
            var stateChanged = false;
            var isFilterChanged = false;
            var selectedBoreholes = spectralClassificationState.SelectedBoreholes.Object;
            var selectedSpectralClassificationFilter = spectralClassificationState.SelectedSpectralClassificationFilter.Object;
            var selectedMinerals = spectralClassificationState.SelectedMinerals.Object;
            var boreholesChanged = false;

            if (DidChange(projectMineralState.LastUpdated, "ProjectState"))
            {
                UpdateBoreholeList(projectMineralState, selectedBoreholes);
                boreholesChanged = true;
            }

            // Uses the non-short-circuit | so the DidChange call still runs when boreholesChanged
            // is already true.
            if (DidChange(spectralClassificationState.BoreholeFilter.LastUpdated("BoreholeFilter")) | boreholesChanged)
            {
                await UpdateBoreholeFilter(spectralClassificationState, selectedBoreholes);
            }

            // New filters rebuild the sensor list and the group choice. Both flags are set so the
            // mineral list and the graph are rebuilt as well.
            if (DidChange(spectralClassificationState.AvailableSpectralFilters.LastUpdated("AvailableSpectralFilters")))
            {
                stateChanged = true;
                pageChanged = true;
                UpdateAvailableSpectralFilters(projectMineralState,
                    selectedSpectralClassificationFilter);
            }

            // A filter change also sets isFilterChanged, so ResetData discards the old wavelength
            // limits and library spectra before the graph is rebuilt.
            if (DidChange(
                spectralClassificationState.SelectedSpectralClassificationFilter.LastUpdated(
                    "SelectedSpectralClassificationFilter")))
            {
                stateChanged = true;
                pageChanged = true;
                isFilterChanged = true;
                UpdateSelectedSpectralClassificationFilter(projectMineralState,
                    selectedSpectralClassificationFilter);
                UpdateHiddenSeries();
            }

            if (DidChange(spectralClassificationState.MineralLock.LastUpdated("MineralLock")))
            {
                UpdateMineralLock(spectralClassificationState);
            }

            // The filter loader shows the store's busy flag and error text for the selected filter
            // request.
            FilterLoader.IsLoading = spectralClassificationState.SelectedSpectralClassificationFilter.IsBusy;
            FilterLoader.ErrorMessage = spectralClassificationState.SelectedSpectralClassificationFilter.Exception?.Message;
            var anyLoading = false;

            // anyLoading is true when at least one selected borehole's loader is busy.
            foreach (var borehole in selectedBoreholes)
            {
                var boreholeState = projectMineralState.Boreholes[borehole.BoreholeId];

                anyLoading |= borehole.Loader.IsLoading;
            }

            // The moment the last borehole finishes loading is treated like a filter change. For
            // example, MineralLoader is still loading but no borehole is, so the data is reset and
            // the minerals and graph are rebuilt from the new data.
            if (MineralLoader.IsLoading && !anyLoading)
            {
                isFilterChanged = true;
                stateChanged = true;
                pageChanged = true;
            }

            MineralLoader.IsLoading = anyLoading;

            if (DidChange(spectralClassificationState.SelectedBoreholes.LastUpdated("SelectedBoreholes")))
            {
                stateChanged = true;
                pageChanged = true;
            }

            if (DidChange(spectralClassificationState.SelectedMinerals.LastUpdated("SelectedMinerals")))
            {
                stateChanged = true;
            }


            // ResetData must run before UpdateMineralSpectralGraph so that _mustSetRangeData is
            // true when the first new series is added.
            if (isFilterChanged)
            {
                ResetData();
            }

            // The mineral list is rebuilt and the selection replayed before the graph, which reads
            // the selected minerals from the store.
            if (pageChanged)
            {
                UpdateMinerals(projectMineralState);
                UpdateUpdateSelectedMinerals(projectMineralState, selectedMinerals);
            }

            // Selected series are mirrored before the graph rebuild, because CreateSpectralSeries
            // restores selection from SelectedSpectralSeries.
            if (DidChange(
                spectralClassificationState.SelectedHyperspectralSeries.LastUpdated("SelectedHyperspectralSeries")))
            {
                UpdateSelectedSeries(projectMineralState);
            }

            if (stateChanged)
            {
                UpdateMineralSpectralGraph(projectMineralState, selectedBoreholes);
            }

            RaisePropertyChangedOfMoreOptions();

            // A mineral has data when any selected borehole reports data for it. The inner loop
            // stops at the first borehole that does.
            foreach (var mineral in Minerals)
            {
                var hasData = false;

                foreach (var borehole in selectedBoreholes)
                {
                    var boreholeState = projectMineralState.Boreholes[borehole.BoreholeId];
                    hasData = borehole.HasData(boreholeState.SpectralClassification, spectralClassificationState,
                        mineral);

                    if (hasData)
                    {
                        break;
                    }
                }

                mineral.HasData = hasData;
            }
        }

        /// <summary>
        /// The same lock object is handed to every mineral display model, which keeps them in line
        /// with CanEdit.
        /// </summary>
        private void UpdateMineralLock(ProjectSpectralClassificationState state)
        {
            MineralLock = state.MineralLock.Object;
            Minerals.ForEach(mineral => mineral.MineralLock = MineralLock);
        }

        /// <summary>
        /// The fields are written directly, so no clamping, step or Y-limit logic runs and no
        /// notifications are raised. The wavelength limits and window go to the double extremes as
        /// unset markers. The Y limits go to the int extremes. Library spectra are dropped.
        /// </summary>
        private void ResetData()
        {
            _addFromLibraryAction.IsEnabled = false;
            _mustSetRangeData = true;
            _minValue = int.MinValue;
            _maxValue = int.MaxValue;
            _minWaveLength = double.MinValue;
            _maxWaveLength = double.MaxValue;
            _visibleStartX = double.MinValue;
            _visibleEndX = double.MaxValue;
            _xStep = 1;
            _zoomWidth = 0;
            _panning = false;
            _hasSpecifiedRange = false;
            _addedLibraryData.Clear();
        }

        /// <summary>
        /// Holds a selection that arrived before the view attached SelectMinerals. ViewLoadedEvent
        /// passes it on later.
        /// </summary>
        private List<MineralGroupDisplayModel> _selectedMineralsToAssignAfterLoad;

        /// <summary>
        /// Sends the currently selected minerals to the store. The graph follows once
        /// SelectedMinerals changes in a later Update.
        /// </summary>
        public void MineralGroupSelectionChanged()
        {
            Dispatch(new SelectProjectClassificationMineralsMessage(ProjectId,
                (Minerals.Where(x => x.IsSelected)
                    .ToList())));
        }

        /// <summary>
        /// Stores the filter dictionary and rebuilds the sensors. The sensor is chosen from the
        /// store's selected filter, with the usual fallbacks. With no sensor at all, the groups are
        /// cleared and nothing is dispatched.
        /// </summary>
        private void UpdateAvailableSpectralFilters(ProjectState projectState,
            SpectralClassificationFilter selectedSpectralClassificationFilter)
        {
            var currentClassificationGroup = SelectedClassificationGroup;

            var spectralClassificationState = projectState.SpectralClassification;
            _availableSpectralFilters = spectralClassificationState.AvailableSpectralFilters.Object;
            PopulateSensors();
            var sensor = GetFirstSensor(Sensors, selectedSpectralClassificationFilter?.Sensor);

            if (sensor == null)
            {
                ClassificationGroups.Clear();
                return;
            }

            // On first use, the group field is set without dispatching. The SelectedSensor setter
            // then prefers that group when it chooses one.
            if (SelectedClassificationGroup == null)
            {
                PopulateClassificationGroups(sensor, projectState.FileTypeAliases);
                var classificationGroupDisplayModels =
                    GetClassificationGroupDisplayModels(sensor, projectState.FileTypeAliases);
                _selectedClassificationGroup = GetFirstClassificationGroup(classificationGroupDisplayModels,
                    selectedSpectralClassificationFilter?.ClassificationGroup);
            }

            // Goes through the setter, which dispatches a filter only when the sensor differs from
            // the current one.
            SelectedSensor = sensor;
        }

        /// <summary>
        /// The point where the dispatched choice settles. The fields are set directly, bypassing
        /// the setters, which would dispatch again. The group list is rebuilt for the new sensor,
        /// and then both properties are raised for the pickers.
        /// </summary>
        private void UpdateSelectedSpectralClassificationFilter(ProjectState projectState,
            SpectralClassificationFilter spectralClassificationFilter)
        {
            var currentSpectralClassificationFilter = projectState.SpectralClassification;
            _selectedSensor = GetFirstSensor(Sensors, spectralClassificationFilter?.Sensor);
            PopulateClassificationGroups(_selectedSensor, projectState.FileTypeAliases);
            _selectedClassificationGroup = GetFirstClassificationGroup(
                ClassificationGroups, spectralClassificationFilter?.ClassificationGroup);

            RaisePropertyChanged(() => SelectedSensor);
            RaisePropertyChanged(() => SelectedClassificationGroup);
        }

        /// <summary>
        /// Set by the view. It is invoked once per mineral that should appear selected.
        /// </summary>
        public EventHandler<MineralGroupDisplayModel> SelectMinerals { get; set; }

        /// <summary>
        /// Gives an empty collection when there is no selected filter, no filter dictionary, or the
        /// selected filter is not one of its keys. Otherwise it uses that filter's MineralGroups.
        /// </summary>
        private void UpdateMinerals(ProjectState projectState)
        {
            var spectralClassificationState = projectState.SpectralClassification;
            ProjectClassificationMappingModel update = null;
            if (spectralClassificationState.SelectedSpectralClassificationFilter.Object == null ||
                _availableSpectralFilters == null || _availableSpectralFilters.Count == 0 ||
                !_availableSpectralFilters.TryGetValue(
                    spectralClassificationState.SelectedSpectralClassificationFilter.Object, out update))
            {
                Minerals = new MvxObservableCollection<MineralGroupDisplayModel>();
                return;
            }

            Minerals = update.MineralGroups;
        }

        /// <summary>
        /// Falls back to the store's selection when given null. It stores the list for later while
        /// SelectMinerals is unset, and otherwise matches minerals by Title against the current
        /// Minerals. Titles that are not listed are skipped.
        /// </summary>
        private void UpdateUpdateSelectedMinerals(ProjectState projectState,
            List<MineralGroupDisplayModel> selectedMinerals)
        {
            var spectralClassificationState = projectState.SpectralClassification;
            if (selectedMinerals == null)
            {
                selectedMinerals = spectralClassificationState.SelectedMinerals.Object;
            }

            if (selectedMinerals == null)
            {
                return;
            }

            if (SelectMinerals == null)
            {
                _selectedMineralsToAssignAfterLoad = selectedMinerals;
                return;
            }

            _selectedMineralsToAssignAfterLoad = null;
            foreach (var mineral in selectedMinerals)
            {
                var selectedMineral = Minerals.FirstOrDefault(x => x.Title == mineral.Title);
                if (selectedMineral != null)
                {
                    SelectMinerals?.Invoke(this, selectedMineral);
                }
            }
        }

        /// <summary>
        /// The graph is built only when the displayed sensor and group equal the store's selected
        /// filter, so series are never built for a different filter. Each selected borehole and
        /// selected mineral contributes the classes in that borehole's editable mapping for the
        /// filter, matched by mineral title.
        /// </summary>
        private void UpdateMineralSpectralGraph(ProjectState projectState,
            List<ProjectMineralSpectralClassificationBoreholeItemViewModel> selectedBoreholes)
        {
            var spectralClassificationState = projectState.SpectralClassification;

            _selectedMineralGroupSpectralData.Clear();

            var filter = spectralClassificationState.SelectedSpectralClassificationFilter.Object;

            if (filter != null
                && SelectedSensor != null
                && SelectedClassificationGroup != null
                && SelectedSensor.Sensor == filter.Sensor
                && SelectedClassificationGroup.ClassificationGroup == filter.ClassificationGroup)
            {
                foreach (var borehole in selectedBoreholes)
                {
                    var boreholeState = projectState.Boreholes[borehole.BoreholeId];
                    var hasDeliveredProducts = filter.GetHasDeliveredProducts(boreholeState);

                    foreach (var selectedMineral in spectralClassificationState.SelectedMinerals.Object)
                    {
                        var boreholeStateLocal = projectState.Boreholes[borehole.BoreholeId];

                        var boreholeSpectralMappingState = boreholeStateLocal.SpectralClassification;

                        var boreholeLocalEditableMineralClassMappings =
                            boreholeSpectralMappingState.EditableMineralClassMappings.Object;

                        var localEditableMineralClassMappings = boreholeLocalEditableMineralClassMappings?
                                .FirstOrDefault(x => x.Key == filter).Value;

                        if (localEditableMineralClassMappings != null)
                        {
                            var mineralClassMapping =
                                localEditableMineralClassMappings.FirstOrDefault(
                                    x => x.Title == selectedMineral.Title);

                            if (mineralClassMapping != null)
                            {
                                AddMineralLegendItemToSpectralData(
                                    boreholeSpectralMappingState.LibraryRetriever,
                                    mineralClassMapping,
                                    projectState,
                                    boreholeStateLocal,
                                    hasDeliveredProducts);
                            }
                        }
                    }
                }
            }

            // The collapsed actions depend on mineral series only, so library spectra alone leave
            // them disabled.
            if (_selectedMineralGroupSpectralData.Any())
            {
                EnableCollapsedActions();
            }
            else
            {
                DisableCollapsedActions();
            }

            UpdateMaxAndMinYValues();
            RaisePropertyChanged(() => HasSpectralResults);
            RaiseAllSpectralSeriesChanged();
            RaisePropertyChanged(() => CanShowHiddenSeries);
            RaisePropertyChanged(() => CanHideSelectedSeries);
        }

        /// <summary>
        /// One series is added per class number. The identifier records project, borehole, mineral
        /// and class, which keeps each series distinct when selection and hidden state are matched
        /// by identifier.
        /// </summary>
        private void AddMineralLegendItemToSpectralData(
            IClassMeanLibraryRetriever libraryRetriever, EditableMineralClassMapping mineralLegend,
            ProjectState projectState, BoreholeState boreholeState,
            bool hasDeliveredProducts)
        {
            foreach (var classNumber in mineralLegend.ClassNumbers)
            {
                var identifier = new HyperspectralSeriesIdentifier
                {
                    Sensor = SelectedSensor.Sensor,
                    ClassificationGroup = SelectedClassificationGroup.ClassificationGroup,
                    ProjectId = projectState._id,
                    BoreholeId = boreholeState._id,
                    BoxId = null,
                    IsLibrary = false,
                    Mineral = mineralLegend.Title,
                    BoreholeName = boreholeState.Name,
                    Class = classNumber.Number
                };
                AddClassNumberToSpectralData(libraryRetriever, classNumber, mineralLegend.Colour,
                    identifier,
                    hasDeliveredProducts);
            }
        }


        /// <summary>
        /// Returns null when no sensor or group is selected or when the class has no library entry.
        /// It returns false, adding nothing, when every reflectance value is at most 100, and true
        /// once a series is added. For example, values from 0 to 90 give false, while a single 101
        /// is enough to add the series.
        /// </summary>
        private bool? AddClassNumberToSpectralData(IClassMeanLibraryRetriever libraryRetriever,
            ClassNumber classNumber,IHaveColour colour,
            HyperspectralSeriesIdentifier identifier, bool hasDeliveredProducts)
        {
            if (SelectedClassificationGroup == null || SelectedSensor == null)
            {
                return null;
            }

            var pointData = libraryRetriever.LibraryForClass(classNumber.Number);
            if (pointData != null)
            {
                if (pointData.HyperspectralData.Reflectance.All(x => x <= 100))
                {
                    return false;
                }

                // The title is the borehole name, a dash, then the library's name, or just the
                // library's name when there is no borehole name.
                identifier.Title = identifier.BoreholeName != null
                    ? identifier.BoreholeName + " - " + pointData.NiceName
                    : pointData.NiceName;
                var spectralSeries = CreateSpectralSeries(pointData, identifier, hasDeliveredProducts);
                // The mineral's colour, when set, overrides the class's own colour, so all classes
                // of one mineral share a colour.
                if (colour != null)
                {
                    spectralSeries.SetColor(colour.R, colour.G, colour.B);
                }
                else
                {
                    spectralSeries.SetColor(classNumber.Colour.R, classNumber.Colour.G, classNumber.Colour.B);
                }

                _selectedMineralGroupSpectralData.Add(spectralSeries);
                EnsureDataIsVisible(spectralSeries.HyperspectralData);

                return true;
            }

            return null;
        }

        /// <summary>
        /// New series take the current normalize, hull, range and label settings so they match the
        /// series already drawn. Selected and hidden state are restored by comparing identifiers
        /// with the stored SelectedSpectralSeries and HiddenSeries.
        /// </summary>
        private ProjectHyperspectralSeries CreateSpectralSeries(ClassMeanLibrary pointData,
            HyperspectralSeriesIdentifier identifier,
            bool hasDeliveredProducts)
        {
            var series = new ProjectHyperspectralSeries(
                pointData.HyperspectralData,
                pointData.NiceName,
                identifier)
            {
                SelectedChangedCallback = SelectedSeriesChangedHandler,
                HasProducts = hasDeliveredProducts
            };

            if (Normalize)
            {
                series.Normalize = true;
            }

            if (ApplyHull)
            {
                series.ApplyHull = true;
            }

            if (_hasSpecifiedRange)
            {
                series.LimitRange(_minWaveLength, _maxWaveLength);
            }

            if (this.DarkBackground)
            {
                series.LabelColor = "#FFFFFF";
            }

            if (this.SelectedSpectralSeries.Any(x => x.Identifier == series.Identifier))
            {
                series.IsSelected = true;
            }

            if (this.HiddenSeries.Any(x => x.Identifier == series.Identifier))
            {
                series.IsHidden = true;
            }

            return series;
        }

        /// <summary>
        /// Only the first series with wavelengths after a reset sets the limits and the full
        /// window. For example, wavelengths from 350 to 2500 give limits of 350 and 2500 and an
        /// XStep of 400. The Y limits are recomputed for every call.
        /// </summary>
        private void EnsureDataIsVisible(HyperspectralData data)
        {
            if (data != null && _mustSetRangeData)
            {
                if (data.Wavelengths.Any())
                {
                    _minWaveLength = data.Wavelengths.Min();
                    _maxWaveLength = data.Wavelengths.Max();
                    VisibleStartX = _minWaveLength;
                    VisibleEndX = _maxWaveLength;
                    UpdateXAxisStepSize();
                    _mustSetRangeData = false;
                    RaisePropertyChanged(() => WavelengthRangeLimit);
                }
            }

            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// For each series, samples run from IndexBeforeWaveLength of the visible start up to
        /// IndexAfterWaveLength of the visible end. Start index 10 and end index 60 take 50
        /// samples. A series whose start index is past its data is skipped. With no series at all,
        /// the limits are left unchanged.
        /// </summary>
        private void UpdateMaxAndMinYValues()
        {
            var data = AllSpectralSeries.ToList();
            if (data.Count > 0)
            {
                double min = double.MaxValue;
                double max = double.MinValue;
                foreach (var spectralSeries in data)
                {
                    int startIndex = spectralSeries.HyperspectralData.IndexBeforeWaveLength(VisibleStartX);
                    if (spectralSeries.HyperspectralData.Reflectance.Count() > startIndex)
                    {
                        int endIndex = spectralSeries.HyperspectralData.IndexAfterWaveLength(VisibleEndX) - startIndex;
                        if (endIndex > 0)
                        {
                            var reflectance = spectralSeries.HyperspectralData.Reflectance.Skip(startIndex).Take(endIndex)
                                .ToList();
                            if (reflectance.Any())
                            {
                                double localMin = reflectance.Min();
                                double localMax = reflectance.Max();
                                min = Math.Min(min, localMin);
                                max = Math.Max(max, localMax);
                            }
                        }
                    }
                }

                // Adds 5% padding above and below the data. For a min of 10 and a max of 50, the
                // range is 2, so the axis runs from 8 to 52. With no visible sample, the limits
                // stay at the double extremes.
                var range = max >= min ? (max - min) * 0.05 : 0;
                MinValue = min - range;
                MaxValue = max + range;
            }
        }


        /// <summary>
        /// Aims at about five ticks and rounds the step down to a multiple of the leading power of
        /// ten. A window of 350 to 2500 gives a target of 430 and a step of 400. A window of 0 to
        /// 20 gives a target of 4 and a step of 4. Targets of 1 or less give 1.
        /// </summary>
        private void UpdateXAxisStepSize()
        {
            var target = (VisibleEndX - VisibleStartX) / 5;
            int decimalPlaces = (int)Math.Log10(target);
            if (decimalPlaces > 0)
            {
                int multiplier = (int)Math.Pow(10, decimalPlaces);
                XStep = (int)(target / multiplier) * multiplier;
            }
            else
            {
                XStep = target > 1 ? (int)target : 1;
            }
        }


        /// <summary>
        /// Raises IsZoomed and copies it to the zoom action, so the button is enabled only while
        /// zoomed.
        /// </summary>
        private void UpdateIsZoomed()
        {
            RaisePropertyChanged(() => IsZoomed);
            _zoomFullExtentAction.IsEnabled = IsZoomed;
        }

        /// <summary>
        /// Goes through the setters so that clamping, tick step and Y limits are all recomputed.
        /// The start is set first.
        /// </summary>
        public void ZoomToFullExtent()
        {
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;
        }

        /// <summary>
        /// The dialog receives the current visible window, truncated to whole numbers.
        /// </summary>
        private void SpecifyDepth()
        {
            var dialogViewModel =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SpecifyDepthViewModel), null, null), null) as
                    SpecifyDepthViewModel;
            if (dialogViewModel == null)
            {
                return;
            }

            dialogViewModel.RangeStart = (int)_visibleStartX;
            dialogViewModel.RangeEnd = (int)_visibleEndX;
            var presentationHint = new MvxDialogHint(dialogViewModel);
            ChangePresentation(presentationHint);
        }

        /// <summary>
        /// The sensor is passed as its integer value in the bundle. Normalize is switched on before
        /// the preview is built, so the series handed to the preview are already normalized. The
        /// preview also gets the current axes and limits.
        /// </summary>
        private void AddFromLibrary()
        {
            if (SelectedSensor == null)
            {
                return;
            }

            var bundle = new MvxBundle();
            bundle.Data.Add("sensor", ((int)_selectedSensor.Sensor).ToString());
            var dialogViewModel =
                _viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SelectFromLibraryViewModel), bundle, null),
                    null) as SelectFromLibraryViewModel;

            if (dialogViewModel == null)
            {
                return;
            }

            Normalize = true;
            var graph = new SpectralGraphPreviewViewModel
            {
                MinValue = MinValue,
                MaxValue = MaxValue,
                VisibleStartX = VisibleStartX,
                VisibleEndX = VisibleEndX,
                AllSpectralSeries = new ObservableCollection<HyperspectralSeries>(AllSpectralSeries),
                XStep = XStep,
                ApplyHull = ApplyHull,
                MinWaveLength = _minWaveLength,
                MaxWaveLength = _maxWaveLength
            };
            dialogViewModel.ForSpectralGraph = graph;
            var presentationHint = new MvxDialogHint(dialogViewModel);
            ChangePresentation(presentationHint);
        }

        /// <summary>
        /// Add Library is skipped because its state follows the visible window instead. Only
        /// actions that implement ICanEnable are changed.
        /// </summary>
        private void DisableCollapsedActions()
        {
            foreach (var action in CollapsedActions)
            {
                if (action == _addFromLibraryAction)
                {
                    continue;
                }

                if (action is ICanEnable enabled)
                {
                    enabled.IsEnabled = false;
                }
            }
        }

        private void EnableCollapsedActions()
        {
            foreach (var action in CollapsedActions)
            {
                if (action == _addFromLibraryAction)
                {
                    continue;
                }

                if (action is ICanEnable enabled)
                {
                    enabled.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Typed as object because they hold different action view model types. Both are filled in
        /// the constructor.
        /// </summary>
        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();


        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        public bool IsCollapsedActionsOpen
        {
            get { return _isCollapsedActionsOpen; }
            set
            {
                if (_isCollapsedActionsOpen == value)
                {
                    return;
                }
                _isCollapsedActionsOpen = value;
                RaisePropertyChanged(() => IsCollapsedActionsOpen);
                RaisePropertyChanged(() => IsCollapsedActionsOpen);
            }
        }

        /// <summary>
        /// Every command handler closes this menu first. CanShowMoreOptions is raised together with
        /// it.
        /// </summary>
        public bool IsMoreOptionsOpen
        {
            get { return _isMoreOptionsOpen; }
            set
            {
                if (_isMoreOptionsOpen == value)
                {
                    return;
                }
                _isMoreOptionsOpen = value;
                RaisePropertyChanged(() => IsMoreOptionsOpen);
                RaisePropertyChanged(() => IsMoreOptionsOpen);
                RaisePropertyChanged(() => CanShowMoreOptions);
            }
        }

        /// <summary>
        /// Requires both ownership of the mineral lock and at least one selected series in the
        /// store's copy.
        /// </summary>
        public bool CanReassignSelectedSeries => CanEdit && SelectedSpectralSeries.Any();

        /// <summary>
        /// These flags are computed on every read. RaisePropertyChangedOfMoreOptions must be called
        /// after selection or hidden state changes so bindings read them again.
        /// </summary>
        public bool CanHideLibrarySeries =>
            _addedLibraryData.Any(s => s.IsSelected);

        public bool CanShowHiddenSeries =>
            _selectedMineralGroupSpectralData.Any(x => x.IsHidden);

        public bool CanHideSelectedSeries =>
            _selectedMineralGroupSpectralData.Any(x => x.IsSelected);

        public bool CanSelectAllSeries => _selectedMineralGroupSpectralData.Any(x => !x.IsHidden && !x.IsSelected);

        public bool CanShowMoreOptions => CanReassignSelectedSeries ||
                                          CanShowHiddenSeries ||
                                          CanHideSelectedSeries ||
                                          CanSelectAllSeries ||
                                          CanHideLibrarySeries;

        private void RaisePropertyChangedOfMoreOptions()
        {
            RaisePropertyChanged(() => CanHideLibrarySeries);
            RaisePropertyChanged(() => CanReassignSelectedSeries);
            RaisePropertyChanged(() => CanShowHiddenSeries);
            RaisePropertyChanged(() => CanHideSelectedSeries);
            RaisePropertyChanged(() => CanSelectAllSeries);
            RaisePropertyChanged(() => CanShowMoreOptions);
        }

        private IProjectMineralLockData mineralLock;

        /// <summary>
        /// Changing the lock re-raises CanEdit and the properties built on it.
        /// </summary>
        public IProjectMineralLockData MineralLock
        {
            get => mineralLock;
            private set
            {
                if (Equals(mineralLock, value))
                {
                    return;
                }

                mineralLock = value;
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => CanReassignSelectedSeries);
                RaisePropertyChanged(() => CanShowMoreOptions);
                RaisePropertyChanged(() => MineralLock);
            }
        }

        /// <summary>
        /// False when there is no lock, as well as when the lock belongs to someone else.
        /// </summary>
        public bool CanEdit => MineralLock?.IsMine == true;

        public string Icon { get; } = "ChartLine";
        public string Name { get; } = "Spectral";
        public ProjectMineralPageTab Tab { get; } = ProjectMineralPageTab.SpectralClassification;
        private IEnumerable<FileTypeAlias> _fileTypeAliases;


        /// <summary>
        /// Takes one entry per distinct sensor across the filter keys, ordered by
        /// GetHyperSpectralIndex. It reads _availableSpectralFilters, so it runs only after that
        /// field is assigned.
        /// </summary>
        private void PopulateSensors()
        {
            var sensors =
                _availableSpectralFilters.Keys.Select(x => x.Sensor)
                    .Distinct()
                    .OrderBy(x => x.GetHyperSpectralIndex())
                    .ToList();

            Sensors.Clear();
            foreach (var sensor in sensors)
            {
                Sensors.Add(new SensorDisplayModel(sensor));
            }

            RaisePropertyChanged(() => Sensors);
        }

        /// <summary>
        /// The list is replaced only when the groups differ, compared by ClassificationGroup, so an
        /// unchanged list keeps its items. The return value reports whether a replacement happened.
        /// </summary>
        private bool PopulateClassificationGroups(SensorDisplayModel selectedSensor,
            IEnumerable<FileTypeAlias> fileTypeAliases)
        {
            var data = GetClassificationGroupDisplayModels(selectedSensor, fileTypeAliases);

            if (!ClassificationGroups.AreEqual(data, x => x.ClassificationGroup))
            {
                ClassificationGroups.Clear();
                foreach (var classificationGroup in data)
                {
                    ClassificationGroups.Add(classificationGroup);
                }

                RaisePropertyChanged(() => ClassificationGroups);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lazy query: each enumeration builds new display models, ranked highest first.
        /// </summary>
        private IOrderedEnumerable<ClassificationGroupDisplayModel> GetClassificationGroupDisplayModels(
            SensorDisplayModel selectedSensor, IEnumerable<FileTypeAlias> fileTypeAliases)
        {
            var data = _availableSpectralFilters.Keys
                .Where(x => x.Sensor == selectedSensor.Sensor)
                .Select(x => x.ClassificationGroup.ToDisplayModel(fileTypeAliases))
                .OrderByDescending(x => x.Rank);
            return data;
        }

        /// <summary>
        /// With no boreholes, the loader shows the fetch or error state. It is marked empty only
        /// when it is neither loading nor in error.
        /// </summary>
        private void UpdateBoreholeList(ProjectState projectState,
            List<ProjectMineralSpectralClassificationBoreholeItemViewModel> selectedBoreholes)
        {
            var projectStateBoreholes = projectState.Boreholes?.Values.ToList() ??
                                        new List<BoreholeState>();
            var spectralClassificationState = projectState.SpectralClassification;
            if (projectStateBoreholes.Count == 0)
            {
                BoreholeLoader.IsLoading = projectState.IsFetchingBoreholes;
                BoreholeLoader.ErrorMessage = projectState.ErrorMessage;
                BoreholeLoader.IsEmpty = !BoreholeLoader.IsLoading && !BoreholeLoader.HasError;
                return;
            }

            BoreholeLoader.IsEmpty = false;

            var shouldReload = false;

            // Rebuilds only when the borehole count changes. Old items are detached as children,
            // new ones are attached, and selection is restored by matching ids against the store's
            // selected boreholes.
            if (projectStateBoreholes.Count != _allBoreholes.Count)
            {
                foreach (var borehole in _allBoreholes)
                {
                    RemoveChild(borehole);
                }

                _allBoreholes.Clear();
                foreach (var borehole in projectStateBoreholes)
                {
                    var display = new ProjectMineralSpectralClassificationBoreholeItemViewModel(
                        _store, _spectralFileRetriever, ProjectId, borehole._id);

                    AddChild(display);
                    _allBoreholes.Add(display);

                    if (selectedBoreholes.FirstOrDefault(x => x.BoreholeId == display.BoreholeId) != null)
                    {
                        display.IsSelected = true;
                    }
                }

                BoreholeLoader.IsLoading = false;
                BoreholeLoader.ErrorMessage = null;
                shouldReload = true;
            }

            if (shouldReload)
            {
                RaisePropertyChanged(() => Boreholes);
                RaisePropertyChanged(() => HasResults);
            }
        }

        /// <summary>
        /// The stored filter runs over every borehole item, and the result replaces Boreholes. The
        /// hidden-selection flag is then recomputed against the new display list.
        /// </summary>
        private async Task UpdateBoreholeFilter(
            ProjectSpectralClassificationState state,
            List<ProjectMineralSpectralClassificationBoreholeItemViewModel> selectedBoreholes)
        {
            this.Boreholes = await ProjectMineralSpectralClassificationBoreholeFilterModel.Filter(
                state.BoreholeFilter.Object,
                _allBoreholes);
            this.UpdateHasHiddenSelectedBoreholes();
        }

        /// <summary>
        /// A selected borehole counts as hidden when no displayed item has its id.
        /// </summary>
        private void UpdateHasHiddenSelectedBoreholes()
        {
            var boreholes = Boreholes;
            var noSelectedInDisplay = _allBoreholes.Where(x => x.IsSelected).ToList();
            var hasHiddenSelected = false;
            foreach (var selected in noSelectedInDisplay)
            {
                if (boreholes.FirstOrDefault(x => x.BoreholeId == selected.BoreholeId) == null)
                {
                    hasHiddenSelected = true;
                    break;
                }
            }

            HasHiddenSelectedBoreholes = hasHiddenSelected;
        }

        /// <summary>
        /// Deselects only selected boreholes whose ids are missing from the displayed list.
        /// Boreholes that are visible keep their selection.
        /// </summary>
        private void UnselectHiddenBoreholesCommandHandler()
        {
            var boreholes = Boreholes;
            var noSelectedInDisplay = _allBoreholes.Where(x => x.IsSelected).ToList();
            foreach (var selected in noSelectedInDisplay)
            {
                if (boreholes.FirstOrDefault(x => x.BoreholeId == selected.BoreholeId) == null)
                {
                    selected.IsSelected = false;
                }
            }

            UpdateHasHiddenSelectedBoreholes();
        }

        /// <summary>
        /// Copies the store's selected series in order. The can-flags are then re-raised because
        /// several depend on this list.
        /// </summary>
        private void UpdateSelectedSeries(ProjectState projectState)
        {
            var spectralClassificationState = projectState.SpectralClassification;
            SelectedSpectralSeries.Clear();
            foreach (var selectedOption in spectralClassificationState.SelectedHyperspectralSeries.Object)
            {
                SelectedSpectralSeries.Add(selectedOption);
            }

            RaisePropertyChangedOfMoreOptions();
        }

        /// <summary>
        /// Sort options are compared by reference. Only these three instances select an ordering in
        /// SortBoreholes.
        /// </summary>
        private SortOption _selectedSortOption;
        private SortOption _alphabeticalSort = new SortOption
        {
            Name = "Alphabetical"
        };

        private SortOption _recentSort = new SortOption
        {
            Name = "Recent"
        };

        private SortOption _productSort = new SortOption
        {
            Name = "Most Products"
        };

        /// <summary>
        /// SortBoreholes is started without waiting, so Boreholes changes only when the sort
        /// completes, after this setter has returned.
        /// </summary>
        public SortOption SelectedSortOption
        {
            get => _selectedSortOption;
            set
            {
                if (_selectedSortOption == value)
                {
                    return;
                }

                _selectedSortOption = value;
                RaisePropertyChanged(() => SelectedSortOption);
                this.SortBoreholes();
                RaisePropertyChanged(() => SelectedSortOption);
            }
        }

        /// <summary>
        /// The display list is copied before Task.Run and sorted on a pool thread. Recent and Most
        /// Products sort descending with grouping off, and Alphabetical sorts by Name with grouping
        /// on. Any other option, null included, produces an empty collection.
        /// </summary>
        private async Task SortBoreholes()
        {
            var preSorted = Boreholes.ToList();
            var data = await Task.Run(() =>
            {
                var boreholes = new ObservableCollection<ProjectMineralSpectralClassificationBoreholeItemViewModel>();
                if (_selectedSortOption == _recentSort)
                {
                    foreach (var borehole in preSorted.OrderByDescending(x => x.Date))
                    {
                        borehole.GroupingOff();
                        boreholes.Add(borehole);
                    }
                }
                else if (_selectedSortOption == _productSort)
                {
                    foreach (var borehole in preSorted.OrderByDescending(x => x.Count))
                    {
                        borehole.GroupingOff();
                        boreholes.Add(borehole);
                    }
                }
                else if (_selectedSortOption == _alphabeticalSort)
                {
                    foreach (var borehole in preSorted.OrderBy(x => x.Name))
                    {
                        borehole.GroupingOn();
                        boreholes.Add(borehole);
                    }
                }

                return boreholes;
            });

            Boreholes = data;
        }

        public List<SortOption> SortOptions { get; } = new List<SortOption>();

        /// <summary>
        /// Each available filter mapped to its mineral groups. It is set by
        /// UpdateAvailableSpectralFilters, and its keys feed the sensor and group lists.
        /// </summary>
        private Dictionary<SpectralClassificationFilter, ProjectClassificationMappingModel>
            _availableSpectralFilters;

        /// <summary>
        /// Set as the selection callback on each series. Only mineral series are collected. A
        /// dispatch happens only when the selection differs from the store's copy, which avoids a
        /// store round trip when nothing changed.
        /// </summary>
        private void SelectedSeriesChangedHandler(object sender, bool isSelected)
        {
            var selectedSpectralSeries =
                _selectedMineralGroupSpectralData.Where(s =>
                    s.IsSelected);

            if (!selectedSpectralSeries.AreEqual(SelectedSpectralSeries))
            {
                Dispatch(
                    ActionCreator.SelectedSeriesChangedAction(ProjectId, selectedSpectralSeries));
            }

            RaisePropertyChangedOfMoreOptions();
        }
    }
}
