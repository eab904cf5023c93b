/*
 * Presents a borehole's trays (boxes) for box or core mask editing, driven by a store of AppState
 * that is passed to the Update override. Update closes the component once navigation leaves mask
 * editing, runs a one-time Initialize that builds the side panel, the QAQC loader, the tray list
 * and the title, and then uses keyed DidChange checks to decide which parts to refresh: the tray
 * list, layer titles and heights, lock messages, or QAQC loader and override messages. The Width
 * setter chooses an image quality band and recomputes display heights. Boxes, _layerMap with
 * SensorTitles, _displayQuality and _heightRatio are shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Quality;
using Mitatix.App.Common.Components.Masking.Image;
using Mitatix.App.Common.Components.Masking.MaskingSidePanel;
using Mitatix.App.Common.Components.Masking.QualityAssurance;
using Mitatix.App.Common.Components.Masking.QualityAssurance.Actions;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.Messages;
using Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing.TrayMaskEditor;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Caching;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Masking.TrayMasking.TrayMaskEditing
{
    #pragma warning disable 612,618
    public partial class TrayMaskEditingSelectorViewModel : MvxComponent<AppState>, IDisposable
    {
        /// <summary>
        /// Shown by the QAQC loader when a fetch has finished, no metadata is present and the fetch
        /// carried no exception message.
        /// </summary>
        private const string NoLayersErrorMessage = "The data is not available yet.";

        /// <summary>
        /// True when at least one tray passed the display filter.
        /// </summary>
        public bool HasResults => Boxes.Any();

        /// <summary>
        /// Builds Boxes from scratch during Initialize. Each tray that passes ShouldAddBox gets its
        /// own image view model, loaded with the project, borehole and box ids and registered as a
        /// child.
        /// </summary>
        private void InitializeBoxes(AppState appState, BoreholeState boreholeState)
        {
            var maskingState = appState.MaskingState;
            var navState = appState.NavigationState;
            // A null Boxes dictionary or null Values yields an empty list, so the result is an
            // empty collection and HasResults is false.
            var orderedBoxes = boreholeState.Boxes?.Values?.ToList() ?? new List<BoxState>();
            var boxes = new MvxObservableCollection<BoxDisplayModel>();

            BoxState boxMask = null;
            foreach (var box in orderedBoxes)
            {
                if (box == null)
                {
                    continue;
                }

                // The filter runs before the image view model is loaded, so filtered-out trays get
                // no view model and no child entry.
                if (ShouldAddBox(appState, _authenticationContext, box._id))
                {
                    var viewModel = _viewModelLoader
                        .LoadViewModel(new MvxViewModelRequest<TrayMaskEditingImageViewModel>(new MvxBundle(new Dictionary<string, string>
                        {
                            { "projectId", _projectId },
                            { "boreholeId", _boreholeId },
                            { "boxId", box._id },
                        })), null) as TrayMaskEditingImageViewModel;

                    // The start marker shows for the first tray added, or when this tray starts
                    // more than 0.01 away from the end of the last tray added. For example, an end
                    // of 12.5 and a start of 13.0 give 0.5, so the marker shows. A start of 12.5
                    // gives 0, so it is hidden. The ?? binds after the subtraction, so a null
                    // start or end gives 0 and hides the marker.
                    var showStartBoxMask = boxMask == null || Math.Abs(box.BoxStart - boxMask.BoxEnd ?? 0) > 0.01;
                    var boxModel = new BoxDisplayModel(box, viewModel, maskingState, showStartBoxMask);
                    // New trays start at the current quality band, before any width has been set.
                    boxModel.SetQuality(_displayQuality);
                    boxes.Add(boxModel);
                    // Only trays that are added become the reference for the next gap check, so
                    // filtered-out trays do not count.
                    boxMask = box;
                    AddChild(viewModel);
                }
            }

            // The collection instance is replaced, so Boxes must be raised for bindings to pick up
            // the new instance.
            Boxes = boxes;
            RaisePropertyChanged(() => HasResults);
            RaisePropertyChanged(() => Boxes);
            // Must follow the assignment above, because the count is read from the first tray's
            // layer configuration.
            UpdateImageCount(maskingState);
            UpdateDisplayHeight(boreholeState.HeightRatio, false);
            // Reassigning the current width reruns the width setter, which sets image quality for
            // the trays when it crosses a band and recomputes the height.
            Width = _width;
        }

        /// <summary>
        /// Detaches every tray's image view model from the children and empties the collection.
        /// Dispose calls this.
        /// </summary>
        private void DisposeBoxes()
        {
            foreach (var box in Boxes)
            {
                RemoveChild(box.Image);
            }

            Boxes.Clear();
        }

        /// <summary>
        /// Reconciles the shown trays with the store instead of replacing them, so existing display
        /// models and their image view models stay in place. Trays whose ids have gone are removed
        /// and new ones are inserted by position.
        /// </summary>
        private void UpdateBoxes(AppState appState, BoreholeState boreholeState)
        {
            var maskState = appState.MaskingState;

            // Unlike InitializeBoxes, there is no fallback for a null Boxes dictionary here.
            var orderedBoxes = boreholeState.Boxes.Values.ToList();
            var updatedBoxes = new MvxObservableCollection<BoxDisplayModel>();

            BoxState boxMask = null;
            foreach (var box in orderedBoxes)
            {
                // A tray without an id cannot be matched by Id below, so it stops the update with
                // the tray and borehole names in the message.
                if (box._id == null)
                {
                    throw new ArgumentNullException(nameof(box._id),
                        "The box with name '" + box.Name + "' in borehole '" + boreholeState.Name +
                        "' has a null ID.");
                }

                // A display model and an image view model are created for every tray here. Only
                // those that pass the filter and are not already shown end up in Boxes and as
                // children.
                var viewModel = _viewModelLoader
                    .LoadViewModel(new MvxViewModelRequest<TrayMaskEditingImageViewModel>(new MvxBundle(new
                        Dictionary<string, string>
                        {
                            { "projectId", _projectId },
                            { "boreholeId", _boreholeId },
                            { "boxId", box._id },
                        })), null) as TrayMaskEditingImageViewModel;


                // Uses the same gap rule as InitializeBoxes, with boxMask advancing only for trays
                // that pass the filter (see below).
                var showStartBoxMask = boxMask == null || Math.Abs(box.BoxStart - boxMask.BoxEnd ?? 0) > 0.01;
                var activeBox = new BoxDisplayModel(box, viewModel, maskState, showStartBoxMask);

                if (ShouldAddBox(appState, _authenticationContext, box._id))
                {
                    boxMask = box;
                    updatedBoxes.Add(activeBox);
                }
            }

            // First pass: any shown tray whose Id is absent from the new list is collected, then
            // removed and its image detached. Collecting first avoids changing Boxes while it is
            // being enumerated.
            var boxesToRemove = new MvxObservableCollection<BoxDisplayModel>();
            foreach (var activeBox in Boxes)
            {
                var match = updatedBoxes.FirstOrDefault(x => x.Id == activeBox.Id);
                // If we couldn't find this part in the new state
                //  remove it.
                if (match == null)
                {
                    boxesToRemove.Add(activeBox);
                }
            }

            foreach (var remove in boxesToRemove)
            {
                RemoveChild(remove.Image);
                Boxes.Remove(remove);
            }

            // Check what If we have parts that need to be added
            for (var i = 0; i < updatedBoxes.Count; i++)
            {
                var boxToAdd = updatedBoxes[i];
                var activeBox = Boxes.FirstOrDefault(x => x.Id == boxToAdd.Id);
                if (activeBox == null)
                {
                    Boxes.Insert(i, boxToAdd);
                    boxToAdd.SetQuality(_displayQuality);
                    AddChild(boxToAdd.Image);
                }
            }

            // Boxes is not raised again because the same observable collection was changed in
            // place. Forcing the height update sizes the trays that were just inserted even when
            // DisplayHeight is unchanged.
            RaisePropertyChanged(() => HasResults);
            UpdateImageCount(maskState);
            UpdateDisplayHeight(boreholeState.HeightRatio, true);
        }

        /// <summary>
        /// With no selected filter every tray is shown. Otherwise the filter decides from the
        /// state, the authentication context and the box id.
        /// </summary>
        private bool ShouldAddBox(AppState state, IAuthenticationContext authenticationContext, string boxId)
        {
            if (state.MaskingState.BoxDisplayFilterState.SelectedFilter == null)
            {
                return true;
            }

            return state.MaskingState.BoxDisplayFilterState.SelectedFilter.Filter(state, authenticationContext, boxId);
        }
        #region Override Errors

        /// <summary>
        /// A new command is built on each get. The message only clears when the store reflects the
        /// dispatched action and Update calls UpdateOverrideQAQC.
        /// </summary>
        public ICommand AcknowledgeOverrideErrorCommand => new MvxCommand(ClearOverrideError);

        public bool HasOverrideInfo => OverrideInfoMessage != null;

        public string OverrideInfoMessage { get; set; }

        public bool HasOverrideError => OverrideErrorMessage != null;

        public string OverrideErrorMessage { get; set; }

        #endregion

        #region QAQC

        public LoaderViewModel QAQCLoader { get; private set; }

        /// <summary>
        /// Derives both override messages from the store's override state. Notifications go out
        /// only when either text changed, and IsBusy is included because it depends on both.
        /// </summary>
        private void UpdateOverrideQAQC(MaskingState state)
        {
            var oldOverrideError = OverrideErrorMessage;
            var oldOverrideInfo = OverrideInfoMessage;

            OverrideInfoMessage = state.QualityAssurance.Override.IsOverriding ? "Updating QAQC state" : null;
            OverrideErrorMessage = state.QualityAssurance.Override.Exception != null
                ? "An error occurred while trying to update QAQC state"
                : null;

            if (oldOverrideError != OverrideErrorMessage || oldOverrideInfo != OverrideInfoMessage)
            {
                RaisePropertyChanged(() => OverrideErrorMessage);
                RaisePropertyChanged(() => OverrideInfoMessage);
                RaisePropertyChanged(() => HasOverrideError);
                RaisePropertyChanged(() => HasOverrideInfo);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private void ClearOverrideError()
        {
            Dispatch(QualityAssurance.Actions.ActionCreator.ClearQualityAssuranceOverrideError());
        }

        #region Fetching

        /// <summary>
        /// The QAQC loader's callback. The flag is set before dispatching, so this dispatches the
        /// borehole QAQC load at most once per instance and later or reentrant calls return early.
        /// </summary>
        private void FetchQAQCMetaData()
        {
            if (_qaqcFetched)
            {
                return;
            }

            _qaqcFetched = true;
            Dispatch(QualityAssurance.Actions.ActionCreator.LoadQualityAssuranceForBorehole(_projectId, _boreholeId, false));
        }

        #endregion

        /// <summary>
        /// IsFetchingQaqcState mirrors the borehole's QAQC update object. When sensor metadata is
        /// present, the loader is hidden with no error. Otherwise it shows as loading while busy,
        /// and once idle it shows the exception message or NoLayersErrorMessage with retry
        /// disabled.
        /// </summary>
        private void UpdateLoaderStatus(QualityAssuranceState qaState)
        {
            var overlayQaqcUpdateObject =
                qaState.GetBoreholeQAQCStateUpdateObject(_projectId, _boreholeId);

            IsFetchingQaqcState = overlayQaqcUpdateObject.IsBusy;
            RaisePropertyChanged(() => IsBusy);

            var qaqc = qaState.GetSensorQAQCMetaDataForBorehole(_projectId, _boreholeId);

            //If we already have qaqc, no need to reload it.
            if (qaqc.Count() > 0)
            {
                QAQCLoader.IsLoading = false;
                QAQCLoader.ErrorMessage = null;
            }
            else
            {
                QAQCLoader.IsLoading = overlayQaqcUpdateObject.IsBusy;

                if (!QAQCLoader.IsLoading)
                {
                    QAQCLoader.CanRetry = false;
                    QAQCLoader.ErrorMessage = overlayQaqcUpdateObject.Exception?.Message ?? NoLayersErrorMessage;
                }
            }
        }

        /// <summary>
        /// The loader starts in its loading state with FetchQAQCMetaData as its action. Initialize
        /// creates it before Update's first call to UpdateLoaderStatus, which dereferences
        /// QAQCLoader.
        /// </summary>
        private void InitializeQAQC()
        {
            QAQCLoader = new LoaderViewModel(FetchQAQCMetaData)
            {
                LoadingMessage = "Loading QAQC data...",
                IsLoading = true,
                ShowSpinner = false,
                CanRetry = false
            };
            QAQCLoader.Start();
        }

        private void DisposeQAQC()
        {
        }

        #endregion

        #region Titles

        /// <summary>
        /// The check on the default layer configuration uses its own key, separate from the
        /// "MaskingStateLayerConfig" check in Update. The titles are then taken from the layer
        /// configuration of the current borehole.
        /// </summary>
        private void UpdateSelectorTitles(AppState appState)
        {
            var maskState = appState.MaskingState;
            var navState = appState.NavigationState;
            var defaultConfig = maskState.GetDefaultLayerConfig();
            const string titlesHash = "maskingTitleLayers";

            var shouldUpdateTitles = DidChange(defaultConfig.LayersChangedDate, titlesHash);
            // Check to see if the hash for the layers has changed, if not there is no need to update the overlays.
            if (shouldUpdateTitles)
            {
                var bsLayerConfig = maskState.GetLayerConfigForBorehole(navState.BoreholeId);
                ShowTitlesForProducts(bsLayerConfig.ConfiguredLayers);
            }
        }

        /// <summary>
        /// A null list leaves the titles untouched. Layers are added or refreshed in Order, then
        /// any map key no longer contained in the list is removed. Contains runs after AddLayer has
        /// rekeyed the map to the incoming instances, so matching layers survive.
        /// </summary>
        private void ShowTitlesForProducts(IEnumerable<ConfiguredLayer> configuredLayers)
        {
            if (configuredLayers == null)
            {
                return;
            }

            var boreholeOverlays = configuredLayers.OrderBy(x => x.Order).ToArray();

            foreach (var overlay in boreholeOverlays)
            {
                AddLayer(overlay);
            }

            // Remove layers
            var layersToRemove = new List<ConfiguredLayer>();
            // Keys are copied into layersToRemove first because RemoveLayer changes _layerMap.
            foreach (var configured in _layerMap.Keys)
            {
                if (!configuredLayers.Contains(configured))
                {
                    layersToRemove.Add(configured);
                }
            }

            foreach (var layerToRemove in layersToRemove)
            {
                RemoveLayer(layerToRemove);
            }
        }

        /// <summary>
        /// Matches by Product.UniqueId rather than by reference, then drops both the map entry and
        /// its visible title.
        /// </summary>
        private void RemoveLayer(ConfiguredLayer layerToRemove)
        {
            var remove =
                _layerMap.Keys.FirstOrDefault(x => x.Product.UniqueId == layerToRemove.Product.UniqueId);
            if (remove != null)
            {
                var title = _layerMap[remove];
                _layerMap.Remove(remove);
                SensorTitles.Remove(title);
            }
        }

        /// <summary>
        /// A layer whose product is already mapped keeps its existing SelectorTitle, so the bound
        /// view is reused. Only the dictionary key moves to the newer instance.
        /// </summary>
        private void AddLayer(ConfiguredLayer overlay)
        {
            var product = _layerMap.Keys.FirstOrDefault(x => x.Product.UniqueId == overlay.Product.UniqueId);
            if (product != null)
            {
                var overlayTitle = _layerMap[product];
                if (product != overlay)
                {
                    // Update dictionary key to be version which has latest displaym and let go of product which had old
                    // display mode.
                    _layerMap.Remove(product);
                    _layerMap[overlay] = overlayTitle;
                }
            }
            else
            {
                var title = new SelectorTitle()
                {
                    Title = overlay.SensorName + " - " + overlay.SubSectionName,
                    ForConfiguredLayer = overlay
                };
                // A new title gets the width of one layer column: 592 wide with 4 side-by-side
                // layers gives 148, while overlaid layers get the full 592.
                var imageWidth = ImageCount > 0 && IsNotOverlayed
                    ? ImageWidth / ImageCount
                    : ImageWidth;
                title.UpdateContainerDimensions(imageWidth);

                _layerMap[overlay] = title;
                SensorTitles.Add(title);
            }
        }

        #endregion

        #region Title

        /// <summary>
        /// Throws when the borehole is missing. The editing mode is captured once here, so the
        /// title keeps the mode that was active at initialization.
        /// </summary>
        private void InitializeTitle(AppState appState)
        {
            var navState = appState.NavigationState;
            var boreholeState = appState.GetBoreholeState(navState.BoreholeId);
            if (boreholeState == null)
            {
                throw new NullReferenceException("Unable to find a state for borehole " + navState.BoreholeId);
            }

            BoreholeName = boreholeState.Name;
            RaisePropertyChanged(() => BoreholeName);
            _editingState = appState.NavigationState.CurrentlyEditing;
            RaisePropertyChanged(() => TrayMaskEditingSelectorTitle);
        }

        private void DisposeTitle()
        {
        }

        public string BoreholeName { get; set; }

        private NavigationState.EditingState _editingState;

        /// <summary>
        /// Only box and core mask editing have titles, and any other captured mode shows "Error".
        /// </summary>
        public string TrayMaskEditingSelectorTitle
        {
            get
            {
                switch (_editingState)
                {
                    case NavigationState.EditingState.BoxMaskEditing:
                        return "Box Mask Editing";
                    case NavigationState.EditingState.CoreMaskEditing:
                        return "Core Mask Editing";
                    default:
                        return "Error";
                }
            }
        }
        #endregion

        #region Boxes and Titles

        /// <summary>
        /// The filtered trays in borehole order, kept by InitializeBoxes and UpdateBoxes.
        /// </summary>
        public MvxObservableCollection<BoxDisplayModel> Boxes { get; set; } = new MvxObservableCollection<BoxDisplayModel>();

        public MvxObservableCollection<SelectorTitle> SensorTitles { get; set; } = new MvxObservableCollection<SelectorTitle>();

        /// <summary>
        /// Maps each configured layer to its visible title. Keys are swapped for newer instances by
        /// AddLayer, and entries are matched by product UniqueId.
        /// </summary>
        public Dictionary<ConfiguredLayer, SelectorTitle> _layerMap { get; set; } =
            new Dictionary<ConfiguredLayer, SelectorTitle>();

        /// <summary>
        /// Starts true, so no borehole reload is dispatched until a tray editor has been opened and
        /// the user has come back.
        /// </summary>
        private bool _haveCheckedForChanges = true;

        #endregion

        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IImagePathProvider _pathProvider;
        private readonly IWebAppHostResolver _webAppHostResolver;
        private readonly IAuthenticationContext _authenticationContext;
        /// <summary>
        /// Project and borehole ids are captured on the first Initialize and used for QAQC lookups,
        /// image requests and dispatched actions.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private bool _initialized;
        private bool _disposed;
        /// <summary>
        /// The current quality band chosen by the Width setter and pushed to the trays.
        /// </summary>
        private DisplayQuality _displayQuality;
        /// <summary>
        /// Stored even before a width exists, so a later Width set can compute the height.
        /// </summary>
        private double _heightRatio;

        public TrayMaskEditingSelectorViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader, IImagePathProvider pathProvider, IWebAppHostResolver webAppHostResolver, IAuthenticationContext authenticationContext) : base(store)
        {
            _viewModelLoader = viewModelLoader;
            _pathProvider = pathProvider;
            _webAppHostResolver = webAppHostResolver;
            _authenticationContext = authenticationContext;
        }

        /// <summary>
        /// Each of these command properties builds a new command on every get.
        /// </summary>
        public ICommand BackCommand => new MvxCommand(StopBoxMaskEditing);
        public ICommand AcknowledgeErrorCommand => new MvxCommand(ClearError);

        public ICommand RotateRightCommand => new MvxCommand(RotateRightCommandHandler);

        public ICommand RotateLeftCommand => new MvxCommand(RotateLeftCommandHandler);

        public string ErrorMessage { get; private set; }
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        public string InfoMessage { get; private set; }
        public bool HasInfo => !string.IsNullOrEmpty(InfoMessage);

        public bool IsFetchingQaqcState { get; private set; }

        /// <summary>
        /// Any message or pending QAQC fetch makes the screen busy. Every path that changes one of
        /// these inputs also raises IsBusy.
        /// </summary>
        public bool IsBusy => HasError || HasInfo || HasOverrideError || HasOverrideInfo || IsFetchingQaqcState;

        /// <summary>
        /// True when layers are shown side by side, which splits the image width among the layers.
        /// It is set only from the overlay state in Update's layer check.
        /// </summary>
        public bool IsNotOverlayed
        {
            get;
            private set;
        }

        #region Lifecycle

        /// <summary>
        /// Starts the telemetry scene, which OnClose stops under the same name.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Dispatch(TelemetryActionCreator.StartScene("Tray Mask Editing Selector"));
        }

        public override void OnClose()
        {
            Dispatch(TelemetryActionCreator.StopScene("Tray Mask Editing Selector"));
            base.OnClose();
        }

        #endregion

        #region Actions

        private void StopBoxMaskEditing()
        {
            Dispatch(Messages.ActionCreator.StopTrayMaskEditing());
        }

        private void ClearError()
        {
            Dispatch(Messages.ActionCreator.ClearBoxMaskEditingError());
        }

        private void RotateRightCommandHandler()
        {
            // Dispatches a rotation of this borehole by 90 degrees; the left rotation below uses
            // -90.
            Dispatch(Messages.ActionCreator.RotateBorehole(this, _boreholeId, 90));
        }

        private void RotateLeftCommandHandler()
        {
            Dispatch(Messages.ActionCreator.RotateBorehole(this, _boreholeId, -90));
        }

        #endregion

        private volatile bool _qaqcFetched;

        /// <summary>
        /// Runs once until Dispose clears _initialized. The ids are captured first because
        /// InitializeBoxes puts them in the image request bundles, and the QAQC loader must exist
        /// before Update's first call to UpdateLoaderStatus.
        /// </summary>
        private void Initialize(AppState appState, BoreholeState boreholeState)
        {
            if (!_initialized)
            {
                NavigationState navigationState = appState.NavigationState;
                _projectId = navigationState.ProjectId;
                _boreholeId = navigationState.BoreholeId;

                InitializeSidePanel();
                InitializeQAQC();
                InitializeBoxes(appState, boreholeState);
                InitializeTitle(appState);
                _initialized = true;
                _disposed = false;
            }
        }

        #region Dispose

        /// <summary>
        /// Repeated calls do nothing because of the _disposed guard. Disposing a never-initialized
        /// instance is harmless, since the side panel is null-checked and Boxes starts empty.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Tears down in the same groups Initialize builds and clears _initialized, so the next
        /// Update would initialize again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                DisposeSidePanel();
                DisposeQAQC();
                DisposeBoxes();
                DisposeTitle();
                _initialized = false;
                _disposed = true;
            }
        }

        #endregion


        /// <summary>
        /// Runs with each AppState passed to this component and decides, part by part, what to
        /// refresh.
        /// </summary>
        protected override void Update(AppState appState)
        {
            var maskState = appState.MaskingState;
            var navState = appState.NavigationState;

            // EXIT CONDITION: STATE IS NOT EDITING A MASKING BOX/CORE OR BOREHOLE ID IS NULL
            if ((navState.CurrentlyEditing != NavigationState.EditingState.BoxMaskEditing &&
                 navState.CurrentlyEditing != NavigationState.EditingState.CoreMaskEditing) ||
                navState.BoreholeId == null)
            {
                // Disposes and closes before any borehole lookup, so leaving mask editing never
                // reaches the code below.
                Dispose();
                Close(this);
                return;
            }

            var boreholeState = appState.GetBoreholeState(navState.ProjectId, navState.BoreholeId);
            if (boreholeState == null)
            {
                throw new NullReferenceException("Unable to find a state for borehole " + navState.BoreholeId);
            }

            //Init Component 
            Initialize(appState, boreholeState);

            var selectorOverlayQaqcUpdateObject =
                maskState.QualityAssurance.GetBoreholeQAQCStateUpdateObject(_projectId, _boreholeId);

            //These can happen when switching to box mask editor from a different mask editing task  
            var updated = DidChange(maskState.BoxDisplayFilterState.SelectedFilterChangedDate,
                "TrayMaskEditingSelectorViewModel.SelectedFilterChangedDate");
            updated |= DidChange(selectorOverlayQaqcUpdateObject.LastUpdated(
                "TrayMaskEditingSelectorViewModel.QualityAssurance.Fetch.ChangedDate"));
            updated |= DidChange(maskState.QualityAssurance.Override.ChangedDate,
                "TrayMaskEditingSelectorViewModel.QualityAssurance.Override.ChangedDate");

            if (updated)
            {
                UpdateBoxes(appState, boreholeState);
            }

            //Check if layers or metadata have new data, if so update the layer config.
            if (DidChange(maskState.GetDefaultLayerConfig().LayersChangedDate, "MaskingStateLayerConfig") |
                DidChange(boreholeState.MetaData.LastUpdated, "TrayMaskEditingSelectorViewModel.BoreholeMetaData"))
            {
                // The overlay flag is updated before heights and titles are recomputed, since both
                // divide the width by the layer count only when layers are side by side.
                if (maskState.OverlayState.NotOverlay != IsNotOverlayed)
                {
                    IsNotOverlayed = maskState.OverlayState.NotOverlay;
                    RaisePropertyChanged(() => IsNotOverlayed);
                }

                UpdateDisplayHeightWithImageCount(maskState, boreholeState.HeightRatio);
                UpdateSelectorTitles(appState);
            }

            //When box mask editing selector state changes (IE Logoc is successfully aquired) then update lock state
            if (DidChange(maskState.BoxMaskEditingSelectorState.LastChange,
                "TrayMaskEditingSelectorViewModel.BoxMaskEditingSelectorState"))
            {
                UpdateLock(appState, maskState);
            }

            //Make sure we check for updates on qaqc fetching and on errors associated with qaqc Overrides
            if (DidChange(selectorOverlayQaqcUpdateObject.LastUpdated(
                    "TrayMaskEditingSelectorViewModel.QualityAssurance.Fetch")) |
                DidChange(maskState.QualityAssurance.Override.ChangedDate,
                    "TrayMaskEditingSelectorViewModel.QualityAssurance.Override"))
            {
                UpdateLoaderStatus(maskState.QualityAssurance);
                UpdateOverrideQAQC(maskState);
            }

            // IF WE HAVE SELECTED A BOX TO EDIT
            if (navState.BoxId != null && navState.CurrentlyEditing != NavigationState.EditingState.None &&
                navState.BoreholeId != null)
            {
                ShowViewModel<TrayMaskEditorViewModel>();
                _haveCheckedForChanges = false;
            }
            // IF WE DON'T HAVE A BOX TO EDIT
            else
            {
                CheckForChanges();
            }
        }

        #region Check Changes

        /// <summary>
        /// Reloads borehole details once after returning from the tray editor, then sets the flag
        /// back until the editor is opened again.
        /// </summary>
        private void CheckForChanges()
        {
            if (!_haveCheckedForChanges)
            {
                Dispatch(ActionsCreator.LoadBoreholeDetails(_projectId, _boreholeId, null));
                _haveCheckedForChanges = true;
            }
        }

        #endregion

        #region Lock

        /// <summary>
        /// Starts from the messages in the selector state, then replaces the error when the lock is
        /// held by someone else. A named holder gets the expiry converted to local time as hours
        /// and minutes. A message about a box found in the app state gets that box's project,
        /// borehole and box path appended after a blank line. Anything else gets a generic retry
        /// message.
        /// </summary>
        private void UpdateLock(AppState appState, MaskingState state)
        {
            var previousErrorMsg = ErrorMessage;
            var previousInfoMsg = InfoMessage;

            ErrorMessage = state.BoxMaskEditingSelectorState.ErrorMessage;
            InfoMessage = state.BoxMaskEditingSelectorState.InfoMessage;

            if (state.BoxMaskEditingSelectorState.LockData != null)
            {
                var lockData = state.BoxMaskEditingSelectorState.LockData;

                if (!lockData.IsMine)
                {
                    if (!string.IsNullOrEmpty(lockData.LockedBy))
                    {
                        ErrorMessage = "Box is being edited by " + lockData.LockedBy + " and will be available for editing at " + lockData.LockExpireTime.ToLocalTime().ToString("HH:mm");
                    }
                    else if (!string.IsNullOrEmpty(lockData.Message))
                    {
                        var adressable = appState.GetAdressable(lockData.BoxId);
                        if (adressable == null)
                        {
                            // Presumably a message passed by the server
                            ErrorMessage = lockData.Message;
                        }
                        else
                        {
                            var projectName = adressable.Project.Name;
                            var boreholeName = adressable.Borehole.Name;
                            var boxName = adressable.Box.Name;

                            ErrorMessage =
                                $"{lockData.Message}{Environment.NewLine}{Environment.NewLine}You are currently the owner of:{Environment.NewLine}{projectName} > {boreholeName} > {boxName}";
                        }
                    }
                    else
                    {
                        ErrorMessage = "Couldn't gain access to the resource. Please try again in a few minutes";
                    }
                }
            }

            // Notifications are raised only when either text changed.
            if (previousErrorMsg != ErrorMessage || previousInfoMsg != InfoMessage)
            {
                RaisePropertyChanged(() => ErrorMessage);
                RaisePropertyChanged(() => InfoMessage);
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => HasInfo);
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion

        /// <summary>
        /// The count must be refreshed before the height, because the height divides the width by
        /// it.
        /// </summary>
        private void UpdateDisplayHeightWithImageCount(MaskingState state, double heightRatio)
        {
            UpdateImageCount(state);
            UpdateDisplayHeight(heightRatio, false);
        }

        /// <summary>
        /// The ratio is stored even before there is a width. The height is that of one layer
        /// column (the image width shared among the layers when they are side by side); the trays
        /// are resized when it changes, or always when forced after trays were added.
        /// </summary>
        private void UpdateDisplayHeight(double heightRatio, bool force)
        {
            // Example: Width 600 gives ImageWidth 592. With 4 side-by-side layers that is 148 per
            // column, and a ratio of 0.25 gives a height of 37. When overlaid, the height is 592 ×
            // 0.25 = 148.
            _heightRatio = heightRatio;
            if (Width <= 0)
            {
                return;
            }

            var imageWidth = ImageCount > 0 && IsNotOverlayed
                ? ImageWidth / ImageCount
                : ImageWidth;
            var height = imageWidth * _heightRatio;
            if (force || height != DisplayHeight)
            {
                DisplayHeight = height;
                foreach (var box in Boxes)
                {
                    // Each tray gets the full image width and splits it by its own layer count,
                    // which can differ from ImageCount taken from the first tray.
                    box.UpdateHeightForWidth(ImageWidth, IsNotOverlayed);
                }
                RaisePropertyChanged(() => DisplayHeight);
            }
        }

        private double ImageWidth { get; set; }

        public double DisplayHeight { get; private set; }

        private double _width;

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                // Quality bands are chosen from the image width, not the per-layer width.
                ImageWidth = _width - 8;
                var quality = ImageQualityForWidth(ImageWidth);

                // Trays are told only when the band changes. For example, Width 608 gives 600
                // (Medium) and 609 gives 601 (High).
                if (quality != _displayQuality)
                {
                    _displayQuality = quality;
                    foreach (var box in Boxes)
                    {
                        box.SetQuality(_displayQuality);
                    }
                }

                UpdateDisplayHeight(_heightRatio, false);
            }
        }

        public int ImageCount { get; set; }

        /// <summary>
        /// Taken from the first tray's layer configuration, and 0 when no trays are shown.
        /// </summary>
        public void UpdateImageCount(MaskingState state)
        {
            var firstBox = Boxes.FirstOrDefault();
            if (firstBox != null)
            {
                var boxId = firstBox.Id;
                ImageCount = state.GetLayerConfigForBox(boxId).ConfiguredLayers.Count();
            }
            else
            {
                ImageCount = 0;
            }
        }

        /// <summary>
        /// Widths up to 200 are Low, up to 600 are Medium, and anything wider is High.
        /// </summary>
        private DisplayQuality ImageQualityForWidth(double width)
        {
            if (width <= 200)
            {
                return DisplayQuality.Low;
            }

            if (width <= 600)
            {
                return DisplayQuality.Medium;
            }

            return DisplayQuality.High;
        }

        public MaskingSidePanelViewModel MaskingSidePanel { get; private set; }

        /// <summary>
        /// Loaded once per initialization. DisposeSidePanel nulls it, so the next Initialize loads
        /// a fresh panel.
        /// </summary>
        private void InitializeSidePanel()
        {
            if (MaskingSidePanel == null)
            {
                MaskingSidePanel =
                    _viewModelLoader.LoadViewModel(new MvxViewModelRequest<MaskingSidePanelViewModel>(), null) as
                        MaskingSidePanelViewModel;
                AddChild(MaskingSidePanel);
            }
        }

        private void DisposeSidePanel()
        {
            if (MaskingSidePanel != null)
            {
                RemoveChild(MaskingSidePanel);
                MaskingSidePanel = null;
            }
        }

        /// <summary>
        /// Binds one tray: its id, name and depths, its image view model, its layer-dependent
        /// height and its quality. The tray's aspect ratio is height over width.
        /// </summary>
        public class BoxDisplayModel : MvxNotifyPropertyChanged
        {
            private readonly BoxState _box;
            private readonly MaskingState _state;
            private double _width;
            private string _id;
            private string _boxName;
            private bool _isNotOverlay;
            private double _height;

            public string Id
            {
                get => _id;
                set
                {
                    if (string.Equals(_id, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _id = value;
                    RaisePropertyChanged(() => Id);
                }
            }

            /// <summary>
            /// FormattedBoxName is raised too because it is derived from BoxName.
            /// </summary>
            public string BoxName
            {
                get => _boxName;
                set
                {
                    if (string.Equals(_boxName, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    _boxName = value;
                    RaisePropertyChanged(() => FormattedBoxName);
                    RaisePropertyChanged(() => BoxName);
                }
            }

            public double? BoxStart => _box.BoxStart;

            public double? BoxEnd => _box.BoxEnd;

            /// <summary>
            /// Read live from the MaskingState given to the constructor, not from later states.
            /// </summary>
            public int ImageCount
            {
                get { return _state.GetLayerConfigForBox(_box._id).ConfiguredLayers.Count(); }
            }

            /// <summary>
            /// "0.##" trims trailing zeros, so 12.0 gives "12", 12.5 gives "12.5" and 12.346 gives
            /// "12.35". A null depth gives null.
            /// </summary>
            public string FormattedBoxStart => BoxStart?.ToString("0.##");

            public string FormattedBoxEnd => BoxEnd?.ToString("0.##");

            /// <summary>
            /// Each underscore becomes a line break, so "B_01" shows on two lines.
            /// </summary>
            public string FormattedBoxName => BoxName?.Replace("_", "\n");

            public bool ShowStartBoxMask { get; }

            public TrayMaskEditingImageViewModel Image { get; }

            /// <summary>
            /// Widths of 0 or less are ignored. Example: width 592 with 4 side-by-side layers gives
            /// a container width of 148, and an aspect ratio of 0.5 gives a height of 74. The image
            /// view model is updated even when Height did not change.
            /// </summary>
            public void UpdateHeightForWidth(double width, bool isNotOverlay)
            {
                if (width <= 0)
                {
                    return;
                }

                _isNotOverlay = isNotOverlay;
                _width = width;
                var containerWidth = ImageCount > 0 && _isNotOverlay ? _width / ImageCount : _width;
                var imageHeight = _box.AspectRatio * containerWidth;
                if (imageHeight != Height)
                {
                    Height = imageHeight;
                }

                Image.UpdateImageContainerDimensions(imageHeight, containerWidth, _box.AspectRatio);
            }

            public double Height
            {
                get => _height;
                private set
                {
                    if (_height == value)
                    {
                        return;
                    }

                    _height = value;
                    RaisePropertyChanged(() => Height);
                }
            }

            private DisplayQuality _quality;

            public void SetQuality(DisplayQuality displayQuality)
            {
                // Compares against the stored quality, which may already have been forced to High,
                // so a repeated request for a lower band on a portrait tray runs again and resets
                // High.
                if (displayQuality == _quality)
                {
                    return;
                }

                // The width is not the full box width, but dependent on the number of layers
                // In the expected use case, we should always have a tray width that is greater
                // than the height of the tray, therefore we constrain qualities when trying
                // to show an image portrait on the screen.
                if (_box.AspectRatio < 1)
                {
                    _quality = displayQuality;
                }
                else
                {
                    _quality = DisplayQuality.High;
                }

                // A hidden tray is given the Hidden quality, keeping the chosen quality for when it
                // becomes visible again.
                Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.Hidden);
            }

            private bool _isVisible;

            /// <summary>
            /// Pushes visibility and quality to the image, sending Hidden while the tray is not
            /// visible and the stored quality once it is.
            /// </summary>
            public bool IsVisible
            {
                get => _isVisible;
                set
                {
                    if (value == _isVisible)
                    {
                        return;
                    }

                    _isVisible = value;
                    RaisePropertyChanged(() => IsVisible);

                    Image.IsVisible = _isVisible;
                    Image.SetImageQuality(IsVisible ? _quality : DisplayQuality.Hidden);
                    RaisePropertyChanged(() => IsVisible);
                }
            }

            /// <summary>
            /// Id and BoxName go through their setters. A null name leaves BoxName, and so
            /// FormattedBoxName, null. _box is assigned after these setters, which do not read it.
            /// </summary>
            public BoxDisplayModel(BoxState box, TrayMaskEditingImageViewModel imageViewModel, MaskingState state,
                bool showStartBoxMask = false)
            {
                ShowStartBoxMask = showStartBoxMask;
                Id = box._id;

                if (box.Name != null)
                {
                    BoxName = box.Name;
                }

                _box = box;
                Image = imageViewModel;
                _state = state;
            }
        }
    }
    #pragma warning restore 612,618
}
