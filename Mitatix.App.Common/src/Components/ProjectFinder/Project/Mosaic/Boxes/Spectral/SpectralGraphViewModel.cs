/*
 * Drives a spectral graph for one tray box. Update reads the box's class groups from AppState, the
 * user picks a SOM level and sensor, and the code then either schedules a download job for the
 * matching class group or configures the class-mean library retriever for it. Messenger events
 * then feed the graph: hovering shows a gray temporary series, clicking pins a coloured series at
 * that point, and the library and range dialogs add mineral series or narrow the wavelength
 * window. Pinned, library and hover series are kept apart but exposed together through
 * AllSpectralSeries, and the wavelength bounds, visible window, axis step and reflectance limits
 * are recomputed as series or options change. ResetData clears much of this state, and the
 * _reconfigure, _mustRedraw and _mustSetRangeData flags decide when it is derived again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.SpectralOperations;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Point = System.Windows.Point;
using IXTADOR.Shared.Services.SpectralOperations.DataTransferObjects;
using Mitatix.App.Common.Components.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Jobs;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Download.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Spectral
{
    /// <summary>
    /// Implements IActionableViewModel through MainActions and CollapsedActions. The constructor
    /// fills both lists, and Update enables or disables the collapsed ones depending on whether the
    /// box has class groups.
    /// </summary>
    public class SpectralGraphViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        /// <summary>
        /// Ids of the shown box and its navigation parents. Update compares _boxId with the
        /// navigation state, and DownloadData captures all three for its completion message.
        /// </summary>
        private string _boxId;
        private string _boreholeId;
        private string _projectId;

        private readonly ISpectralFileRetriever _spectralFileRetriever;
        private readonly IMultiSomClassGroupRetriever _classGroupRetriever;
        private readonly IClassMeanLibraryRetriever _libraryRetriever;

        private readonly IMvxMessenger _messenger;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IConnectivityWatcher _connectivity;

        /// <summary>
        /// Finds the class group that matches both the selected sensor and the selected SOM level,
        /// re-evaluated on every read. It is null before Update has stored any groups.
        /// </summary>
        private MultiSomClassGroupState SelectedMultiSom
        {
            get => _multiSomClassGroups?.FirstOrDefault(x => x.Sensor == SelectedSensor?.Sensor && x.SomLevel == SelectedSomLevel?.SomLevel);
        }

        private MvxSubscriptionToken _mouseCursorToken;
        private MvxSubscriptionToken _mouseClickToken;
        private MvxSubscriptionToken _spectralRangeSelected;
        private MvxSubscriptionToken _librarySelectedToken;

        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

        private readonly ZoomFullExtentViewModel _zoomFullExtentAction;
        private readonly CheckActionViewModel _normalizeAction;
        private readonly ActionViewModel _addFromLibraryAction;
        
        private bool _isTooltipEnabled = true;
        /// <summary>
        /// Series pinned by clicking on the box. Each one keeps a Position, so ConfigureRetriever
        /// can query the same point again after the sensor or SOM level changes.
        /// </summary>
        private readonly List<HyperspectralSeries> _selectedSpectralData = new List<HyperspectralSeries>();
        /// <summary>
        /// Series added from the mineral library. ResetData clears this list but not the pinned
        /// series.
        /// </summary>
        private readonly List<HyperspectralSeries> _addedLibraryData = new List<HyperspectralSeries>();

        /// <summary>
        /// Hands out colours to pinned and library series. RemoveSelectedSeries gives a pinned
        /// series' colour back.
        /// </summary>
        private readonly SpectralColorAllocator _colorAllocator = new SpectralColorAllocator();
        private HyperspectralSeries _hoverSeries;

        /// <summary>
        /// Stays true until the first series after a reset has set the wavelength bounds; see
        /// EnsureDataIsVisible.
        /// </summary>
        private bool _mustSetRangeData = true;
        private bool _applyHull;
        private bool _showReferenceGrid;
        /// <summary>
        /// Y-axis limits for reflectance. ResetData parks them at int.MinValue and int.MaxValue
        /// until a series with visible points is measured.
        /// </summary>
        private double _minValue;
        private double _maxValue;
        /// <summary>
        /// Full wavelength bounds of the data and the visible window inside them. ResetData sets
        /// both pairs to double.MinValue and double.MaxValue, meaning not yet known.
        /// </summary>
        private double _minWaveLength;
        private double _maxWaveLength;
        private double _visibleStartX;
        private double _visibleEndX;
        private double _xStep;

        private IList<MultiSomClassGroupState> _multiSomClassGroups;
        /// <summary>
        /// _panning and _zoomWidth work together: while panning, the visible-edge setters keep the
        /// window at the width captured when Panning last changed.
        /// </summary>
        private bool _panning;
        private SomLevelDisplayModel _selectedSomLevel;
        private double _zoomWidth;
        private bool _normalize;
        private SensorDisplayModel _selectedSensor;

        public SpectralGraphViewModel(
                ISpectralFileRetriever spectralFileRetriever,
                IMultiSomClassGroupRetriever classGroupRetriever,
                IClassMeanLibraryRetriever libraryRetriever,
                IMvxMessenger messenger,
                IMvxViewModelLoader viewModelLoader,
                IConnectivityWatcher connectivity,
                IStore<AppState> store
            ) : base(store)
        {
            _spectralFileRetriever = spectralFileRetriever;
            _classGroupRetriever = classGroupRetriever;
            _libraryRetriever = libraryRetriever;
            _viewModelLoader = viewModelLoader;
            _connectivity = connectivity;
            _messenger = messenger;

            // DownloadData is handed to the loader. Update and ConfigureRetriever drive the
            // loader's IsLoading, ErrorMessage and CanRetry flags.
            Loader = new LoaderViewModel(DownloadData)
            {
                LoadingMessage = "Loading spectral information..."
            };

            // These subscriptions are the graph's inputs: cursor movement, point clicks, a
            // specified wavelength range and library picks.
            _mouseCursorToken = messenger.Subscribe<HoverOverBoxAtPoint>(OnCursorMoved);
            _mouseClickToken = messenger.Subscribe<PointSelectedOnBox>(OnPointSelected);
            _spectralRangeSelected = messenger.Subscribe<RangeSpecifiedEvent>(HandleRangeSpecified);
            _librarySelectedToken = messenger.Subscribe<LibraryMineralSelectedMessage>(HandleLibraryMineralAdded);

            // Each check action only sets the matching property. The property setter applies the
            // change to every series and rescales as needed.
            var acendantAction = new CheckActionViewModel
            {
                Checked = x => ApplyHull = x,
                Name = "Remove Background",
                Hint = "The background removal tool applies a straight line convex hull to the data points and plots the resultant depth at that wavelength. This process does not represent the same hull quotient or background removal data that an application such as ENVI would generate."
            };
            CollapsedActions.Add(acendantAction);

            var referenceGrid = new CheckActionViewModel
            {
                Checked = x => ShowReferenceGrid = x,
                Name = "Show Reference Grid",
                Hint = "This option shows the 1400,1900,2200 and 2300 wavelengths for easy reference."
            };
            CollapsedActions.Add(referenceGrid);

            _normalizeAction = new CheckActionViewModel
            {
                Checked = x => Normalize = x,
                Name = "Normalize",
                Hint = "Apply an ipsative normalisation on the graph to reduce energy effects."
            };
            CollapsedActions.Add(_normalizeAction);

            // Zoom-to-extent lives in MainActions, so the enable loops in Update never touch it.
            // UpdateIsZoomed sets its enabled state from IsZoomed.
            _zoomFullExtentAction = new ZoomFullExtentViewModel
            {
                IsEnabled = false,
                Command = new MvxCommand(ZoomToFullExtent),
            };
            MainActions.Add(_zoomFullExtentAction);

            var specifyRange = new ActionViewModel
            {
                Name = "Specify Range",
                Command = new MvxCommand(SpecifyDepth),
                IsEnabled = true
            };
            CollapsedActions.Add(specifyRange);

            // Add Library starts disabled and is skipped by the enable loops in Update.
            // ConfigureRetriever enables it once data is ready with no error, ResetData disables
            // it, and the VisibleStartX setter sets it from the requested start.
            _addFromLibraryAction = new ActionViewModel
            {
                Name = "Add Library",
                Command = new MvxCommand(AddFromLibrary),
                IsEnabled = false
            };
            CollapsedActions.Add(_addFromLibraryAction);
        }

        /// <summary>
        /// Stores the box id passed at navigation. Update compares the navigation state's BoxId
        /// with this value to decide whether to reset everything.
        /// </summary>
        public void Init(string boxId)
        {
            _boxId = boxId;
        }

        /// <summary>
        /// Drops the subscription tokens. The constructor is the only place that subscribes, so
        /// nothing in this class recreates them.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            _mouseCursorToken = null;
            _mouseClickToken = null;
            _spectralRangeSelected = null;
            _librarySelectedToken = null;
        }

        /// <summary>
        /// Handles each AppState change in a fixed order: reset on a box switch, stop when the box
        /// is missing or unchanged, refresh the class groups and toggle the actions, then either
        /// pick a SOM level or refresh the loader, and finally let ConfigureRetriever rebuild the
        /// graph if it is flagged.
        /// </summary>
        protected override void Update(AppState state)
        {
            // Switching boxes clears the pinned series and the SOM level, whose setter also clears
            // the sensors. It also forces the redraw below even if the new box's ChangedDate
            // reports no change.
            if (state.NavigationState.BoxId != _boxId)
            {
                // Reset everything
                _boxId = state.NavigationState.BoxId;

                ResetData();
                _selectedSpectralData.Clear();
                SelectedSomLevel = null;
                SomLevels = null;

                RaisePropertyChanged(() => ShowHoverMessage);
                _mustRedraw = true;
                _reconfigure = false;
            }

            var box = state.GetBoxState(_boxId);

            if (box == null)
            {
                // Box may have been deleted
                return;
            }

            // DidChange is given the box's ChangedDate. Processing stops here unless it reports a
            // change or a redraw was forced.
            if (!DidChange(box.ChangedDate) && !_mustRedraw)
            {
                return;
            }

            _mustRedraw = false;

            _boreholeId = state.NavigationState.BoreholeId;
            _projectId = state.NavigationState.ProjectId;
                        
            // Null entries in the box's ClassGroups are dropped before any lookup.
            _multiSomClassGroups = box.ClassGroups.Values.Where(x => x != null).ToList();
            RaisePropertyChanged(() => HasClassGroups);

            // With no groups the graph cannot show anything. The message replaces the spinner,
            // retry is turned off, and every collapsed action except Add Library is disabled.
            if (_multiSomClassGroups.Count == 0)
            {
                Loader.ErrorMessage = "The spectral data is not available yet.";

                foreach (var action in CollapsedActions)
                {
                    if (action == _addFromLibraryAction)
                        continue;

                    if (action is ICanEnable vm)
                    {
                        vm.IsEnabled = false;
                    }
                }

                Loader.IsLoading = false;
                Loader.CanRetry = false;
                return;
            }

            // Groups exist, so the collapsed actions are enabled again; Add Library keeps its own
            // state.
            foreach (var action in CollapsedActions)
            {
                if (action == _addFromLibraryAction)
                    continue;

                if (action is ICanEnable vm)
                {
                    vm.IsEnabled = true;
                }
            }

            var project = state.GetProject(_projectId);
            var aliases = project.FileTypeAliases;

            RaisePropertyChanged(() => ShowHoverMessage);

            // A null SOM level means first load or a box switch. The level list is then built from
            // the distinct, sorted levels of the groups and the first one is selected; its setter
            // also rebuilds the sensors. Otherwise only the loader is refreshed from the selected
            // group.
            if (SelectedSomLevel == null)
            {
                SomLevels = _multiSomClassGroups.Select(x => x.SomLevel)
                    .Distinct()
                    .OrderBy(x => x)
                    .Select(x =>
                    {
                        var somLevel = x;
                        // The alias is matched by SOMLEVELNAME. When none matches, null is passed
                        // to the display model.
                        return new SomLevelDisplayModel(x, aliases.FirstOrDefault(u => u.SOMLEVELNAME == somLevel));
                    })
                    .ToList();
                SelectedSomLevel = SomLevels.FirstOrDefault();
                // The setter's own ConfigureRetriever call may already have cleared the flag, so
                // it is set again for the call below.
                _reconfigure = true;
            }
            else
            {
                Loader.IsLoading = SelectedMultiSom?.IsFetching ?? false;

                // Both error texts are joined line by line and then trimmed. A null ErrorMessage
                // with a library error "X" gives just "X"; two nulls give an empty string, which
                // becomes null.
                var errorMessage = new StringBuilder()
                    .AppendLine(SelectedMultiSom?.ErrorMessage ?? "")
                    .AppendLine(SelectedMultiSom?.BoxLibraryInfoErrorMessage ?? "")
                    .ToString().Trim();
                Loader.ErrorMessage = string.IsNullOrEmpty(errorMessage) ? null : errorMessage;
            }
            
            // Does nothing unless _reconfigure is set.
            ConfigureRetriever();

            RaisePropertyChanged(() => ShowHoverMessage);
            RaisePropertyChanged(() => HoverText);
        }

        /// <summary>
        /// Schedules a download job for the selected class group and marks the loader busy. It does
        /// nothing when no group matches the current selection.
        /// </summary>
        private void DownloadData()
        {
            if (SelectedMultiSom == null)
            {
                return;
            }

            var job = new DownloadSpectralDataForClassGroup(_spectralFileRetriever, _boxId, SelectedMultiSom);
            // Ids are copied into locals so the completion callback reports the box, borehole and
            // project the job was started for, even if the fields change while it runs.
            var currentBoxId = _boxId;
            var currentBoreholeId = _boreholeId;
            var currentProjectId = _projectId;
            var scheduleAction = new ScheduleJobMessage(job, job1 =>
                new BoxDownloadJobCompleted(currentProjectId, currentBoreholeId, currentBoxId, job1)
            );

            // The started action is dispatched before the job is scheduled.
            Dispatch(new DownloadSpectralDataStarted(currentProjectId,currentBoreholeId, _boxId, SelectedMultiSom, job));
            Dispatch(scheduleAction);
            Loader.IsLoading = true;
        }

        /// <summary>
        /// Rebuilds the graph for the current SOM level and sensor when _reconfigure is set. It
        /// resets the ranges, chooses between downloading and configuring the library retriever,
        /// then refreshes or drops each pinned series. The flag is cleared only when nothing is
        /// loading and there is no error, so later Update calls try again after a download.
        /// </summary>
        private void ConfigureRetriever()
        {
            if (!_reconfigure)
            {
                return;
            }

            ResetData();

            // Returning here leaves _reconfigure set, so the work runs once both selections exist.
            if (SelectedSomLevel == null || SelectedSensor == null)
            {
                return;
            }

            var classGroup = SelectedMultiSom;

            // Reading IsFetching here requires a group that matches both selections.
            Loader.IsLoading = SelectedMultiSom.IsFetching;
            Loader.ErrorMessage = SelectedMultiSom.ErrorMessage;

            RaisePropertyChanged(() => ShowHoverMessage);

            // A download starts only when the group has no error and no fetch in progress, so this
            // method does not retry a failed group. The retriever is configured only when no
            // download is needed.
            if (ShouldDownloadDate(classGroup))
            {
                // If we've not attempted to update the file
                // and we've got an error message, we're out.
                
                if (classGroup.ErrorMessage == null && !classGroup.IsFetching)
                {
                    DownloadData();
                }
            }
            else
            {
                _libraryRetriever.Configure(_boxId, classGroup);
            }

            // Removals are gathered first because RemoveSelectedSeries removes from
            // _selectedSpectralData, which cannot change while this foreach enumerates it.
            var seriesToRemove = new List<HyperspectralSeries>();

            foreach (var selectedSpectralData in _selectedSpectralData)
            {
                // Each pinned point is queried again at its stored Position. A point that yields
                // data switches to the new data and sensor; one that yields nothing is removed and
                // its removal published.
                var data = _libraryRetriever.LibraryForPoint(selectedSpectralData.Position.X, selectedSpectralData.Position.Y);

                if (data != null)
                {
                    selectedSpectralData.ChangeTo(data.HyperspectralData, data.LibraryTitle, SelectedSensor.Sensor);
                    EnsureDataIsVisible(selectedSpectralData.HyperspectralData);
                }
                else
                {
                    seriesToRemove.Add(selectedSpectralData);
                }
            }

            foreach (var spectralSeries in seriesToRemove)
            {
                RemoveSelectedSeries(spectralSeries);
            }

            RaisePropertyChanged(() => HasResults);
            RaiseAllSpectralSeriesChanged();

            RaisePropertyChanged(() => ShowHoverMessage);

            if (!Loader.IsLoading && Loader.ErrorMessage == null)
            {
                _addFromLibraryAction.IsEnabled = true;
                _reconfigure = false;
            }
        }

        /// <summary>
        /// Returns true when the group was never downloaded. It also returns true when the group is
        /// downloaded, more than 60 minutes old and the device is online, so offline a downloaded
        /// group never needs a download here. It expects LastUpdated to hold a value whenever
        /// Downloaded is true.
        /// </summary>
        private bool ShouldDownloadDate(MultiSomClassGroupState selectedClassGroup)
        {
            bool needsDownload = false;

            if (!selectedClassGroup.Downloaded)
            {
                needsDownload = true;
            }
            else
            {
                DateTime lastUpdate = selectedClassGroup.LastUpdated.Value;
                // A group updated 90 minutes ago triggers a download only while online; one
                // updated 30 minutes ago does not.
                if (_connectivity.IsOnline && lastUpdate < DateTime.Now.AddMinutes(-60))
                {
                    needsDownload = true;
                }
            }

            return needsDownload;
        }

        /// <summary>
        /// Opens the range dialog prefilled with the visible window cast to int, so 412.7 to 2498.9
        /// becomes 412 to 2498. If the load does not return a SpecifyDepthViewModel, nothing is
        /// shown.
        /// </summary>
        private void SpecifyDepth()
        {
            if (!(_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SpecifyDepthViewModel), null, null),
                null) is SpecifyDepthViewModel vm))
            {
                return;
            }

            vm.RangeStart = (int)_visibleStartX;
            vm.RangeEnd = (int)_visibleEndX;

            MvxDialogHint dialogHint = new MvxDialogHint(vm);
            ChangePresentation(dialogHint);
        }

        /// <summary>
        /// Opens the library picker for the selected sensor, passing the sensor's integer value as
        /// the "sensor" bundle entry, along with a preview that copies the graph's limits, options
        /// and current series.
        /// </summary>
        private void AddFromLibrary()
        {
            if (SelectedSensor == null)
            {
                return;
            }

            var arg = new MvxBundle();
            arg.Data.Add("sensor", ((int)SelectedSensor.Sensor).ToString());

            if (!(_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(SelectFromLibraryViewModel), arg, null), null) is SelectFromLibraryViewModel vm))
            {
                return;
            }

            // Show the normlization
            Normalize = true;
            // Normalize is switched on first, so the series copied into the preview are already
            // normalized. The preview's collection is a snapshot of AllSpectralSeries at this
            // moment.
            var spectralGraphPreviewModel = new SpectralGraphPreviewViewModel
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

            vm.ForSpectralGraph = spectralGraphPreviewModel;
            MvxDialogHint dialogHint = new MvxDialogHint(vm);
            ChangePresentation(dialogHint);
        }

        /// <summary>
        /// Applies a specified wavelength range. The bounds are stored before the visible window is
        /// set because the VisibleStartX and VisibleEndX setters clamp to them, and
        /// _hasSpecifiedRange makes CreateSpectralSeries apply the same limit to later series.
        /// </summary>
        private void HandleRangeSpecified(RangeSpecifiedEvent obj)
        {
            _hasSpecifiedRange = true;
            _minWaveLength = obj.MinValue;
            _maxWaveLength = obj.MaxValue;
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;

            // Series already on the graph are limited in place.
            foreach (var series in AllSpectralSeries)
            {
                series.LimitRange(obj.MinValue, obj.MaxValue);
            }

            RaisePropertyChanged(() => WavelengthRangeLimit);
        }

        /// <summary>
        /// Adds a library mineral as its own series, titled with the mineral's Title, with a colour
        /// and a remove command that drops it from the library list and rescales the Y axis. The
        /// normalize check box is ticked to match.
        /// </summary>
        private void HandleLibraryMineralAdded(LibraryMineralSelectedMessage obj)
        {
            if (obj == null)
            {
                return;
            }

            ClassMeanLibrary pointData = new ClassMeanLibrary(obj.Mineral, obj.Mineral.Title);

            HyperspectralSeries newData = CreateSpectralSeries(pointData);

            // CreateSpectralSeries returns null when no sensor is selected, and the mineral is
            // then ignored.
            if (newData == null)
            {
                return;
            }

            _colorAllocator.AllocateColor(newData);

            newData.RemoveCommand = new MvxCommand(() =>
            {
                _addedLibraryData.Remove(newData);
                UpdateMaxAndMinYValues();
                RaiseAllSpectralSeriesChanged();
            });
            _addedLibraryData.Add(newData);

            _normalizeAction.IsChecked = true;
            UpdateMaxAndMinYValues();
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// Hover events are ignored while loading or after an error.
        /// </summary>
        private void OnCursorMoved(HoverOverBoxAtPoint cursorMoved)
        {
            if (Loader.IsLoading || Loader.HasError)
            {
                return;
            }

            ShowHoverSeriesAtPoint(cursorMoved.PercentageX, cursorMoved.PercentageY);
        }

        /// <summary>
        /// Pins the class-mean data at the clicked point. The series gets a colour, remembers the
        /// point for later queries and gets a remove command, and a SpectralPointPinnedEvent
        /// carrying it is published.
        /// </summary>
        private void OnPointSelected(PointSelectedOnBox selectedPoint)
        {
            if (SelectedSomLevel == null || SelectedSensor == null)
            {
                return;
            }

            var pointData = _libraryRetriever.LibraryForPoint(selectedPoint.X, selectedPoint.Y);

            if (pointData == null)
            {
                return;
            }

            var spectralSeries = CreateSpectralSeries(pointData);
            _colorAllocator.AllocateColor(spectralSeries);

            spectralSeries.Position = new Point(selectedPoint.X, selectedPoint.Y);

            spectralSeries.RemoveCommand = new MvxCommand(() =>
            {
                RemoveSelectedSeries(spectralSeries);
                RaiseAllSpectralSeriesChanged();
            });

            _selectedSpectralData.Add(spectralSeries);

            var pinMessage = new SpectralPointPinnedEvent(this, _boxId, selectedPoint.X, selectedPoint.Y, spectralSeries);
            _messenger.Publish(pinMessage);

            // The first series after a reset also sets the wavelength bounds and the visible
            // window.
            EnsureDataIsVisible(spectralSeries.HyperspectralData);
            RaisePropertyChanged(() => HasResults);
            RaiseAllSpectralSeriesChanged();
        }

        /// <summary>
        /// False both before the first Update and when the box has no non-null groups.
        /// </summary>
        public bool HasClassGroups => _multiSomClassGroups != null && _multiSomClassGroups.Count > 0;

        private IEnumerable<SomLevelDisplayModel> _somLevels;

        public IEnumerable<SomLevelDisplayModel> SomLevels
        {
            get => _somLevels;
            set
            {
                if (Equals(_somLevels, value))
                {
                    return;
                }

                _somLevels = value;
                RaisePropertyChanged(nameof(SomLevels));

                RaisePropertyChanged(() => SomLevels);
            }
        }

        private List<SensorDisplayModel> _sensors;

        public List<SensorDisplayModel> Sensors
        {
            get => _sensors;
            set
            {
                if (Equals(_sensors, value))
                {
                    return;
                }
                _sensors = value;
                RaisePropertyChanged(nameof(Sensors));

                RaisePropertyChanged(() => Sensors);
            }
        }

        /// <summary>
        /// Changing the SOM level rebuilds the sensor list from the groups at that level, sorted by
        /// GetHyperSpectralIndex. The current sensor is kept if still offered, otherwise the first
        /// is picked, and then the graph is reconfigured. _multiSomClassGroups must be set before a
        /// non-null level is assigned.
        /// </summary>
        public SomLevelDisplayModel SelectedSomLevel
        {
            get => _selectedSomLevel;
            set
            {
                if (_selectedSomLevel == value)
                {
                    return;
                }

                _reconfigure = false;
                _selectedSomLevel = value;

                RaisePropertyChanged(nameof(SelectedMultiSom));
                RaisePropertyChanged(nameof(SelectedSomLevel));
                
                if (value == null)
                {
                    Sensors = new List<SensorDisplayModel>();
                    SelectedSensor = null;
                }
                else
                {
                    Sensors = _multiSomClassGroups.Where(x => x.SomLevel == SelectedSomLevel.SomLevel)
                        .Select(x => x.Sensor)
                        .Distinct()
                        .OrderBy(x => x.GetHyperSpectralIndex())
                        .Select(x => new SensorDisplayModel(x))
                        .ToList();

                    // With sensor B selected, switching level keeps B if the new level also has B;
                    // otherwise the first sensor in index order is chosen.
                    if (SelectedSensor == null || Sensors.All(x => x.Sensor != SelectedSensor.Sensor))
                    {
                        SelectedSensor = Sensors.FirstOrDefault();
                    }
                }

                _reconfigure = true;

                ConfigureRetriever();                                                            
                RaisePropertyChanged(() => SelectedSomLevel);
            }
        }

        /// <summary>
        /// Every real change of sensor flags and runs ConfigureRetriever, which queries the pinned
        /// points again for the new sensor.
        /// </summary>
        public SensorDisplayModel SelectedSensor
        {
            get => _selectedSensor;
            set
            {
                if (_selectedSensor == value)
                {
                    return;
                }

                _selectedSensor = value;
                
                RaisePropertyChanged(nameof(SelectedMultiSom));
                RaisePropertyChanged(nameof(HoverText));
                RaisePropertyChanged(nameof(SelectedSensor));

                _reconfigure = true;

                ConfigureRetriever();
                
                RaisePropertyChanged(() => SelectedSensor);
                RaisePropertyChanged(() => HoverText);
            }
        }

        /// <summary>
        /// Removes a pinned series, frees its colour for reuse, publishes a
        /// SpectralPointRemovedEvent with its position and rescales the Y axis. Callers raise the
        /// AllSpectralSeries change themselves.
        /// </summary>
        private void RemoveSelectedSeries(HyperspectralSeries seriesToRemove)
        {
            _selectedSpectralData.Remove(seriesToRemove);
            _colorAllocator.ReleaseColor(seriesToRemove);

            var removeMessage = new SpectralPointRemovedEvent(this, _boxId, seriesToRemove.Position.X, seriesToRemove.Position.Y);
            _messenger.Publish(removeMessage);

            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Builds a new ReportRange from the full wavelength bounds on every read.
        /// </summary>
        public Reports.ReportRange WavelengthRangeLimit => new Reports.ReportRange { From = _minWaveLength, To = _maxWaveLength };

        private ReportRange _visibleRange;

        /// <summary>
        /// The getter reuses the cached range while its ends match the visible window and creates a
        /// new one when they differ. The setter writes the backing fields directly, so it skips the
        /// clamping, axis step and Y-limit updates of the VisibleStartX and VisibleEndX setters; a
        /// null value means the full wavelength bounds.
        /// </summary>
        public ReportRange VisibleRange
        {
            get
            {
                if (_visibleRange == null || !(_visibleRange.From == VisibleStartX && _visibleRange.To == VisibleEndX))
                {

                    _visibleRange = new ReportRange
                    {
                        From = VisibleStartX,
                        To = VisibleEndX
                    };
                }

                return _visibleRange;
            }
            set
            {
                if (Equals(_visibleRange, value))
                {
                    return;
                }
                _visibleStartX = value?.From ?? _minWaveLength;
                _visibleEndX = value?.To ?? _maxWaveLength;

                UpdateIsZoomed();

                RaisePropertyChanged(nameof(VisibleRange));
            }
        }

        /// <summary>
        /// Returns the graph to its unconfigured state: sentinel ranges, step 1, no panning, no
        /// specified range, no library series and no hover series. Pinned series are kept because
        /// ConfigureRetriever queries them again after calling this; Update clears them itself on a
        /// box switch.
        /// </summary>
        private void ResetData()
        {
            _addFromLibraryAction.IsEnabled = false;
            _mustSetRangeData = true;
            // The Y sentinels are int extremes while the wavelength ones are double extremes.
            // EnsureDataIsVisible replaces the wavelength ones with real bounds.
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
            HoverSeries = null;
        }

        private bool _hasSpecifiedRange;
        private bool _reconfigure;
        private bool _mustRedraw;
        private Action _actionsChanged;

        /// <summary>
        /// Builds a series for the selected sensor that already carries the current normalize, hull
        /// and range settings, so it matches the series on the graph. Returns null when no sensor
        /// is selected.
        /// </summary>
        private HyperspectralSeries CreateSpectralSeries(ClassMeanLibrary pointData)
        {
            if (SelectedSensor == null)
            {
                return null;
            }

            var spectralSeries = new HyperspectralSeries(pointData.HyperspectralData, pointData.NiceName, SelectedSensor.Sensor);

            if (this.Normalize)
            {
                spectralSeries.Normalize = true;
            }

            if (this.ApplyHull)
            {
                spectralSeries.ApplyHull = true;
            }

            if (_hasSpecifiedRange)
            {
                spectralSeries.LimitRange(_minWaveLength, _maxWaveLength);
            }

            return spectralSeries;
        }

        /// <summary>
        /// Shows the class-mean data under the cursor as the hover series. Nothing is rebuilt when
        /// the data's NiceName matches the current hover series, and the hover series is cleared
        /// when there is no data.
        /// </summary>
        private void ShowHoverSeriesAtPoint(double percentageX, double percentageY)
        {
            if (SelectedSomLevel == null || SelectedSensor == null)
            {
                return;
            }

            var pointData = _libraryRetriever.LibraryForPoint(percentageX, percentageY);

            if (pointData != null)
            {
                if (HoverSeries != null && pointData.NiceName == HoverSeries.NiceName)
                {
                    return;
                }

                HoverSeries = CreateSpectralSeries(pointData);

                if (HoverSeries == null)
                {
                    return;
                }

                HoverSeries.RemoveCommand = new MvxCommand(() => { HoverSeries = null; RaiseAllSpectralSeriesChanged(); });
            }
            else
            {
                HoverSeries = null;
            }
        }

        public Action ActionsChanged
        {
            get => _actionsChanged;
            set
            {
                if (Equals(_actionsChanged, value))
                {
                    return;
                }
                _actionsChanged = value;
                RaisePropertyChanged(nameof(ActionsChanged));
            }
        }

        public bool StaysOpen => true;

        /// <summary>
        /// Turning the hull on or off is applied to every series, and the Y axis is then rescaled
        /// because the plotted values change.
        /// </summary>
        public bool ApplyHull
        {
            get => _applyHull;
            set
            {
                if (_applyHull == value)
                {
                    return;
                }

                _applyHull = value;
                RaisePropertyChanged(nameof(ApplyHull));
                foreach (var series in AllSpectralSeries)
                {
                    series.ApplyHull = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => ApplyHull);

                RaiseAllSpectralSeriesChanged();
            }
        }

        public bool ShowReferenceGrid
        {
            // Reads false whenever no series is shown, even if the option is on.
            get => _showReferenceGrid && HasResults;
            set
            {
                if (_showReferenceGrid == value)
                {
                    return;
                }

                _showReferenceGrid = value;
                RaisePropertyChanged(nameof(ShowReferenceGrid));
                RaisePropertyChanged(() => ShowReferenceGrid);
            }
        }

        /// <summary>
        /// Like ApplyHull, the setting is pushed to all series and the Y axis is rescaled. New
        /// series inherit it through CreateSpectralSeries.
        /// </summary>
        public bool Normalize
        {
            get => _normalize;
            set
            {
                if (_normalize == value)
                {
                    return;
                }

                _normalize = value;
                RaisePropertyChanged(nameof(Normalize));
                foreach (var series in AllSpectralSeries)
                {
                    series.Normalize = value;
                }

                UpdateMaxAndMinYValues();
                RaisePropertyChanged(() => Normalize);
                RaiseAllSpectralSeriesChanged();
            }
        }

        /// <summary>
        /// Includes the hover series, so hovering alone counts as having results.
        /// </summary>
        public bool HasResults => AllSpectralSeries.Any();

        public double MinValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                RaisePropertyChanged(nameof(MinValue));
                RaisePropertyChanged(() => MinValue);
            }
        }

        public double MaxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                RaisePropertyChanged(nameof(MaxValue));
                RaisePropertyChanged(() => MaxValue);
            }
        }

        /// <summary>
        /// Sets the left edge of the visible window. While panning, the value is capped so the
        /// window keeps its captured width; with bounds 400 to 2500 and width 300, a requested 2300
        /// becomes 2200. It is then clamped to at least the lower bound, and the axis step, Y
        /// limits and zoom state follow.
        /// </summary>
        public double VisibleStartX
        {
            get => _visibleStartX;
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

                _visibleStartX = (value >= _minWaveLength) ? value : _minWaveLength;

                RaisePropertyChanged(nameof(VisibleRange));
                RaisePropertyChanged(nameof(IsZoomed));
                RaisePropertyChanged(nameof(VisibleStartX));
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();

                RaisePropertyChanged(() => VisibleStartX);
                RaisePropertyChanged(() => VisibleRange);
                UpdateIsZoomed();

                // Add Library is enabled from the requested value, so it stays off only while the
                // start is the double.MinValue reset sentinel.
                _addFromLibraryAction.IsEnabled = value > double.MinValue;
            }
        }

        /// <summary>
        /// Mirrors VisibleStartX. While panning, the value is raised to keep the width from the
        /// lower bound; with bounds 400 to 2500 and width 300, a requested 500 becomes 700. It is
        /// then clamped to at most the upper bound.
        /// </summary>
        public double VisibleEndX
        {
            get => _visibleEndX;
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

                _visibleEndX = (value <= _maxWaveLength) ? value : _maxWaveLength;

                RaisePropertyChanged(nameof(VisibleRange));
                RaisePropertyChanged(nameof(IsZoomed));
                RaisePropertyChanged(nameof(VisibleEndX));
                UpdateXAxisStepSize();
                UpdateMaxAndMinYValues();


                RaisePropertyChanged(() => VisibleEndX);
                RaisePropertyChanged(() => VisibleRange);
                UpdateIsZoomed();
            }
        }

        /// <summary>
        /// Copies IsZoomed into the zoom-to-extent action each time the visible window is set.
        /// </summary>
        private void UpdateIsZoomed()
        {
            RaisePropertyChanged(() => IsZoomed);
            _zoomFullExtentAction.IsEnabled = IsZoomed;
            
        }

        /// <summary>
        /// The width is captured from the current visible window on every toggle. The visible-edge
        /// setters keep this width while panning.
        /// </summary>
        public bool Panning
        {
            get => _panning;
            set
            {
                if (_panning == value)
                {
                    return;
                }

                _panning = value;
                RaisePropertyChanged(nameof(Panning));

                _zoomWidth = _visibleEndX - _visibleStartX;
            }
        }

        /// <summary>
        /// Zoomed means results exist and the window is narrower than the wavelength bounds on
        /// either side.
        /// </summary>
        public bool IsZoomed => HasResults && (VisibleStartX > _minWaveLength || VisibleEndX < _maxWaveLength);

        public LoaderViewModel Loader { get; }

        /// <summary>
        /// The hint shows only when nothing is plotted, nothing is loading and there is no error.
        /// </summary>
        public bool ShowHoverMessage => !HasResults && !Loader.IsLoading && !Loader.HasError;

        public string HoverText
        {
            get
            {
                if (SelectedSensor != null)
                {
                    return "Hover over the tray to view the spectral information";
                }

                return "Please select a sensor.";
            }
        }

        /// <summary>
        /// A new hover series is coloured gray and, if it is the first data since a reset, sets the
        /// wavelength bounds. The Y limits and series list are then refreshed, and null removes the
        /// hover series from the graph.
        /// </summary>
        public HyperspectralSeries HoverSeries
        {
            get => _hoverSeries;
            set
            {
                if (Equals(_hoverSeries, value))
                {
                    return;
                }

                _hoverSeries = value;
                RaisePropertyChanged(nameof(HoverSeries));
                _hoverSeries?.SetColor(124, 124, 124); // Set the gray for the arrow we move around the graph
                EnsureDataIsVisible(_hoverSeries?.HyperspectralData);

                RaisePropertyChanged(() => ShowHoverMessage);
                RaisePropertyChanged(() => HoverSeries);
                RaisePropertyChanged(() => HasResults);
                RaiseAllSpectralSeriesChanged();
            }
        }

        /// <summary>
        /// Sets the wavelength bounds and visible window from the first non-empty data after a
        /// reset, for example wavelengths 350 to 2500 give a window of 350 to 2500. The bounds are
        /// assigned before VisibleStartX and VisibleEndX because those setters clamp to them. The Y
        /// axis is rescaled every time, even for null data.
        /// </summary>
        private void EnsureDataIsVisible(HyperspectralData data)
        {
            if (data != null && _mustSetRangeData && data.Wavelengths.Any())
            {
                _minWaveLength = data.Wavelengths.Min();
                _maxWaveLength = data.Wavelengths.Max();
                RaisePropertyChanged(() => WavelengthRangeLimit);
                VisibleStartX = _minWaveLength;
                VisibleEndX = _maxWaveLength;
                UpdateXAxisStepSize();
                _mustSetRangeData = false;
            }
            UpdateMaxAndMinYValues();
        }

        /// <summary>
        /// Picks a tick step near a fifth of the visible width, rounded down to one leading digit:
        /// 400 to 2500 gives 420, exponent 2, factor 100 and a step of 400. When a fifth is below
        /// 10, the exponent is 0 or less and the step is its whole part with a minimum of 1, so a
        /// width of 30 gives 6 and a width of 3 gives 1.
        /// </summary>
        private void UpdateXAxisStepSize()
        {
            var tempStep = (VisibleEndX - VisibleStartX) / 5;

            var exponent = (int)Math.Log10(tempStep);

            if (exponent > 0)
            {
                int factor = (int)Math.Pow(10, exponent);
                XStep = ((int)(tempStep / factor)) * factor;
            }
            else
            {
                XStep = (tempStep > 1) ? (int)tempStep : 1;
            }
        }

        /// <summary>
        /// Scans the visible slice of each series for its lowest and highest reflectance and sets
        /// MinValue and MaxValue from them. The slice starts at IndexBeforeWaveLength of the
        /// visible start and ends before IndexAfterWaveLength of the visible end. Empty slices are
        /// skipped, and with no series the limits are left unchanged.
        /// </summary>
        private void UpdateMaxAndMinYValues()
        {
            var seriesList = AllSpectralSeries.ToList();

            if (seriesList.Count > 0)
            {
                double minValue = double.MaxValue;
                double maxValue = double.MinValue;
                foreach (var series in seriesList)
                {
                    int startIndex = series.HyperspectralData.IndexBeforeWaveLength(VisibleStartX);

                    if (series.HyperspectralData.Reflectance.Count() > startIndex)
                    {
                        var count = series.HyperspectralData.IndexAfterWaveLength(VisibleEndX) - startIndex;

                        if (count > 0)
                        {
                            var visibleReflectances = series.HyperspectralData.Reflectance.Skip(startIndex).Take(count).ToList();

                            if (visibleReflectances.Any())
                            {
                                double minReflectance = visibleReflectances.Min();
                                double maxReflectance = visibleReflectances.Max();

                                minValue = Math.Min(minValue, minReflectance);
                                maxValue = Math.Max(maxValue, maxReflectance);
                            }
                        }
                    }
                }

                // Example: visible reflectances from 0.2 to 0.6 give a margin of 0.02, so the axis
                // runs from 0.18 to 0.62. If no series had visible points, min and max are still
                // at their sentinels and the limits stay there.
                double margin = maxValue >= minValue ? (maxValue - minValue) * 0.05 : 0;
                MinValue = minValue - margin;
                MaxValue = maxValue + margin;
            }
        }

        /// <summary>
        /// Yields pinned series, then library series, then the hover series, lazily on every
        /// enumeration. The result reflects the lists at the moment of enumeration;
        /// UpdateMaxAndMinYValues and AddFromLibrary take copies.
        /// </summary>
        public IEnumerable<HyperspectralSeries> AllSpectralSeries
        {
            get
            {
                foreach (var spectralSeries in _selectedSpectralData)
                {
                    yield return spectralSeries;
                }

                foreach (var spectralSeries in _addedLibraryData)
                {
                    yield return spectralSeries;
                }

                if (HoverSeries != null)
                {
                    yield return _hoverSeries;
                }
            }
        }

        public bool IsTooltipEnabled
        {
            get => _isTooltipEnabled;
            private set
            {
                if (_isTooltipEnabled == value)
                {
                    return;
                }
                _isTooltipEnabled = value;
                RaisePropertyChanged(nameof(IsTooltipEnabled));
                RaisePropertyChanged(() => IsTooltipEnabled);
            }
        }

        /// <summary>
        /// Turns the tooltip off while raising the AllSpectralSeries change and back on afterwards,
        /// so views bound to IsTooltipEnabled see it switch off and on around each series refresh.
        /// </summary>
        private void RaiseAllSpectralSeriesChanged()
        {
            IsTooltipEnabled = false;
            RaisePropertyChanged(() => AllSpectralSeries);
            IsTooltipEnabled = true;
        }

        public double XStep
        {
            get => _xStep;
            set
            {
                if (_xStep == value)
                {
                    return;
                }
                _xStep = value;
                RaisePropertyChanged(nameof(XStep));
                RaisePropertyChanged(() => XStep);
            }
        }

        /// <summary>
        /// Resets the window to the wavelength bounds through the setters, which also update the
        /// axis step, the Y limits and the zoom action.
        /// </summary>
        public void ZoomToFullExtent()
        {
            VisibleStartX = _minWaveLength;
            VisibleEndX = _maxWaveLength;
        }
    }
}
