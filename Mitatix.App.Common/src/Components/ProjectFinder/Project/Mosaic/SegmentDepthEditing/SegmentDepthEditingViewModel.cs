/*
 * Drives the screen for editing segment depths along one borehole, whose state lives in a
 * Redux-style store of AppState. Update runs with each new state. Its first call runs
 * Initialization, which reads the project and borehole ids from the navigation state, builds one
 * child view model per box that has its depth defined, and starts the spatial group fetch. Later
 * calls copy upload progress, errors, messages, lock state, selection and spatial groups from the
 * store into bindable properties. The view model closes itself once the store stops reporting
 * depth segment editing. Width and height ratio together set the image size and image quality
 * pushed to every box.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing.ViewModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.CsvExporters;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.SpatialGroups;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
    /// <summary>
    /// A component bound to the AppState store. Its lifecycle is Initialization on the first Update
    /// and Dispose when closing; Dispose clears the initialized flag, so a later Update would build
    /// everything again.
    /// </summary>
    public class SegmentDepthEditingViewModel : MvxComponent<AppState>, IDisposable
    {
        #region "Fields"

        /// <summary>
        /// Both ids stay null until the first Update runs Initialization, which copies them from
        /// the navigation state.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private string _boreholeName;
        public string BoreholeName
        {
            get => _boreholeName;
            set
            {
                if (String.Equals(_boreholeName, value, System.StringComparison.Ordinal))
                    return;

                _boreholeName = value;
                RaisePropertyChanged(() => BoreholeName);
            }
        }
        /// <summary>
        /// Replaced as a whole in Initialization rather than filled item by item, so the setter's
        /// HasResults notification fires once for the full set.
        /// </summary>
        private MvxObservableCollection<SegmentDeptEditingBoxContainerViewModel> _boxes =
            new MvxObservableCollection<SegmentDeptEditingBoxContainerViewModel>();
        public MvxObservableCollection<SegmentDeptEditingBoxContainerViewModel> Boxes
        {
            get => _boxes;
            set
            {
                if (Equals(_boxes, value))
                    return;

                _boxes = value;
                RaisePropertyChanged(() => HasResults);
                RaisePropertyChanged(() => Boxes);
            }
        }
        private DepthPointEditing.SpatialGroupDisplayModel _selectedSpatialGroup;
        /// <summary>
        /// Compared by reference, so assigning an equal but different display model still counts as
        /// a change. Each change pushes the group's sensors to every box through
        /// UpdateSensorFilter.
        /// </summary>
        public DepthPointEditing.SpatialGroupDisplayModel SelectedSpatialGroup
        {
            get { return _selectedSpatialGroup; }
            set
            {
                if (_selectedSpatialGroup == value)
                    return;
                _selectedSpatialGroup = value;
                RaisePropertyChanged(() => SelectedSpatialGroup);
                RaisePropertyChanged(() => SelectedSpatialGroup);
                UpdateSensorFilter();
            }
        }
        /// <summary>
        /// The Base entry is always added first by RebuildSpatialGroups, so this is true only when
        /// at least one override group matched a sensor that has segments.
        /// </summary>
        public bool HasMultipleSpatialGroups => SpatialGroups.Count > 1;
        public ObservableCollection<DepthPointEditing.SpatialGroupDisplayModel> SpatialGroups { get; } = new ObservableCollection<DepthPointEditing.SpatialGroupDisplayModel>();
        /// <summary>
        /// The last box reported through SelectedBoxChanged. It is compared by reference so the
        /// event is not raised again for the same box.
        /// </summary>
        private SegmentDeptEditingBoxContainerViewModel _selectedBoxDisplayModel;

        public event EventHandler<SegmentDeptEditingBoxContainerViewModel> SelectedBoxChanged;
        public event EventHandler<bool> IsMeasuringChanged;
        #endregion "Fields"

        #region "Commands"

        /// <summary>
        /// Each command getter builds a new MvxCommand on every read, so a notification for a
        /// command property makes the binding fetch a fresh instance.
        /// </summary>
        public System.Windows.Input.ICommand BackCommand =>
            new MvxCommand(CompleteSegmentDepthEditing);

        public System.Windows.Input.ICommand BackWithPromptCommand =>
            new MvxCommand(RequestCompleteSegmentDepthEditing);

        public System.Windows.Input.ICommand CancelBackCommand =>
            new MvxCommand(CancelCompleteSegmentDepthEditing);

        public System.Windows.Input.ICommand ExportCommand =>
            new MvxCommand(ExportSegments);

        public System.Windows.Input.ICommand CloseErrorCommand =>
            new MvxCommand(ClearErrorMessage);

        public LoaderViewModel Loader { get; }
        public LoaderViewModel SpatialGroupsLoader { get; }
        private ModifySegmentsViewModel _modifySegmentsViewModel;

        public System.Windows.Input.ICommand MeasureCommand =>
            new MvxCommand(ToggleMeasuring);

        public System.Windows.Input.ICommand ReloadSegmentsCommand =>
            new MvxCommand(ReloadSegmentsCommandHandler);

        private void CompleteSegmentDepthEditing()
        {
            // Dispatching is what leaves the screen: the store changes the navigation state, and
            // the next Update sees that editing has stopped and closes this view model.
            Dispatch(new CompleteSegmentDepthEditing());
            ShowHaveUnsavedChanges = false;
        }

        /// <summary>
        /// With no unsaved segments the screen closes at once; otherwise the unsaved-changes prompt
        /// is shown, and it leads to BackCommand or CancelBackCommand.
        /// </summary>
        private void RequestCompleteSegmentDepthEditing()
        {
            if (!HasUnsavedSegments)
            {
                CompleteSegmentDepthEditing();
                return;
            }

            ShowHaveUnsavedChanges = true;
        }

        private void CancelCompleteSegmentDepthEditing()
        {
            ShowHaveUnsavedChanges = false;
        }

        /// <summary>
        /// The export runs on a thread-pool thread so the UI stays responsive. An exception from
        /// Export is caught here and shown as the borehole exception message.
        /// </summary>
        async void ExportSegments()
        {
            try
            {
                await Task.Run(() => { _segmentExporter.Export(); });
            }
            catch (Exception ex)
            {
                // The next Update replaces this text with the store's BoreholeException message
                // (or null), through UpdateBoreholeMessages.
                BoreholeExceptionMessage = ex.Message;
            }
        }

        private void ClearErrorMessage()
        {
            // Sends the ids of the borehole being edited, so only that borehole's segment
            // exception is cleared in the store.
            Dispatch(new ClearBoreholeSegmentsException(_projectId, _boreholeId));
        }

        private void ToggleMeasuring()
        {
            IsMeasuring = !IsMeasuring;
        }

        private void ReloadSegmentsCommandHandler()
        {
            // Loader was built with LoadSegmentData as its load action in the constructor.
            Loader.Start();
        }

        private void SpatialGroupsLoadHandler()
        {
            // The ids are only set by Initialization, so a start before the first Update
            // dispatches nothing.
            if (_projectId == null || _boreholeId == null)
            {
                return;
            }
            // The spatial group store is resolved from the MvvmCross container on each call and
            // travels inside the action.
            Dispatch(new FetchSpatialGroupsAction(_projectId, _boreholeId, Mvx.Resolve<ISpatialGroupStore>()));
        }

        private void UpdateSensorFilter()
        {
            // A null list is what the Base group carries, so selecting Base gives every box a null
            // filter.
            var selectedSensors = _selectedSpatialGroup?.Sensors;
            foreach (var box in Boxes)
                box.FilterSensors = selectedSensors;
        }

        private void RebuildSpatialGroups(AppState state)
        {
            // With no borehole state the current groups and selection are kept as they are.
            var boreholeState = AppStateSelectors.GetBoreholeState(state, _boreholeId);
            if (boreholeState == null)
                return;

            var spatialGroups = boreholeState.OverrideSpatialGroups.Object;
            var boreholeSegments = state.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);

            // Gathers every sensor used by any editable segment of any box. Only groups sharing at
            // least one of these sensors are offered.
            var sensorsWithSegments = new HashSet<Sensor>();

            if (boreholeSegments?.Boxes != null)
            {
                foreach (var box in boreholeSegments.Boxes.Values)
                {
                    var segments = box?.EditableSegments?.Object;
                    if (segments == null) continue;

                    foreach (var segment in segments)
                    {
                        if (segment.Sensors == null) continue;

                        foreach (var sensor in segment.Sensors)
                            sensorsWithSegments.Add(sensor);
                    }
                }
            }

            SpatialGroups.Clear();
            // Base is always the first entry and has no sensor list.
            SpatialGroups.Add(new DepthPointEditing.SpatialGroupDisplayModel { Name = "Base", IsBaseGroup = true, Sensors = null });

            if (spatialGroups != null)
            {
                // Groups are listed in ascending Order. For example, with groups A (Order 2) and B
                // (Order 1) that both have segment sensors, the list becomes Base, B, A.
                foreach (var group in spatialGroups.OrderBy(x => x.Order))
                {
                    if (group.Sensors != null && group.Sensors.Any(s => sensorsWithSegments.Contains(s)))
                    {
                        SpatialGroups.Add(new DepthPointEditing.SpatialGroupDisplayModel { Name = group.Name, Sensors = group.Sensors });

                    }
                }
            }

            // Assigning the field skips the setter, so the notification and UpdateSensorFilter are
            // called by hand. A rebuild always brings the selection back to Base.
            _selectedSpatialGroup = SpatialGroups.FirstOrDefault();
            RaisePropertyChanged(() => SelectedSpatialGroup);
            RaisePropertyChanged(() => HasMultipleSpatialGroups);

            UpdateSensorFilter();
        }
        private bool _initialized = false;
        private BoreholeState _boreholeState;
        private bool _disposed;

        /// <summary>
        /// Runs its body once, until Dispose clears _initialized. The ids must be set here before
        /// Update reads _boreholeId.
        /// </summary>
        private void Initialization(AppState appState)
        {
            if (_initialized)
                return;

            _initialized = true;

            var state = appState.SegmentDepthEditingState;

            // This borehole state is kept and read again by Update for the spatial group status
            // checks.
            _boreholeState = AppStateSelectors.GetBoreholeState(appState, appState.NavigationState.BoreholeId);
            BoreholeName = _boreholeState.Name;

            // Initialized id's
            _projectId = appState.NavigationState.ProjectId;
            _boreholeId = appState.NavigationState.BoreholeId;

            RaisePropertyChanged(() => BoreholeName);
            // Initialize boxes
            var boxes = _boreholeState.Boxes.Values.ToList();
            var createdBoxMosaicViews = new MvxObservableCollection<SegmentDeptEditingBoxContainerViewModel>();
            BoxState previousBox = null;


            // Boxes without a defined depth get no view model. Boxes are taken in the order the
            // dictionary's Values give them.
            foreach(var box in boxes.Where(x=>x.DepthDefined))
            {
                var boxId = box._id;
                // True for the first box or when this box does not meet the previous one. For
                // example, a previous end of 12.50 and a start of 12.50 gives false, while a start
                // of 13.00 gives true. Math.Abs makes overlaps count as well, and a null depth
                // gives 0 and so false. The value is sent to the box as showStartDepth.
                var sequentialVisualColumn = previousBox == null || Math.Abs((box.BoxStart - previousBox.BoxEnd) ?? 0) > 0.01;
                var viewModel =
                 _viewModelLoader.LoadViewModel(new MvxViewModelRequest<SegmentDeptEditingBoxContainerViewModel>(
                     new MvxBundle(new Dictionary<string, string>()
                     {
                     {"projectId", _projectId },
                     {"boreholeId", _boreholeId },
                     {"boxId", boxId },
                     {"showStartDepth", sequentialVisualColumn.ToString() },
                     }), null), null) as SegmentDeptEditingBoxContainerViewModel;
                viewModel.AspectRatio = box.AspectRatio ;
                // Uses whatever quality the Width setter has already chosen. If Width was never
                // set, this is the enum's default value.
                viewModel.SetQuality(_displayQuality);


                createdBoxMosaicViews.Add(viewModel);
                previousBox = box;

                // Registered as a child of this component, as ModifySegmentsViewModel is below.
                AddChild(viewModel);
            }

            Boxes = createdBoxMosaicViews;

            RaisePropertyChanged(() => HasResults);

            // Delay setting the Width until the view model has been fully initialized.
            if(_heightRatio != _boreholeState.HeightRatio)
            {
                // UpdateDisplayHeight stores the ratio even when Width is still 0, so a later
                // Width assignment can apply it.
                UpdateDisplayHeight(_boreholeState.HeightRatio);
            }
            Width = _width;

            // Loaded through the MvvmCross loader with no bundle, then registered as a child.
            // Dispose removes and disposes it.
            ModifySegmentsViewModel = (ModifySegmentsViewModel)_viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(ModifySegmentsViewModel)), null);
            AddChild(ModifySegmentsViewModel);
            RaisePropertyChanged(() => ModifySegmentsViewModel);

            // Starts the spatial group loader, whose handler dispatches the fetch now that the ids
            // are known.
            SpatialGroupsLoader.Start();

            // Allows Dispose to run again after a re-initialization.
            _disposed = false;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing. Clearing _initialized lets the next
        /// Update rebuild the boxes and the child view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                var modifySegmentsViewModel = ModifySegmentsViewModel;
                if (modifySegmentsViewModel != null)
                {
                    RemoveChild(modifySegmentsViewModel);
                    modifySegmentsViewModel.Dispose();
                    this.ModifySegmentsViewModel = null;
                }
            }

            _initialized = false;
            _disposed = true;
        }

        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly ISegmentExporter _segmentExporter;
        private IStore<AppState> _store;
        private double _averageImagePixelHeight;
        private double? _measuredDistance;
        private double _mmPerPixel = 1.0;
        private double _mmPerPixelSD = 1.0;

        /// <summary>
        /// Creates the two loaders here; they only receive their ids later, in Initialization.
        /// </summary>
        public SegmentDepthEditingViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, ISegmentExporter segmentExporter) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _segmentExporter = segmentExporter;
            _store = store;

            Loader = new LoaderViewModel(LoadSegmentData)
            {
                LoadingMessage = "Loading segment data...",
            };
            SpatialGroupsLoader = new LoaderViewModel(SpatialGroupsLoadHandler);
        }

        /// <summary>
        /// Puts the loader into its busy state, dispatches the segment fetch for this borehole, and
        /// clears both popup messages. Update then keeps Loader in step with the store's Segments
        /// fetch state.
        /// </summary>
        private void LoadSegmentData()
        {
            Loader.IsLoading = true;
            Loader.ErrorMessage = null;
            Loader.CanRetry = false;

            Loader.LoadingMessage = "Loading segments...";
            Loader.ShowSpinner = true;
            Dispatch(
                Project.Actions.ActionCreator.FetchBoreholeSegments(_projectId, _boreholeId)
                );
            BoreholeMessage = null;
            BoreholeExceptionMessage = null;
        }

        protected override void Update(AppState appState)
        {
            // Checked before Initialization, so a state that is not in depth segment editing never
            // builds the boxes.
            if (IsNoLongerEditing(appState)) { CloseViewModel(); return; }

            Initialization(appState);

            var boreholeId = _boreholeId;
            // An empty id (borehole missing from the navigation state) closes the screen instead
            // of looking up segment state.
            if (string.IsNullOrEmpty(boreholeId)) { CloseViewModel(); return; }

            var borehole = appState.SegmentDepthEditingState.GetBoreholeSegmentState(boreholeId);
            var boreholeProjectState = AppStateSelectors.GetBorehole(appState, _projectId, boreholeId);
            if (borehole == null) { CloseViewModel(); return; }

            UpdateUploadingStatus(borehole);
            UpdateErrorMessages(borehole);
            UpdateBoreholeMessages(borehole);
            // IsDisplayingPopup depends on the messages set just above, so it is raised after
            // them.
            RaisePropertyChanged(() => IsDisplayingPopup);

            // Selection, measuring scale and unsaved-changes status are recomputed only when
            // DidChange reports a new LastUpdated value for the selected segments.
            if (DidChange(borehole.SelectedSegments.LastUpdated("SegmentDepthEditingViewModel.SelectedSegmentsLastUpdated")))
            {
                UpdateSelectedBox(borehole);
                UpdateBoreholeDetails(borehole);
                UpdateUnsavedChanges(appState);
            }
            
            // The lock state and the segment download state are refreshed on every Update, without
            // any change check.
            UpdateBoreholeLockState(appState.SegmentDepthEditingState);
            UpdateBoreholeSegmentDownloadState(boreholeProjectState);
            
            // Status and data of the override spatial groups are checked apart, so the loader's
            // spinner or error can change without rebuilding the group list.
            if (DidChange(_boreholeState.OverrideSpatialGroups.LastStatusChange("SegmentDepthEditingViewModel.OverrideSpatialGroups - Status")))
            {
                SpatialGroupsLoader.IsLoading = _boreholeState.OverrideSpatialGroups.IsFetching();
                SpatialGroupsLoader.ErrorMessage = _boreholeState.OverrideSpatialGroups.ExceptionMessage();
            }

            if (DidChange(_boreholeState.OverrideSpatialGroups.LastUpdated("SegmentDepthEditingViewModel.OverrideSpatialGroups")))
            {
                RebuildSpatialGroups(appState);
            }
            
        }

        /// <summary>
        /// Mirrors the store's segment fetch into Loader, replacing whatever LoadSegmentData set by
        /// hand.
        /// </summary>
        private void UpdateBoreholeSegmentDownloadState(BoreholeState boreholeState)
        {
            Loader.IsLoading = boreholeState.Segments.IsFetching;
            Loader.ErrorMessage = boreholeState.Segments.ErrorMessage;
        }

        private void UpdateBoreholeLockState(SegmentDepthEditingState state)
        {
            var boreholeSegmentState = state.GetBoreholeSegmentState(_boreholeId);
            IsBoreholeUnlocked = boreholeSegmentState.BoreholeLock.IsUnlocked();
        }

        /// <summary>
        /// Any editing mode other than DepthSegmentEditing, including none, counts as no longer
        /// editing.
        /// </summary>
        private bool IsNoLongerEditing(AppState appState)
        {
            return
                appState.NavigationState.CurrentlyEditing != NavigationState.EditingState.DepthSegmentEditing;
        }

        /// <summary>
        /// Disposes first so the child view model is removed and disposed before the view model is
        /// closed.
        /// </summary>
        private void CloseViewModel()
        {
            Dispose();
            Close(this);
        }




        /// <summary>
        /// True while any of the five popups has content. Every setter for those five raises this
        /// property.
        /// </summary>
        public bool IsDisplayingPopup
        {
            get
            {
                return
                    UploadingBoxSegmentsMessages != null ||
                    ErrorUploadingBoxSegmentsMessages != null ||
                    ShowHaveUnsavedChanges ||
                    BoreholeMessage != null ||
                    BoreholeExceptionMessage != null;
            }
        }

        bool _isMeasuring;
        public bool IsMeasuring
        {
            get { return _isMeasuring; }
            set
            {
                if (_isMeasuring == value)
                    return;
                _isMeasuring = value;
                // Raises MeasureCommand as well, so the binding fetches a new command and can show
                // the toggled state.
                RaisePropertyChanged(() => MeasureCommand);
                RaisePropertyChanged(() => IsMeasuring);
                // The new value is passed to IsMeasuringChanged subscribers.
                IsMeasuringChanged(this, _isMeasuring);
            }
        }

        private bool _isBoreholeUnlocked;
        public bool IsBoreholeUnlocked
        {
            get { return _isBoreholeUnlocked; }
            set
            {
                if (_isBoreholeUnlocked == value)
                    return;

                _isBoreholeUnlocked = value;
                RaisePropertyChanged(() => IsBoreholeUnlocked);
                RaisePropertyChanged(() => IsBoreholeUnlocked);
            }
        }

        MvxObservableCollection<string> _uploadingBoxSegmentsMessages;
        public MvxObservableCollection<string> UploadingBoxSegmentsMessages
        {
            get { return _uploadingBoxSegmentsMessages; }
            set
            {
                if (Equals(_uploadingBoxSegmentsMessages, value))
                    return;
                _uploadingBoxSegmentsMessages = value;
                RaisePropertyChanged(() => IsDisplayingPopup);
                RaisePropertyChanged(() => UploadingBoxSegmentsMessages);
            }
        }

        MvxObservableCollection<string> _errorUploadingBoxSegmentsMessages;
        public MvxObservableCollection<string> ErrorUploadingBoxSegmentsMessages
        {
            get { return _errorUploadingBoxSegmentsMessages; }
            set
            {
                if (Equals(_errorUploadingBoxSegmentsMessages, value))
                    return;
                _errorUploadingBoxSegmentsMessages = value;
                RaisePropertyChanged(() => IsDisplayingPopup);
                RaisePropertyChanged(() => ErrorUploadingBoxSegmentsMessages);
            }
        }

        string _boreholeMessage;
        public string BoreholeMessage
        {
            get { return _boreholeMessage; }
            internal set
            {
                if (String.Equals(_boreholeMessage, value, StringComparison.Ordinal))
                    return;
                _boreholeMessage = value;
                RaisePropertyChanged(() => IsDisplayingPopup);
                RaisePropertyChanged(() => BoreholeMessage);
            }
        }

        string _boreholeExceptionMessage;
        public string BoreholeExceptionMessage
        {
            get { return _boreholeExceptionMessage; }
            internal set
            {
                if (String.Equals(_boreholeExceptionMessage, value, StringComparison.Ordinal))
                    return;
                _boreholeExceptionMessage = value;
                RaisePropertyChanged(() => IsDisplayingPopup);
                RaisePropertyChanged(() => BoreholeExceptionMessage);
            }
        }

        bool _showhaveUnsavedChanges;
        public bool ShowHaveUnsavedChanges
        {
            get { return _showhaveUnsavedChanges; }
            set
            {
                if (_showhaveUnsavedChanges == value)
                    return;
                _showhaveUnsavedChanges = value;
                RaisePropertyChanged(() => IsDisplayingPopup);
                RaisePropertyChanged(() => ShowHaveUnsavedChanges);
            }
        }

        bool _hasUnsavedSegments;
        public bool HasUnsavedSegments
        {
            get { return _hasUnsavedSegments; }
            set
            {
                if (_hasUnsavedSegments == value)
                    return;
                _hasUnsavedSegments = value;
                // Raises BackWithPromptCommand so the binding fetches the command again after the
                // unsaved state changes.
                RaisePropertyChanged(() => BackWithPromptCommand);
                RaisePropertyChanged(() => HasUnsavedSegments);
            }
        }

        public ModifySegmentsViewModel ModifySegmentsViewModel
        {
            get
            {
                return _modifySegmentsViewModel;
            }
            set
            {
                if (Equals(_modifySegmentsViewModel, value))
                    return;

                _modifySegmentsViewModel = value;
                RaisePropertyChanged(() => ModifySegmentsViewModel);
            }
        }

        private void UpdateUploadingStatus(BoreholeSegmentState borehole)
        {
            var boxes = GetUploadingMessages(borehole);
            // Set to null when nothing is uploading, so the upload popup closes and
            // IsDisplayingPopup can become false.
            UploadingBoxSegmentsMessages = boxes.Count > 0 ? new MvxObservableCollection<string>(boxes) : null;
            RaisePropertyChanged(() => UploadingBoxSegmentsMessages);
        }

        private void UpdateErrorMessages(BoreholeSegmentState borehole)
        {
            var errors = GetErrorMessages(borehole);
            ErrorUploadingBoxSegmentsMessages = errors.Count > 0 ? new MvxObservableCollection<string>(errors) : null;
            RaisePropertyChanged(() => ErrorUploadingBoxSegmentsMessages);
        }

        private List<string> GetUploadingMessages(BoreholeSegmentState borehole)
        {
            if (borehole.Boxes == null)
            {
                return new List<string>();
            }

            Dictionary<string, BoxSegmentState> boxesDict;

            // If the copy throws, the method returns an empty list and no upload messages show for
            // this update.
            try
            {
                // Clone the boxes dictionary to avoid concurrency exceptions
                boxesDict = new Dictionary<string, BoxSegmentState>(borehole.Boxes);
            }
            catch (Exception)
            {
                return new List<string>();
            }

            // Only boxes whose editable segments are saving give a message, one per box, such as
            // "Uploading B3" for a box named B3.
            return boxesDict.Values
                .Where(x => x != null && x.EditableSegments.IsSaving())
                .Select(x => $"Uploading {x.Name}")
                .ToList();
        }


        private List<string> GetErrorMessages(BoreholeSegmentState borehole)
        {
            if (borehole.Boxes == null)
            {
                // Handle the case where borehole.Boxes is null
                return new List<string>();
            }

            Dictionary<string, BoxSegmentState> boxesDict;

            try
            {
                // Clone the boxes dictionary to avoid concurrency exceptions
                boxesDict = new Dictionary<string, BoxSegmentState>(borehole.Boxes);
            }
            catch (Exception)
            {
                // Handle any exceptions that may occur during the cloning process
                return new List<string>();
            }

            // One line per failed box, such as "B3: Timeout" for box B3 whose save exception
            // message is Timeout.
            return boxesDict.Values
                .Where(x => x != null && x.EditableSegments.Exception != null)
                .Select(x => $"{x.Name}: {x.EditableSegments.Exception.Message}")
                .ToList();
        }

        private void UpdateUnsavedChanges(AppState appState)
        {
            var unsavedBoxes = appState.GetUnsavedBoxes(_boreholeId);
            // True when the store reports any unsaved box for this borehole. This is what makes
            // BackWithPromptCommand show the prompt.
            HasUnsavedSegments = unsavedBoxes.Any();
        }

        private void UpdateBoreholeMessages(BoreholeSegmentState state)
        {
            BoreholeMessage = state.BoreholeMessage;
            BoreholeExceptionMessage = state.BoreholeException?.Message;
        }

        private void UpdateSelectedBox(BoreholeSegmentState state)
        {
            if (state.SelectedSegments == null || state.SelectedSegments.Object.Count == 0)
                return;

            // A new box is chosen only when every selected segment lies in one box; a selection
            // spread over several boxes keeps the previous box.
            if (state.SelectedSegments.Object.All(x => x.BoxId == state.SelectedSegments.Object[0].BoxId))
            {
                var selectedSegment = state.SelectedSegments.Object[0];
                // Can be null when the segment's box has no view model, for example a box without
                // a defined depth. Null is then passed to SelectedBoxChanged.
                var box = Boxes.FirstOrDefault(x => x.Id == selectedSegment.BoxId);

                if (_selectedBoxDisplayModel != box)
                {
                    _selectedBoxDisplayModel = box;
                    SelectedBoxChanged?.Invoke(this, _selectedBoxDisplayModel);
                }
            }
        }

        private void UpdateSelectedBoxChanged(BoreholeSegmentState state)
        {
            if (state.SelectedSegments.Object.Count > 0 && state.SelectedSegments.Object.All(x => x.BoxId == state.SelectedSegments.Object[0].BoxId))
            {
                var selectedSegment = state.SelectedSegments.Object[0];
                var box = Boxes.FirstOrDefault(x => x.Id == selectedSegment.BoxId);

                if (_selectedBoxDisplayModel != box)
                {
                    _selectedBoxDisplayModel = box;
                    SelectedBoxChanged(this, _selectedBoxDisplayModel);
                }
            }
        }

        /// <summary>
        /// Takes the average and standard deviation of segment pixel size and the average box
        /// height from the segment state. These feed the three measured-distance strings.
        /// </summary>
        private void UpdateBoreholeDetails(BoreholeSegmentState state)
        {
            _mmPerPixel = state.GetAverageSegmentPixelSize();
            _averageImagePixelHeight = state.GetAverageBoxHeight();
            _mmPerPixelSD = state.GetStandardDeviationSegmentPixelSize();
            RaisePropertyChanged(() => MeasureDistance);
            RaisePropertyChanged(() => MeasureDistanceLow);
            RaisePropertyChanged(() => MeasureDistanceHigh);
        }

        /// <summary>
        /// Called with the distance measured in the view; null clears the three strings.
        /// </summary>
        public void UpdateMeasureDistance(double? measuredDistance)
        {
            _measuredDistance = measuredDistance;
            RaisePropertyChanged(() => MeasureDistance);
            RaisePropertyChanged(() => MeasureDistanceLow);
            RaisePropertyChanged(() => MeasureDistanceHigh);
        }


        /// <summary>
        /// The low and high values use the average pixel size minus and plus its standard
        /// deviation. For example, a measured distance of 0.5, an average height of 2000, a size of
        /// 0.1 and a deviation of 0.02 give 0.08, 0.1 and 0.12 after division by 1000 and rounding
        /// to 3 decimals.
        /// </summary>
        public string MeasureDistanceLow => !_measuredDistance.HasValue ? "" : Math.Round(_measuredDistance.Value * _averageImagePixelHeight * (_mmPerPixel - _mmPerPixelSD) / 1000, 3).ToString();
        public string MeasureDistance => !_measuredDistance.HasValue ? "" : Math.Round(_measuredDistance.Value * _averageImagePixelHeight * _mmPerPixel / 1000, 3).ToString();
        public string MeasureDistanceHigh => !_measuredDistance.HasValue ? "" : Math.Round(_measuredDistance.Value * _averageImagePixelHeight * (_mmPerPixel + _mmPerPixelSD) / 1000, 3).ToString();


        /// <summary>
        /// Boxes is never null here, since the field starts as an empty collection.
        /// </summary>
        public bool HasResults => Boxes.Any();

        double _lastMouseY;
        public double LastMouseY
        {
            get
            {
                return _lastMouseY;
            }
            set
            {
                if (_lastMouseY == value)
                    return;

                _lastMouseY = value;
                RaisePropertyChanged(() => LastMouseY);
            }
        }

        double _width;
        double ImageWidth
        {
            get
            {
                return _imageWidth;
            }
            set
            {
                if (_imageWidth == value)
                    return;

                _imageWidth = value;
                RaisePropertyChanged(() => ImageWidth);
            }
        }

        double _displayHeight;
        public double DisplayHeight
        {
            get
            {
                return _displayHeight;
            }
            private set
            {
                if (_displayHeight == value)
                    return;

                _displayHeight = value;
                RaisePropertyChanged(() => DisplayHeight);
            }
        }

        public double Width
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

                // The image is 8 narrower than the component. For example, a Width of 500 gives an
                // ImageWidth of 492 and so Medium quality. Boxes are told only when the quality
                // band changes, and the height is then recomputed from the stored ratio.
                ImageWidth = _width - 8;
                var quality = ImageQualityForWidth(ImageWidth);
                if (quality != _displayQuality)
                {
                    _displayQuality = quality;

                    foreach (var box in Boxes)
                    {
                        box.SetQuality(_displayQuality);
                    }
                }

                UpdateDisplayHeight(_heightRatio);
            }
        }

        DisplayQuality _displayQuality;
        private double _imageWidth;

        /// <summary>
        /// Bands are inclusive at their top: 200 is Low, 201 to 600 is Medium, above 600 is High.
        /// </summary>
        private DisplayQuality ImageQualityForWidth(double width)
        {
            if (width <= 200)
            {
                return DisplayQuality.Low;
            }
            else if (width <= 600)
            {
                return DisplayQuality.Medium;
            }
            else
            {
                return DisplayQuality.High;
            }
        }

        double _heightRatio;

        private void UpdateDisplayHeight(double heightRatio)
        {
            _heightRatio = heightRatio;
            // The ratio is stored before this check, so a height ratio set before any Width is
            // used once Width is assigned.
            if (Width <= 0)
                return;

            // For example, an ImageWidth of 400 and a ratio of 2.5 give a DisplayHeight of 1000.
            // Boxes are resized only when that height actually changes.
            var imageHeight = ImageWidth * _heightRatio;
            if (imageHeight != DisplayHeight)
            {
                DisplayHeight = imageHeight;

                foreach (var box in Boxes)
                {
                    box.UpdateHeightForWidth(ImageWidth);
                }

                RaisePropertyChanged(() => DisplayHeight);

            }
        }
    }
    #endregion "Commands"
}
