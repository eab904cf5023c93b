/*
 * Maintains the side panel as a set of PanelDisplayModel entries kept in step with the Redux
 * AppState. Update runs on each state change and returns early without a project and borehole
 * state. It then reconciles the annotation and spectral classification focus panels, boundary
 * legends, the report settings full-screen panels, the download error panel and per-layer legend
 * and heat map panels with what the state asks for. Panels enter through AddViewModel and leave
 * through RemoveViewModel, which also attach and detach pausable children, while full-screen
 * panels sit on a stack read through FullScreenModel. Expand flags are dispatched by title in
 * ToggleVisibility and reapplied from SidePanelState in UpdateExpandedState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.BoundaryData.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Annotation;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.SidePanels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
    public class SidePanelViewModel : MvxComponent<AppState>, IPanelDelegate
    {
        /// <summary>
        /// Creates every child view model on demand; a result that is null or of another type
        /// becomes null through the as casts used with it.
        /// </summary>
        private readonly IMvxViewModelLoader _loader;

        /// <summary>
        /// _reportConfig and _annotationConfig are only loaded when the constructor sees no BoxId;
        /// otherwise they stay null and Start and UpdateAnnotationSidePanel skip them.
        /// </summary>
        private ReportConfigurationViewModel _reportConfig;
        private OverlayConfigurationViewModel _overlayConfig;
        private AnnotationConfigureViewModel _annotationConfig;
        /// <summary>
        /// Tracks whether the annotation panel is currently the focus panel and a child, so
        /// repeated Updates with the same ShowAnnotation value change nothing.
        /// </summary>
        private bool _annotationConfigAdded;
        private LayerDownloadInfoViewModel _layerInfoViewModel;
        private ClassificationSidePanelViewModel _classification;
        private ReportSettingsSidePanelViewModel _reportSettingsSidePanelViewModel;
        private SegmentReportSettingsSidePanelViewModel _segmentReportSettingsSidePanelViewModel;
        /// <summary>
        /// Same role as _annotationConfigAdded, for the classification panel and the borehole's
        /// ShowClassification flag.
        /// </summary>
        private bool _classificationAdded;
        /// <summary>
        /// One legend view model shared by every visible mineral-legend layer; null whenever no
        /// such layer has a legend.
        /// </summary>
        private MineralLegendViewModel _mineralLegend;
        /// <summary>
        /// Both dates start at default(DateTime), so the first state whose LayersChangedDate
        /// differs runs the full layer pass in Update; afterwards they hold the last dates handled
        /// so unchanged state is skipped.
        /// </summary>
        private DateTime _previousLayerDate = new DateTime();
        private DateTime _previousSidePanelDate = new DateTime();
        /// <summary>
        /// The error panel added while downloads have failed; null when no error panel is shown.
        /// </summary>
        private PanelDisplayModel _layerInfoPanel;

        /// <summary>
        /// Panel shown apart from ActiveViews; within this class only the annotation and
        /// classification panels are placed here, and ToggleVisibility moves them between this
        /// property and ActiveViews.
        /// </summary>
        public PanelDisplayModel FocusModel { get; set; }

        /// <summary>
        /// True only when a focus panel exists and at least one active view is expanded; with no
        /// active views, All over an empty collection returns true, so the result is false.
        /// </summary>
        public bool ShowSplitter
        {
            get
            {
                if (FocusModel == null)
                {
                    return false;
                }
                return !ActiveViews.All(x => !x.IsExpanded);
            }
        }

        /// <summary>
        /// Kept as the inverse of the layer config's CanRenameLayer by the layer pass in Update.
        /// </summary>
        public bool FocusModelEnabled { get; set; }

        /// <summary>
        /// Layers whose panels were built in the last layer pass; EnsurePanelIsPresentForLayer
        /// compares against it, so it must still hold the previous set while new panels are added.
        /// </summary>
        private ConfiguredLayer[] _displayingLayers = new ConfiguredLayer[0];

        /// <summary>
        /// Boundary configs whose legend is shown; Update keeps at most one, matched to the
        /// workspace's selected config by ProviderId and ProviderType.
        /// </summary>
        private List<BoundaryViewConfig> _displayingBoundaryLayers =
                    new List<BoundaryViewConfig>();

        /// <summary>
        /// The top of the stack is the panel shown full screen; nested requests stack up so
        /// RestoreView returns to the one below.
        /// </summary>
        private Stack<PanelDisplayModel> fullscreenModels = new Stack<PanelDisplayModel>();

        public PanelDisplayModel FullScreenModel
        {
            get
            {
                if (fullscreenModels.Any() == false)
                {
                    return null;
                }
                return fullscreenModels.Peek();
            }
        }

        public void ShowFullScreen(PanelDisplayModel panelDisplayModel)
        {
            fullscreenModels.Push(panelDisplayModel);
            RaisePropertyChanged(() => FullScreenModel);
        }

        /// <summary>
        /// Pops without a check, and Stack.Pop throws InvalidOperationException when empty, so each
        /// call must follow a matching ShowFullScreen.
        /// </summary>
        public void RestoreView()
        {
            fullscreenModels.Pop();
            RaisePropertyChanged(() => FullScreenModel);
        }

        /// <summary>
        /// Panels listed in the side panel in the order AddViewModel appended them;
        /// ToggleVisibility also moves the annotation and classification panels in and out.
        /// </summary>
        public ObservableCollection<PanelDisplayModel> ActiveViews { get; } =
            new ObservableCollection<PanelDisplayModel>();

        /// <summary>
        /// The report configuration and annotation view models are loaded only when no box is being
        /// viewed; the download info view model is built straight from the store and reused for the
        /// error panel.
        /// </summary>
        public SidePanelViewModel(IStore<AppState> store, IMvxViewModelLoader loader)
            : base(store)
        {
            _loader = loader;
            _layerInfoViewModel = new LayerDownloadInfoViewModel(store);

            var state = store.State;
            if (state.NavigationState.BoxId == null)
            {
                _reportConfig =
                    _loader.LoadViewModel(new MvxViewModelRequest<ReportConfigurationViewModel>(),
                        null) as ReportConfigurationViewModel;
                _annotationConfig =
                    _loader.LoadViewModel(new MvxViewModelRequest<AnnotationConfigureViewModel>(),
                        null) as AnnotationConfigureViewModel;
            }
        }

        /// <summary>
        /// The order here sets the initial panel order: report configuration first when present,
        /// then overlay configuration. Classification and both report settings view models are
        /// loaded now but only put on screen later by Update, and any that cannot be loaded stops
        /// startup with an exception. The closing RaiseAllPropertiesChanged refreshes bindings for
        /// the new panels.
        /// </summary>
        public override void Start()
        {
            base.Start();

            if (_reportConfig != null)
            {
                AddViewModel(_reportConfig, _reportConfig.Title);
            }

            _overlayConfig = _loader.LoadViewModel(new MvxViewModelRequest<OverlayConfigurationViewModel>(), null) as OverlayConfigurationViewModel;

            if (_overlayConfig == null)
            {
                throw new Exception("OverlayConfigurationViewModel cannot be null.");
            }

            AddViewModel(_overlayConfig, _overlayConfig.Title);
            _classification = _loader.LoadViewModel(new MvxViewModelRequest<ClassificationSidePanelViewModel>(), null) as ClassificationSidePanelViewModel;
            if (_classification == null)
            {
                throw new Exception("ClassificationSidePanelViewModel cannot be null.");
            }

            _reportSettingsSidePanelViewModel = _loader.LoadViewModel(new MvxViewModelRequest<ReportSettingsSidePanelViewModel>(), null) as ReportSettingsSidePanelViewModel;
            if (_reportSettingsSidePanelViewModel == null)
            {
                throw new Exception("ReportSettingsSidePanelViewModel cannot be null.");
            }

            _segmentReportSettingsSidePanelViewModel = _loader.LoadViewModel(new MvxViewModelRequest<SegmentReportSettingsSidePanelViewModel>(), null) as SegmentReportSettingsSidePanelViewModel;
            if (_segmentReportSettingsSidePanelViewModel == null)
            {
                throw new Exception("SegmentReportSettingsSidePanelViewModel cannot be null.");
            }

            RaiseAllPropertiesChanged();
        }

        protected override void Update(AppState state)
        {
            var projectId = state.NavigationState.ProjectId;
            var boreholeId = state.NavigationState.BoreholeId;
            // Without a project id, project or borehole state nothing below can be resolved, so
            // the panels are left as they are.
            if (string.IsNullOrEmpty(projectId))
            {
                return;
            }

            var project = AppStateSelectors.GetProject(state, projectId);
            var boreholeState = AppStateSelectors.GetBoreholeState(state, boreholeId);
            if (project == null)
            {
                return;
            }

            if (boreholeState == null)
            {
                return;
            }

            // The annotation panel is reconciled only when DidChange reports a new LastUpdated for
            // the AnnotationState key.
            if (DidChange(state.AnnotationState.LastUpdated, "AnnotationState"))
            {
                UpdateAnnotationSidePanel(state);
            }

            var selectedBoundaryLayerConfig = project.SelectedWorkspace?.BoundaryLayerConfig;

            // Iterates over a copy because matching entries are removed from the list inside the
            // loop. A shown boundary legend is dropped when no config is selected or the selected
            // one has another ProviderId or ProviderType.
            foreach (var existingLayer in _displayingBoundaryLayers.ToList())
            {
                if (selectedBoundaryLayerConfig == null ||
                    selectedBoundaryLayerConfig.ProviderId != existingLayer.ProviderId ||
                    selectedBoundaryLayerConfig.ProviderType != existingLayer.ProviderType)
                {
                    RemoveBoundaryLegend(existingLayer);
                    _displayingBoundaryLayers.Remove(existingLayer);
                }
            }

            // A legend is added only when none is shown and the borehole has annotation group
            // instances under the selected provider's id; otherwise the check repeats on the next
            // Update.
            if (selectedBoundaryLayerConfig != null && _displayingBoundaryLayers.Count == 0)
            {
                var projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[project._id];
                if (projectAnnotationState?.AnnotationGroupDefinitions != null)
                {
                    if (projectAnnotationState.BoreholeAnnotationStates.ContainsKey(boreholeId))
                    {
                        if (projectAnnotationState.BoreholeAnnotationStates[boreholeId].AnnotationGroupInstanceStates.ContainsKey(
                                selectedBoundaryLayerConfig.ProviderId))
                        {
                            EnsurePanelIsPresentForBoundaryLayer(selectedBoundaryLayerConfig);
                            _displayingBoundaryLayers.Add(selectedBoundaryLayerConfig);
                        }
                    }
                }
            }

            UpdateSpectralClassificationSidePanel(boreholeState, project);

            UpdateBoreholeSettingsSidePanel(state, boreholeState);

            // The error panel is kept in line with the failed-download lists: added once when
            // either list has entries and toggled right after, which flips its expanded flag and
            // dispatches that change, then removed when both lists are empty.
            if (state.LayerDownloadInfo.FailedDownloads.Any() ||
                state.LayerDownloadInfo.HdFailedDownloads.Any())
            {
                if (_layerInfoPanel == null)
                {
                    _layerInfoPanel = AddViewModel(_layerInfoViewModel, "Errors");
                    ToggleVisibility(_layerInfoPanel);
                }
            }
            else
            {
                if (_layerInfoPanel != null)
                {
                    RemoveViewModel(_layerInfoPanel.ViewModel);
                    _layerInfoPanel = null;
                }
            }

            // Layer panels are rebuilt only when LayersChangedDate moves. When it has not, only a
            // new SidePanelState ChangedDate causes the stored expand state to be reapplied, and
            // the method returns either way.
            var layerConfig = Selectors.GetDefaultLayerConfig(state);
            if (_previousLayerDate == layerConfig.LayersChangedDate)
            {
                if (_previousSidePanelDate != state.SidePanelState.ChangedDate)
                {
                    _previousSidePanelDate = state.SidePanelState.ChangedDate;
                    UpdateExpandedState(state.SidePanelState);
                }

                return;
            }

            _previousLayerDate = layerConfig.LayersChangedDate;
            // Raised only when the two are equal, meaning FocusModelEnabled is out of step; for
            // example CanRenameLayer true with FocusModelEnabled true sets it to false.
            if (FocusModelEnabled == layerConfig.CanRenameLayer)
            {
                FocusModelEnabled = !layerConfig.CanRenameLayer;
                RaisePropertyChanged(() => FocusModelEnabled);
            }

            // Reuses the array when VisibleLayers already is one, copies any other sequence, and
            // uses an empty array for null.
            var visibleLayers = (layerConfig.VisibleLayers as ConfiguredLayer[]) ??
                                layerConfig.VisibleLayers?.ToArray() ?? new ConfiguredLayer[0];

            // With no visible layers and nothing displayed there is nothing to add or remove.
            if (!visibleLayers.Any() && !_displayingLayers.Any())
            {
                return;
            }

            // Panels of layers that left the visible set are removed; both removals are tried
            // because the layer's type is not checked here.
            foreach (var configuredLayer in _displayingLayers)
            {
                if (!visibleLayers.Contains(configuredLayer))
                {
                    RemoveHeatMap(configuredLayer);
                    RemoveMineralLegend(configuredLayer);
                }
            }

            // New layers get panels; layers already in _displayingLayers are skipped, which is why
            // the field is replaced only after this loop.
            foreach (var visibleLayer in visibleLayers)
            {
                EnsurePanelIsPresentForLayer(visibleLayer);
            }

            _displayingLayers = visibleLayers;
            // Reapplies stored expand state so newly added panels take any flag stored for their
            // titles.
            UpdateExpandedState(state.SidePanelState);
        }

        /// <summary>
        /// Shows or hides the annotation panel as the focus panel following ShowAnnotation; it
        /// never enters ActiveViews here, and the view model is registered and unregistered as a
        /// pausable child alongside.
        /// </summary>
        private void UpdateAnnotationSidePanel(AppState state)
        {
            if (_annotationConfig == null)
            {
                return;
            }
            if (_annotationConfigAdded && !state.AnnotationState.ShowAnnotation)
            {
                // FocusModel is cleared only if it still shows this panel, since the
                // classification panel may hold the focus instead.
                if (FocusModel?.ViewModel == _annotationConfig)
                {
                    FocusModel = null;
                }
                RaisePropertyChanged(() => FocusModel);
                RaisePropertyChanged(() => ShowSplitter);
                _annotationConfigAdded = false;
                RemoveChild(_annotationConfig as IPausable);
            }
            else if (!_annotationConfigAdded && state.AnnotationState.ShowAnnotation)
            {
                _annotationConfigAdded = true;
                var panel = new PanelDisplayModel
                {
                    Title = "Logging",
                    ViewModel = _annotationConfig,
                    Delegate = this
                };
                FocusModel = panel;
                RaisePropertyChanged(() => FocusModel);
                RaisePropertyChanged(() => ShowSplitter);
                AddChild(_annotationConfig as IPausable);
                // Lets the annotation view model have the focus panel rebound when its actions
                // change.
                _annotationConfig.ActionsChanged = () => RaisePropertyChanged(() => FocusModel);
            }
        }

        /// <summary>
        /// Same pattern as the annotation panel, driven by the borehole's ShowClassification flag;
        /// whichever of the two panels was shown last holds FocusModel.
        /// </summary>
        private void UpdateSpectralClassificationSidePanel(BoreholeState boreholeState, ProjectState projectState)
        {
            if (_classificationAdded && !boreholeState.SpectralClassification.ShowClassification)
            {
                if (FocusModel?.ViewModel == _classification)
                {
                    FocusModel = null;
                }
                RaisePropertyChanged(() => FocusModel);
                RaisePropertyChanged(() => ShowSplitter);
                _classificationAdded = false;
                RemoveChild(_classification as IPausable);
            }
            else if (!_classificationAdded && boreholeState.SpectralClassification.ShowClassification)
            {
                _classificationAdded = true;
                var panel = new PanelDisplayModel
                {
                    Title = "Spectral Classification",
                    ViewModel = _classification,
                    Delegate = this
                };
                FocusModel = panel;
                RaisePropertyChanged(() => FocusModel);
                RaisePropertyChanged(() => ShowSplitter);
                AddChild(_classification as IPausable);
                _classification.ActionsChanged = () => RaisePropertyChanged(() => FocusModel);
            }
        }

        /// <summary>
        /// Skipped while a box is viewed, matching the constructor. Each of the two updates runs
        /// exactly once per call, but removals go first: when ShowReportSettings holds a base
        /// report and not a segment report, the segment panel is removed and its full-screen entry
        /// popped before the base panel is pushed, and the reverse happens for a segment report.
        /// </summary>
        private void UpdateBoreholeSettingsSidePanel(AppState state, BoreholeState boreholeState)
        {
            if (state.NavigationState.BoxId != null)
            {
                return;
            }
            var baseReportViewModel = boreholeState.Reports.ShowReportSettings.Object as BaseReportViewModel;
            var segmentReportViewModel = boreholeState.Reports.ShowReportSettings.Object as SegmentReportViewModel;
            if (baseReportViewModel == null)
            {
                UpdateBaseReportSettingsSidePanel(boreholeState);
            }

            if (segmentReportViewModel == null)
            {
                UpdateSegmentReportSettingsSidePanel(boreholeState);
            }

            if (baseReportViewModel != null)
            {
                UpdateBaseReportSettingsSidePanel(boreholeState);
            }

            if (segmentReportViewModel != null)
            {
                UpdateSegmentReportSettingsSidePanel(boreholeState);
            }
            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
        }

        /// <summary>
        /// Adds the report settings panel and pushes it full screen while ShowReportSettings holds
        /// a BaseReportViewModel, and undoes both otherwise. The FullScreenModel check stops a
        /// repeat add and push on every later Update.
        /// </summary>
        private void UpdateBaseReportSettingsSidePanel(BoreholeState state)
        {
            if (_reportSettingsSidePanelViewModel == null)
            {
                return;
            }
            if (!(state.Reports.ShowReportSettings.Object is BaseReportViewModel))
            {
                if (FullScreenModel?.ViewModel == _reportSettingsSidePanelViewModel)
                {
                    RestoreView();
                }
                // Removal runs on every Update without a base report; RemoveViewModel returns
                // quietly when no panel holds this view model.
                _reportSettingsSidePanelViewModel.IsFullScreen = false;
                RemoveViewModel(_reportSettingsSidePanelViewModel);
            }
            else
            {
                if (FullScreenModel?.ViewModel != _reportSettingsSidePanelViewModel)
                {
                    // The pushed full-screen entry is a separate PanelDisplayModel from the one
                    // AddViewModel puts in ActiveViews; both carry the same view model, which is
                    // what the FullScreenModel checks compare.
                    var panel = new PanelDisplayModel
                    {
                        Title = "Report Settings",
                        ViewModel = _reportSettingsSidePanelViewModel,
                        Delegate = this
                    };
                    _reportSettingsSidePanelViewModel.IsFullScreen = true;
                    AddViewModel(_reportSettingsSidePanelViewModel, panel.Title);
                    ShowFullScreen(panel);
                }
            }
        }

        /// <summary>
        /// Mirrors the base report method for SegmentReportViewModel, with its own view model and
        /// title.
        /// </summary>
        private void UpdateSegmentReportSettingsSidePanel(BoreholeState state)
        {
            if (_segmentReportSettingsSidePanelViewModel == null)
            {
                return;
            }
            if (!(state.Reports.ShowReportSettings.Object is SegmentReportViewModel))
            {
                if (FullScreenModel?.ViewModel == _segmentReportSettingsSidePanelViewModel)
                {
                    RestoreView();
                }
                _segmentReportSettingsSidePanelViewModel.IsFullScreen = false;
                RemoveViewModel(_segmentReportSettingsSidePanelViewModel);
            }
            else
            {
                if (FullScreenModel?.ViewModel != _segmentReportSettingsSidePanelViewModel)
                {
                    var panel = new PanelDisplayModel
                    {
                        Title = "Segment Report Settings",
                        ViewModel = _segmentReportSettingsSidePanelViewModel,
                        Delegate = this
                    };
                    _segmentReportSettingsSidePanelViewModel.IsFullScreen = true;
                    AddViewModel(_segmentReportSettingsSidePanelViewModel, panel.Title);
                    ShowFullScreen(panel);
                }
            }
        }

        /// <summary>
        /// Applies stored expand flags keyed by panel title; panels without an entry keep their
        /// current flag, and panels sharing a title get the same flag.
        /// </summary>
        private void UpdateExpandedState(SidePanelState state)
        {
            foreach (var activeView in ActiveViews)
            {
                if (state.ProductExpandState.ContainsKey(activeView.Title))
                {
                    activeView.IsExpanded = state.ProductExpandState[activeView.Title];
                }
            }

            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
        }

        private void EnsurePanelIsPresentForLayer(ConfiguredLayer layer)
        {
            if (_displayingLayers.Contains(layer))
            {
                return;
            }

            AddPanelForLayer(layer);
        }

        /// <summary>
        /// Skips null configs and configs already shown with the same ProviderId and ProviderType.
        /// </summary>
        private void EnsurePanelIsPresentForBoundaryLayer(BoundaryViewConfig config)
        {
            if (config == null ||
                _displayingBoundaryLayers.Any(visibleBoundaryLegend =>
                    config.ProviderId == visibleBoundaryLegend.ProviderId &&
                   config.ProviderType == visibleBoundaryLegend.ProviderType))
            {
                return;
            }

            AddBoundaryLegend(config);
        }

        /// <summary>
        /// Only mineral-legend and heat map layers get panels; other product types are ignored.
        /// </summary>
        private void AddPanelForLayer(ConfiguredLayer layer)
        {
            if (layer.Type == ProductType.MineralLegend)
            {
                AddMineralLegend(layer);
            }
            else if (layer.Type == ProductType.HeatMap)
            {
                AddHeatMap(layer);
            }
        }

        /// <summary>
        /// The first mineral-legend layer loads the shared legend and adds its panel; later layers
        /// are only added to that same legend. If loading fails, the field stays null and the next
        /// layer tries again.
        /// </summary>
        private void AddMineralLegend(ConfiguredLayer layer)
        {
            if (_mineralLegend == null)
            {
                _mineralLegend =
                    _loader.LoadViewModel(new MvxViewModelRequest<MineralLegendViewModel>(), null) as
                        MineralLegendViewModel;
                if (_mineralLegend != null)
                {
                    _mineralLegend.AddLegendForLayer(layer);
                    AddViewModel(_mineralLegend, _mineralLegend.Title);
                }
            }
            else
            {
                _mineralLegend.AddLegendForLayer(layer);
            }

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Removes the panel and clears the field once the last layer legend is gone, so the next
        /// mineral-legend layer loads a fresh view model.
        /// </summary>
        private void RemoveMineralLegend(ConfiguredLayer layer)
        {
            if (_mineralLegend == null)
            {
                return;
            }
            if (_mineralLegend != null)
            {
                _mineralLegend.RemoveLegendForLayer(layer);
                if (_mineralLegend.LayerLegends.Count == 0)
                {
                    RemoveViewModel(_mineralLegend);
                    _mineralLegend = null;
                }
            }

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Each heat map layer gets its own view model, loaded with the sensor as the integer value
        /// of its enum plus the product id, and titled with the layer's FullTitle.
        /// </summary>
        private void AddHeatMap(ConfiguredLayer configuredLayer)
        {
            var heatMapViewModel =
                _loader.LoadViewModel(
                    new MvxViewModelRequest<HeatMapViewModel>(new MvxBundle(new Dictionary<string, string>
                    {
                        {"sensor", ((int) configuredLayer.Product.Sensor).ToString()},
                        {"productId", configuredLayer.Product.ProductId }
                    })), null) as HeatMapViewModel;

            if (heatMapViewModel == null)
            {
                return;
            }
            heatMapViewModel.Layer = configuredLayer;
            AddViewModel(heatMapViewModel, configuredLayer.FullTitle);
        }

        /// <summary>
        /// Iterates a snapshot because RemoveViewModel changes ActiveViews, and enumerating an
        /// ObservableCollection throws once it is changed. Every heat map panel whose Layer equals
        /// the given layer under == is removed.
        /// </summary>
        private void RemoveHeatMap(ConfiguredLayer layer)
        {
            foreach (var panelDisplayModel in ActiveViews.ToList())
            {
                var heatMap = panelDisplayModel.ViewModel as HeatMapViewModel;
                if (heatMap != null && heatMap.Layer == layer)
                {
                    RemoveViewModel(heatMap);
                }
            }
        }

        /// <summary>
        /// Loads a boundary legend with an empty bundle and hands it the config after loading; the
        /// panel is titled with the config's Title.
        /// </summary>
        private void AddBoundaryLegend(BoundaryViewConfig config)
        {
            var boundaryLegendViewModel =
                _loader.LoadViewModel(
                    new MvxViewModelRequest<BoundaryLegendViewModel>(
                        new MvxBundle(new Dictionary<string, string>())), null) as BoundaryLegendViewModel;

            if (boundaryLegendViewModel == null)
            {
                return;
            }
            boundaryLegendViewModel.Config = config;
            AddViewModel(boundaryLegendViewModel, config.Title);
        }

        /// <summary>
        /// Removes every boundary legend panel whose config has the same ProviderId and
        /// ProviderType as the given config.
        /// </summary>
        private void RemoveBoundaryLegend(BoundaryViewConfig config)
        {
            foreach (var panelDisplayModel in ActiveViews.ToList())
            {
                var boundaryLegend = panelDisplayModel.ViewModel as BoundaryLegendViewModel;
                if (boundaryLegend != null)
                {
                    if (boundaryLegend.Config?.ProviderId == config?.ProviderId &&
                        boundaryLegend.Config?.ProviderType == config.ProviderType)
                    {
                        RemoveViewModel(boundaryLegend);
                    }
                }
            }

            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// The side panel counts as expanded while any active view is expanded or a focus panel is
        /// shown; Width and HasCollaped are raised together with it wherever panels change.
        /// </summary>
        public bool IsExpanded
        {
            get { return ActiveViews.Any(x => x.IsExpanded) || FocusModel != null; }
        }

        /// <summary>
        /// Gives 30 when nothing is expanded and 450 otherwise; for example one collapsed legend
        /// and no focus panel gives 30.
        /// </summary>
        public int Width
        {
            get
            {
                if (!IsExpanded)
                {
                    return 30;
                }
                return 450;
            }
        }

        /// <summary>
        /// True when at least one active view is collapsed; false for an empty list.
        /// </summary>
        public bool HasCollaped
        {
            get { return ActiveViews.Any(x => !x.IsExpanded);}
        }

        /// <summary>
        /// Also called by Update for the error panel. Flips the flag, then for the annotation and
        /// classification panels moves the panel between ActiveViews and FocusModel: expanded means
        /// focus, collapsed means listed. The new flag is dispatched under the panel title, the key
        /// UpdateExpandedState later reads.
        /// </summary>
        public void ToggleVisibility(PanelDisplayModel viewModel)
        {
            viewModel.IsExpanded = !viewModel.IsExpanded;

            if (viewModel.ViewModel == _classification ||
                viewModel.ViewModel == _annotationConfig)
            {
                if (viewModel.IsExpanded)
                {
                    ActiveViews.Remove(viewModel);
                    FocusModel = viewModel;
                    RaisePropertyChanged(() => FocusModel);
                }
                else
                {
                    ActiveViews.Add(viewModel);
                    FocusModel = null;
                    RaisePropertyChanged(() => FocusModel);
                }
            }

            Dispatch(new SidePanelExpandChange(viewModel.Title, viewModel.IsExpanded));
            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
            RaisePropertyChanged(() => ShowSplitter);
        }

        /// <summary>
        /// Wraps a view model in a panel with this class as its delegate and appends it, so panels
        /// appear in the order added. A null view model adds nothing and returns null. IPausable
        /// view models become children, and IManualFullscreenViewModel ones get callbacks that push
        /// this same panel full screen and pop the top entry.
        /// </summary>
        public PanelDisplayModel AddViewModel(object viewModel, string title)
        {
            if (viewModel == null)
            {
                return null;
            }

            var panel = new PanelDisplayModel
            {
                Title = title,
                ViewModel = viewModel,
                Delegate = this
            };
            ActiveViews.Add(panel);
            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);

            var pausable = viewModel as IPausable;
            if (pausable != null)
            {
                AddChild(pausable);
            }

            if (viewModel is IManualFullscreenViewModel)
            {
                var fsvm = viewModel as IManualFullscreenViewModel;
                fsvm.TriggerFullscreen = () => ShowFullScreen(panel);
                fsvm.DismissFullscreen = () => RestoreView();
            }

            return panel;
        }

        /// <summary>
        /// Finds the first panel holding this exact view model and does nothing if there is none. A
        /// pausable view model is detached as a child before its panel leaves ActiveViews, and only
        /// one panel is removed per call.
        /// </summary>
        public void RemoveViewModel(object toRemove)
        {
            var viewToRemove = ActiveViews.FirstOrDefault(x => x.ViewModel == toRemove);
            if (viewToRemove == null)
            {
                return;
            }

            var pausable = viewToRemove.ViewModel as IPausable;

            if (pausable != null)
            {
                RemoveChild(pausable);
            }

            ActiveViews.Remove(viewToRemove);
        }
    }
}
