/*
 * Presents and edits the image layers shown over a borehole mosaic, driven by an app store. Update
 * receives each AppState and rebuilds the Configurations list from the borehole's layer
 * configuration and the selected workspace when DidChange reports a new LayersChangedDate;
 * otherwise it only refreshes HD availability. Most user edits (opacity, ordering, boundary
 * removal, spectral classification, new layers) are sent as store messages and reach the view
 * again through Update. Adding a layer walks a chain of setters, from sensor to section to
 * product, whose last step dispatches the layer and resets the chain. A child product finder,
 * created on resume, toggles fullscreen through SearchingForProducts.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

using Mitatix.App.Common.ViewModels.Actions;
using Mitatix.App.Common.Services.Image;

using Newtonsoft.Json;
using Mitatix.App.Common.Redux;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Boxes.Messages;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.Telemetry.Messages;
using Mitatix.App.Common.Components.Website;
using Mitatix.App.Common.Components.ProjectFinder.Workspace;
using System.Windows;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.ProductFinder;
using IXTADOR.Shared.Services;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers
{
    /// <summary>
    /// Opacity is stored as a 0–1 double in the store and shown here as a whole percent; setters
    /// divide by 100.0 and Update multiplies by 100 and truncates to int.
    /// </summary>
    public class OverlayConfigurationViewModel : MvxComponent<AppState>, IActionableViewModel, IManualFullscreenViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IImageExporter _imageExporter;
        private readonly IHaveHdImage _haveHdImage;
        private readonly IMvxViewModelLoader _viewModelLoader;

        /// <summary>
        /// Set at the end of the first full layer rebuild in Update; until then, choosing an image
        /// product does not add a layer.
        /// </summary>
        private bool _started;
		
		/// <summary>
		/// MainActions gets the overlay/side-by-side toggle once, on the first layer rebuild with
		/// no box selected; CollapsedActions then gets the show-full-borehole checkbox.
		/// </summary>
		public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
		public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();

		/// <summary>
		/// Set by the view and invoked by SearchingForProducts; either may be null, and then
		/// nothing happens.
		/// </summary>
		public Action TriggerFullscreen { get; set; }
		public Action DismissFullscreen { get; set; }
		

		private bool _isBusyAddingLayer;
        private bool _isLoading;
        private IEnumerable<ImageProductSensor> _sensors;
        private IEnumerable<ImageProductSection> _sections;
        private IEnumerable<ImageProductSubSection> _imageProducts;
        private ImageProductSensor _selectedSensor;
        private ImageProductSection _selectedSection;
        private ImageProductSubSection _selectedImageProduct;
        /// <summary>
        /// One pseudo-sensor created lazily in Update and reused, so that reference comparisons in
        /// SelectedSensor and in the Sensors filters can recognise it.
        /// </summary>
        private ImageProductSensor _spectralClassificationSensor;
        private bool _searchingForProducts;
        private bool _showProductFinder;
        /// <summary>
        /// Created together with the layout toggle; true selects index 0 (overlay) and false
        /// selects index 1 (side by side).
        /// </summary>
        private Action<bool> _setLayersToOverlay;
        private bool _showSpectralClassification;
        private bool _spectralClassificationBlackBackground;

        public ProductFinderViewModel ProductFinderViewModel { get; private set; }

        /// <summary>
        /// The equality guard means fullscreen is triggered or dismissed only on a real change,
        /// even though the product finder's callback assigns this on every result-list change.
        /// </summary>
        public bool SearchingForProducts
        {
            get => _searchingForProducts;
            set
            {
                if (_searchingForProducts == value)
                {
                    return;
                }

                _searchingForProducts = value;
                if (_searchingForProducts)
                {
                    TriggerFullscreen?.Invoke();
                }
                else
                {
                    DismissFullscreen?.Invoke();
                }
                RaisePropertyChanged(() => SearchingForProducts);
            }
        }


        /// <summary>
        /// Turning the finder off also clears SearchingForProducts, which dismisses fullscreen;
        /// this setter raises no change notification of its own.
        /// </summary>
        public bool ShowProductFinder
        {
            get => _showProductFinder;
            set
            {
                if (value == _showProductFinder)
                {
                    return;
                }
                _showProductFinder = value;
                if (!_showProductFinder)
                {
                    SearchingForProducts = false;
                }
            }
        }

        public ICommand CancelAddLayerCommand => new MvxCommand(CancelAddLayer);
        public virtual ICommand ShowWebsiteCommand { get; }

        /// <summary>
        /// True only when at least one sensor is listed, including the spectral classification
        /// pseudo-sensor when it is present.
        /// </summary>
        public bool CanAddLayer => Sensors != null
            && Sensors.Any();

        public ObservableCollection<OverlayConfiguration> Configurations { get; }

        public string Title => "Layers";

        public bool ShowOpacity { get; private set; }

        public string BoreholeId { get; private set; }
        public string ProjectId { get; private set; }

        public string BoreholeName { get; private set; }
        public string ProjectName { get; private set; }

        public OverlayConfigurationViewModel(IStore<AppState> store, IMvxMessenger messenger, IImageExporter imageExporter, IHaveHdImage haveHdImage, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            Configurations = new ObservableCollection<OverlayConfiguration>();

            _messenger = messenger;
            _imageExporter = imageExporter;
            _haveHdImage = haveHdImage;
            _viewModelLoader = viewModelLoader;
        }

        /// <summary>
        /// Clears the back-reference that OnResume set on the product finder.
        /// </summary>
        public override void OnClose()
        {
            base.OnClose();
            if (ProductFinderViewModel != null)
            {
                ProductFinderViewModel.ConfigurationViewModel = null;
            }
        }

        /// <summary>
        /// Copies each layer's stored 0–1 opacity into its percent field, for example 0.4 becomes
        /// 40.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            foreach (var layer in Configurations)
            {
                layer.Opacity = (int)(layer.ConfiguredLayer.Opacity * 100) ;
            }
            // The product finder is created only once per instance; later resumes reuse it.
            if ( ProductFinderViewModel == null )
            {
                ProductFinderViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ProductFinderViewModel>(), null) as ProductFinderViewModel;
                // Mirrors the finder's result-list visibility into SearchingForProducts, which
                // switches fullscreen.
                ProductFinderViewModel.ShowResultListChanged = () =>
                {
                    SearchingForProducts = ProductFinderViewModel.ShowResultList;
                };

                ProductFinderViewModel.ConfigurationViewModel = this;

                AddChild(ProductFinderViewModel);
            }
        }

        /// <summary>
        /// Loads an edit view model for the given layer and shows it as a dialog; passed to each
        /// OverlayConfiguration as its rename callback.
        /// </summary>
        private void ShowRenameDialog(OverlayConfiguration configuration)
        {
            var vm = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<EditLayerViewModel>(), null) as EditLayerViewModel;
            vm.SetLayer(configuration);
            ShowDialog(vm);
        }

        /// <summary>
        /// Runs on each store state. It resolves the borehole and project, updates the boundary
        /// layer and spectral classification flags, then either rebuilds Configurations or
        /// refreshes HD flags only, fixes up the sensor list, and finally raises change
        /// notifications for every property.
        /// </summary>
        protected override void Update(AppState state)
        {
            BoreholeId = state.NavigationState.BoreholeId;
            // With no borehole selected, nothing else is updated, so all other properties keep
            // their previous values.
            if (BoreholeId == null)
            {
                return;
            }

			ProjectId = state.NavigationState.ProjectId;

            var borehole = AppStateSelectors.GetBoreholeState(state, BoreholeId);
            var project = AppStateSelectors.GetProject(state, ProjectId);

            BoreholeName = borehole?.Name;
            ProjectName = project.Name;

            // BoreholeName can be null here, but ProjectName and the identifiers are already set.
            if (borehole == null)
            {
                return;
            }

			// While data is not yet present, the list is emptied and IsLoading follows whether
			// image products are still being fetched.
			if (!borehole.HasData)
			{
				IsLoading = borehole.ImageProducts.IsFetching;
				Sensors = Enumerable.Empty<ImageProductSensor>();
				Configurations.Clear();
				RaiseAllPropertiesChanged();
				return;
			}

            var sensorsChanged = false;

            // A change of boundary config reference also sets sensorsChanged, so the sensor list
            // is rechecked below.
            var newBoundaryLayer = project.SelectedWorkspace?.BoundaryLayerConfig;
            if (BoundaryLayer != newBoundaryLayer)
            {
                //Decide if the boundary still belong to the current borehole
                if (newBoundaryLayer == null)
                {
                    BoundaryLayer = null;
                }
                else
                {

                    // The boundary layer is kept only if the project's annotation state has group
                    // definitions and this borehole has an annotation group instance for the
                    // boundary's provider; every other path sets it to null.
                    var projectAnnotationState = state.AnnotationState.ProjectAnnotationStates[project._id];
                    if (projectAnnotationState != null)
                    {
                        if (projectAnnotationState.AnnotationGroupDefinitions != null && projectAnnotationState.BoreholeAnnotationStates.ContainsKey(BoreholeId))
                        {
                            if (projectAnnotationState.BoreholeAnnotationStates[BoreholeId].AnnotationGroupInstanceStates.ContainsKey(project.SelectedWorkspace.BoundaryLayerConfig.ProviderId))
                            {
                                BoundaryLayer = newBoundaryLayer;
                                // For example, an opacity of 0.35 gives 35; with no layer, 0 is
                                // used.
                                var newOpacity = (int)((BoundaryLayer?.Opacity ?? 0) * 100);

                                // When the store reports the value the user just set, the pending
                                // marker is cleared; while a user value is still pending,
                                // differing store values are ignored so the slider does not jump
                                // back.
                                if (newOpacity == _ignoreOpacityUntil)
                                {
                                    _ignoreOpacityUntil = double.NaN;
                                }
                                else if (double.IsNaN(_ignoreOpacityUntil) && _opacity != newOpacity)
                                {
                                    // The setter also re-dispatches the value and sets the marker,
                                    // so the marker is reset to NaN right after.
                                    BoundaryLayerOpacity = newOpacity;
                                    _ignoreOpacityUntil = double.NaN;
                                }
                            }
                            else
                            {
                                BoundaryLayer = null;
                            }
                        }
                        else
                        {
                            BoundaryLayer = null;
                        }
                    }
                    else
                    {
                        BoundaryLayer = null;
                    }
                }
                RaisePropertyChanged(() => BoundaryLayer);
                RaisePropertyChanged(() => ShowBoundaryLayer);
                RaisePropertyChanged(() => BoundaryLayerOpacity);
                sensorsChanged = true;
            }

            var newEditingCoreLog = AppStateSelectors.IsAnnotatingOnCore(state);
            if (newEditingCoreLog != EditingCoreLog)
            {
                EditingCoreLog = newEditingCoreLog;
                RaisePropertyChanged(() => EditingCoreLog);
            }

            // A change in classification visibility also forces the sensor list recheck, because
            // the pseudo-sensor is listed only while classification is hidden.
            if (borehole.SpectralClassification.ShowClassification != ShowSpectralClassification)
            {
                _showSpectralClassification = borehole.SpectralClassification.ShowClassification;
                RaisePropertyChanged(() => ShowSpectralClassification);
                sensorsChanged = true;
            }

            if (_spectralClassificationBlackBackground != borehole.SpectralClassification.BlackBackground)
            {
                _spectralClassificationBlackBackground = borehole.SpectralClassification.BlackBackground;
                RaisePropertyChanged(() => SpectralClassificationBlackBackground);
            }

            // This copies the store's percent straight into the field, without going through the
            // dispatching setter.
            if (_spectralClassificationOpacity != (int)(borehole.SpectralClassification.Opacity * 100))
            {
                _spectralClassificationOpacity = (int)(borehole.SpectralClassification.Opacity * 100);
                RaisePropertyChanged(() => SpectralClassificationOpacity);
            }

            var config = Selectors.GetLayerConfigForBorehole(state, BoreholeId);
            if (DidChange(config.LayersChangedDate))
            {

                // Built only once per instance, because later passes find MainActions non-empty,
                // and only when no box is selected.
                if (MainActions.Count == 0
					&& string.IsNullOrWhiteSpace(state.NavigationState.BoxId)) 
					{
						OptionActionsViewModel toggleOptions = null;

						var overlayingOption = new OptionActionsViewModel.OptionAction(
							"/Assets/Icons/layers_18dp.png", 
							() => Dispatch(new OverlayLayersMessage()),
							"Overlay layers"
						);
						
						// Layers that are visible at zero opacity are hidden before switching to
						// side by side.
						var sideBySideLayoutOption = new OptionActionsViewModel.OptionAction(
							"/Assets/Icons/coloumns_18dp.png", 
							() => {
								foreach (var layer in Configurations)
								{
									if(layer.IsVisible && layer.Opacity == 0)
									{
										Dispatch(new HideLayerMessage(layer.ConfiguredLayer.Product.UniqueId));
									}
								}
								Dispatch(new HorizontalStackLayersMessage());
							},
							"View side by side"
						);

						// The first argument is the option shown as selected, taken from the
						// stored layout; the remaining two fix the index order used by
						// _setLayersToOverlay.
						toggleOptions = new OptionActionsViewModel(
							config.SideBySide ? sideBySideLayoutOption : overlayingOption,
							overlayingOption, sideBySideLayoutOption
						);
						MainActions.Add(toggleOptions);
						_setLayersToOverlay = (overlay) => {
							var index = overlay ? 0 : 1;
							toggleOptions.SetSelectedIndex(index);
						};

						CollapsedActions.Clear();

						var showFullBoreholeAction = new CheckActionViewModel()
						{
							IsChecked = config.ShowFullBorehole,
							Name = "Show full borehole",
							IsEnabled = true,
							Checked = value => Dispatch( new MosaicImagesStatusChangedMessage(value))
						};

						CollapsedActions.Add(showFullBoreholeAction);
					}

					// Opacity controls show in overlay mode or whenever a box is selected. For
					// example, SideBySide with no box gives false, and the toggle moves to index
					// 1.
					if(ShowOpacity != (!config.SideBySide || !string.IsNullOrWhiteSpace(state.NavigationState.BoxId)))
                    {
						ShowOpacity = !config.SideBySide || !string.IsNullOrWhiteSpace(state.NavigationState.BoxId);
						_setLayersToOverlay?.Invoke(ShowOpacity);
					}
					
                    // Configurations is rebuilt from scratch, and the borehole's sensor list is
                    // copied so that later filtering does not touch the state's collection.
                    Configurations.Clear();
                    // Collects every layer id in use (the background plus all workspace layers);
                    // each layer's product picker excludes these ids except its own.
                    var availableIds = new List<string>();
                    var btf = new List<ImageProductSensor>();
                    btf.AddRange(borehole.ImageProducts.Sensors);
                    Sensors = btf;

                    sensorsChanged = true;

                    // The layer with Order 0 is treated as the background; it is always added
                    // first and as visible.
                    var backgroundLayer = config
                        .VisibleLayers
                        .FirstOrDefault(x => x.Order == 0);

                    if (backgroundLayer != null)
                    {
                        availableIds.Add(backgroundLayer.Product.UniqueId);
                        // HD availability is asked only when a box is selected; otherwise layers
                        // are marked non-HD.
                        if (state.NavigationState.BoxId != null)
                        {
                            var isHdImageAvailable = _haveHdImage.HasHdImage(backgroundLayer.Product.UniqueId, state.NavigationState.BoxId);
                            AddToConfiguredLayers(backgroundLayer, Sensors, availableIds, isHdImageAvailable, isVisible: true);
                        }
                        else
                        {
                            AddToConfiguredLayers(backgroundLayer, Sensors, availableIds, hd: false, isVisible: true);
                        }
                    }
                    // Workspace layers are taken in ascending Order, or as none when no workspace
                    // or layer list exists.
                    IEnumerable<WorkspaceLayer> workspaceLayers = project.SelectedWorkspace?.Layers?.OrderBy(x => x.Order) ?? Enumerable.Empty<WorkspaceLayer>();
                    foreach (var workspaceSensor in workspaceLayers)
                    {
                        if (!availableIds.Contains(workspaceSensor.UniqueId))
                        {
                            availableIds.Add(workspaceSensor.UniqueId);
                        }
                    }
                    // The background is skipped here because it was already added above.
                    foreach (var workspaceLayer in workspaceLayers.Where(x => x.UniqueId != backgroundLayer?.Product?.UniqueId))
                    {
						var preconfiguredLayer = config.VisibleLayers.FirstOrDefault(x => x.Product.UniqueId == workspaceLayer.UniqueId);
						var isVisible = true;

						// A workspace layer that is not among the visible layers is built from its
						// product, found across all sensors, and added hidden; if no product
						// matches, it is left out.
						if(preconfiguredLayer == null)
						{
							var product = FindProduct(workspaceLayer.UniqueId, btf);

							if (product == null)
							{
								continue;
							}

							preconfiguredLayer = new ConfiguredLayer(product, 0, workspaceLayer.Order, workspaceLayer);
							isVisible = false;
						}
						

						if (state.NavigationState.BoxId != null)
						{
							var isHdImageAvailable = _haveHdImage.HasHdImage(workspaceLayer.UniqueId, state.NavigationState.BoxId);
							AddToConfiguredLayers(preconfiguredLayer, Sensors, availableIds, isHdImageAvailable, isVisible);
						}
						else
						{
							AddToConfiguredLayers(preconfiguredLayer, Sensors, availableIds, hd: false, isVisible);
						}
                    }

                    // Created once, so later rebuilds keep the same instance for reference
                    // comparisons.
                    if (_spectralClassificationSensor == null)
                    {
                        _spectralClassificationSensor = new ImageProductSensor()
                        {
                            DisplayOrder = 100,
                            Name = "Spectral Classification"
                        };
                    }

                    var newOpacity = (int)(borehole.SpectralClassification.Opacity * 100);

                    // Same pending-marker check as for the boundary opacity, using its own marker.
                    if (newOpacity == _ignoreSpectralClassificationOpacityUntil)
                    {
                        _ignoreSpectralClassificationOpacityUntil = double.NaN;
                    }
                    else if (double.IsNaN(_ignoreSpectralClassificationOpacityUntil) && _spectralClassificationOpacity != newOpacity)
                    {
                        SpectralClassificationOpacity = newOpacity;
                    }

                    // From now on, choosing an image product can add a layer.
                    _started = true;

            }
            else
            {
                // Without a layer change, only each layer's HD flag is refreshed for the current
                // box.
                foreach (var config2 in Configurations)
                {
                    if (state.NavigationState.BoxId != null)
                    {
                        var isHdImageAvailable = _haveHdImage.HasHdImage(config2.Product.UniqueId, state.NavigationState.BoxId);
                        config2.ConfiguredLayer.IsHd = isHdImageAvailable;
                    }
                    else
                    {
                        config2.ConfiguredLayer.IsHd = false;
                    }
                }
            }

            // While classification is hidden, the pseudo-sensor is removed and appended again, so
            // it appears exactly once, at the end, as an entry the user can pick to show it.
            if (sensorsChanged)
            {
                if (!_showSpectralClassification)
                {
                    var nextSensors = new List<ImageProductSensor>(Sensors.Where(x => x != _spectralClassificationSensor));
                    if (!_showSpectralClassification)
                    {
                        nextSensors.Add(_spectralClassificationSensor);
                    }

                    Sensors = nextSensors;
                }
            }


            // Mosaic updates and the project/borehole ids are pushed to each layer; rename
            // permission is applied only to deletable layers.
            var mosaicImagesEnabled = string.IsNullOrWhiteSpace(state.NavigationState.BoxId);
            foreach (var c in Configurations)
            {
                c.CanUpdateMosaic = mosaicImagesEnabled;
                c.ProjectId = ProjectId;
                c.BoreholeId = BoreholeId;
                if (c.CanBeDeleted)
                {
                    c.CanRename = state.OverlayState.CanRenameLayer;
                }
            }

            IsLoading = false;
            // The product finder shows only when a sensor is available and the setting does not
            // disable it; hiding it also dismisses fullscreen.
            ShowProductFinder = CanAddLayer && !state.SettingsState.ProductFinderDisabled;

            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Only dispatches the reorder; Configurations changes only when a later Update rebuilds
        /// it.
        /// </summary>
        public void ChangeLayerOrder(OverlayConfiguration dragged, OverlayConfiguration onto)
        {
            Dispatch(new ReorderLayerMessage(dragged.ConfiguredLayer, onto.ConfiguredLayer));
        }

        /// <summary>
        /// Wraps a configured layer in an OverlayConfiguration and appends it. The layer is dropped
        /// without notice if its sensor, its section or its product id cannot be found in the given
        /// sensors.
        /// </summary>
        private void AddToConfiguredLayers(ConfiguredLayer config, IEnumerable<ImageProductSensor> sensors, List<string> ids, bool hd, bool isVisible)
        {
            var sensor = sensors.FirstOrDefault(x => x.Name == config.SensorName);
            if (sensor == null)
            {
                return;
            }

            var section = sensor.Sections.FirstOrDefault(x => x.Name == config.SectionName);
            if (section == null)
            {
                return;
            }

            if (!section.SubSections.Any(x => x.ProductId == config.Product.ProductId))
            {
                return;
            }

            // The layer's choices are its section's products minus those used by other layers. For
            // example, with ids {A, B} and products A, B and C, layer A can choose A or C.
            var configuration = new OverlayConfiguration(
                config,
                section.SubSections.Where(x => config.Product.UniqueId == x.UniqueId || !ids.Contains(x.UniqueId)),
                this,
                _imageExporter,
                ShowRenameDialog,
                () => ShowViewModel<WebsiteWithCloseViewModel>()
            );

            configuration.ConfiguredLayer.IsHd = hd;
            configuration.IsVisible = isVisible;

            Configurations.Add(configuration);

        }

        /// <summary>
        /// Dispatches the chosen product as a new layer and a telemetry event. Whether or not a
        /// product was chosen, busy mode ends and clearing SelectedSensor resets the section and
        /// product pickers.
        /// </summary>
        private void AddLayer()
        {
            if (SelectedImageProduct != null)
            {
                Dispatch(new ShowLayerMessage(ProjectId, BoreholeId, SelectedImageProduct));

                Dispatch(TelemetryActionCreator.StartEvent(
                          "Selected Image Product",
                          new Dictionary<string, IComparable>
                          {
                              { "Project", ProjectName },
                              { "Borehole", BoreholeName },
                              { "Sensor", SelectedImageProduct.SensorName },
                              { "Section", SelectedImageProduct.SectionName },
                              { "Product", SelectedImageProduct.Name }
                          }
                      ));
            }
            IsBusyAddingLayer = false;
            SelectedSensor = null;
        }

        private void CancelAddLayer()
        {
            IsBusyAddingLayer = false;
            SelectedSensor = null;
        }

        /// <summary>
        /// Also raises CanCancel, which depends on this value.
        /// </summary>
        public bool IsBusyAddingLayer
        {
            get { return _isBusyAddingLayer; }
            private set
            {
                _isBusyAddingLayer = value;
                RaisePropertyChanged(() => IsBusyAddingLayer);
                RaisePropertyChanged(() => CanCancel);
            }
        }

        /// <summary>
        /// Cancel is offered while a layer is being picked or while an add error is shown.
        /// </summary>
        public bool CanCancel => IsBusyAddingLayer || !string.IsNullOrWhiteSpace(LayerAddError);

        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// Also raises CanAddLayer, which is derived from the sensor list.
        /// </summary>
        public IEnumerable<ImageProductSensor> Sensors
        {
            get { return _sensors; }
            private set
            {
                _sensors = value;
                RaisePropertyChanged(() => Sensors);
                RaisePropertyChanged(() => this.CanAddLayer);
            }
        }

        public IEnumerable<ImageProductSection> Sections
        {
            get { return _sections; }
            private set
            {
                _sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public IEnumerable<ImageProductSubSection> ImageProducts
        {
            get { return _imageProducts; }
            private set
            {
                _imageProducts = value;
                RaisePropertyChanged(() => ImageProducts);
            }
        }

        /// <summary>
        /// Has no notification of its own; the selection setters clear it and raise its change
        /// themselves.
        /// </summary>
        public string LayerAddError { get; set; }

        /// <summary>
        /// Each selection clears the add error. Null clears the section and product pickers; the
        /// spectral pseudo-sensor shows the classification instead of opening sections; any other
        /// sensor enters busy mode and lists its non-background sections by name.
        /// </summary>
        public ImageProductSensor SelectedSensor
        {
            get { return _selectedSensor; }
            set
            {
                _selectedSensor = value;
                LayerAddError = null;
                var sections = new List<ImageProductSection>();
                if (_selectedSensor == null)
                {
                    SelectedSection = null;
                    Sections = null;
                }
                else if(value == _spectralClassificationSensor)
                {
                    IsBusyAddingLayer = false;
                    SelectedSection = null;
                    Sections = null;

                    Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, true));
                    _showSpectralClassification = true;
                    
                    Sensors = Sensors.Where(x => x != _spectralClassificationSensor).ToList();
                    RaisePropertyChanged(() => Sensors);
                    
                    RaisePropertyChanged(() => ShowSpectralClassification);
                    // The nested set takes the null branch, so the recursion stops there.
                    SelectedSensor = null;

                }
                else
                {
                    IsBusyAddingLayer = true;
                    foreach (var section in _selectedSensor.Sections)
                    {
                        // Background sections are not offered for adding.
                        if (section.IsBackground)
                        {
                            continue;
                        }
                        sections.Add(section);
                    }
                    Sections = sections.OrderBy(x => x.Name);
                }
                RaisePropertyChanged(() => SelectedSensor);
                RaisePropertyChanged(() => LayerAddError);
                RaisePropertyChanged(() => CanCancel);
            }
        }

        /// <summary>
        /// Searches sensors, then sections, then products, and returns the first product whose
        /// UniqueId matches, or null; null sections or sub-section lists are treated as empty.
        /// </summary>
        private ImageProductSubSection FindProduct(string uniqueId, IEnumerable<ImageProductSensor> sensors)
        {
            foreach (var sensor in sensors)
            {
                foreach (var section in sensor.Sections ?? Enumerable.Empty<ImageProductSection>())
                {
                    foreach (var product in section.SubSections ?? Enumerable.Empty<ImageProductSubSection>())
                    {
                        if(product.UniqueId == uniqueId)
                        {
                            return product;
                        }
                    }
                }
            }

            return null;
        }


        public BoundaryViewConfig BoundaryLayer { get; private set; }
        public bool ShowBoundaryLayer => BoundaryLayer != null;
        public bool EditingCoreLog { get; set; }
        public ICommand RemoveBoundaryLayerCommand => new MvxCommand(RemoveBoundaryLayer);
        public ICommand RemoveSpectralClassificationCommand => new MvxCommand(RemoveSpectralClassification);

        /// <summary>
        /// Starts at 50 until the store supplies a boundary opacity.
        /// </summary>
        private int _opacity = 50;
        /// <summary>
        /// NaN means no user-set value is pending; otherwise it holds the percent last set from the
        /// view until Update sees it come back from the store.
        /// </summary>
        private double _ignoreOpacityUntil = double.NaN;
        public int BoundaryLayerOpacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                // Marks the value as pending so that Update ignores older store values; for
                // example, 70 is dispatched as 0.7.
                _ignoreOpacityUntil = _opacity;
                Dispatch(new ChangeBoundaryLayerOpacity(null, _opacity / 100.0));
            }
        }

        public bool ShowSpectralClassification
        {
            get => _showSpectralClassification;
        }

        /// <summary>
        /// Same pending-value scheme as the boundary opacity, with its own marker.
        /// </summary>
        private int _spectralClassificationOpacity = 50;
        private double _ignoreSpectralClassificationOpacityUntil = double.NaN;
        public int SpectralClassificationOpacity
        {
            get => _spectralClassificationOpacity;
            set
            {
                _spectralClassificationOpacity = value;
                _ignoreSpectralClassificationOpacityUntil = _spectralClassificationOpacity;
                Dispatch(new ChangeSpectralClassificationOpacity(_spectralClassificationOpacity / 100.0));
            }
        }

        public bool SpectralClassificationBlackBackground
        {
            get => _spectralClassificationBlackBackground;
            set
            {
                _spectralClassificationBlackBackground = value;
                Dispatch(new ChangeSpectralClassificationBackgroundColor(_spectralClassificationBlackBackground));
            }
        }

        /// <summary>
        /// The provider id is null-propagated, so the message is dispatched even when no boundary
        /// layer is set.
        /// </summary>
        private void RemoveBoundaryLayer()
        {
            Dispatch(new RemoveBoundaryLayerMessage(BoundaryLayer?.ProviderId, ProjectId));
        }
        
        /// <summary>
        /// Dispatches the hide message, then appends the pseudo-sensor back to the list so it can
        /// be picked again, and resets the sensor picker.
        /// </summary>
        private void RemoveSpectralClassification()
        {
            Dispatch(new ShowSpectralClassificationMessage(ProjectId, BoreholeId, false));
            _showSpectralClassification = false;
            
            // This creates a overhead of cosy refreshhing but it creates a better image.
            // Setting Sensors to Enumerable empty seems to help, however.
            var tempSensors = new List<ImageProductSensor>(Sensors);
            tempSensors.Add(_spectralClassificationSensor);
            Sensors = Enumerable.Empty<ImageProductSensor>();
            Sensors = tempSensors;

            RaisePropertyChanged(() => ShowSpectralClassification);
            SelectedSensor = null;
        }

        /// <summary>
        /// Null clears the product list and the selected product; otherwise the section's products
        /// are listed ordered by AliasName.
        /// </summary>
        public ImageProductSection SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                _selectedSection = value;
                if (_selectedSection == null)
                {
                    ImageProducts = null;
                    SelectedImageProduct = null;
                }
                else
                {
                    ImageProducts = _selectedSection.SubSections.OrderBy(x => x.AliasName);
                }
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        /// <summary>
        /// Choosing a product adds it as a layer at once, but only after the first rebuild; a
        /// product whose UniqueId already has a layer sets LayerAddError instead of being added.
        /// </summary>
        public ImageProductSubSection SelectedImageProduct
        {
            get { return _selectedImageProduct; }
            set
            {
                _selectedImageProduct = value;
				LayerAddError = null;
                if (_selectedImageProduct != null && _started)
                {
                    if (!Configurations.Any(x => x.ConfiguredLayer?.Product?.UniqueId == _selectedImageProduct.UniqueId))
                    {
                        AddLayer();
                    }
                    else
                    {
                        LayerAddError = "The selected layer has already been added.";
                    }
                }
                RaisePropertyChanged(() => SelectedImageProduct);
                RaisePropertyChanged(() => LayerAddError);
                RaisePropertyChanged(() => CanCancel);
            }
        }

        public Action ActionsChanged { get; set; }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool StaysOpen => true;
    }
}
