/*
 * View model for the "Layers" panel of the masking screens. On each `Update` it reads the current
 * borehole's layer configuration from the masking state and wraps each layer in a
 * `MaskingOverlayConfiguration`. Each layer is matched by sensor name, section name and product id
 * against the borehole's image products, and layers with no match are dropped. The list is rebuilt
 * only when `LayersChangedDate` changes. A single action lets the user switch between overlay and
 * side-by-side views. `OnResume` copies each layer's stored opacity back into its item as a
 * percentage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.ImageProduct.DataTransferObject;
using Mitatix.App.Common.Components.Masking.Image;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.ViewModels.Actions;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.Masking.MaskingLayers
{
    /// <summary>
    /// Doubles as an `IActionableViewModel`, so its `MainActions` and `CollapsedActions` lists
    /// supply the panel's action buttons.
    /// </summary>
    public class MaskingOverlayConfigurationViewModel : MvxComponent<AppState>, IActionableViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IImageExporter _imageExporter;
        private bool _isBusyAddingLayer;
        private bool _isLoading;

        public MaskingOverlayConfigurationViewModel(IStore<AppState> store, IMvxMessenger messenger, IImageExporter imageExporter) : base(store)
        {
            Configurations= new ObservableCollection<MaskingOverlayConfiguration>();
            _messenger = messenger;
            _imageExporter = imageExporter;
        }

        public Action ActionsChanged { get; set; }
        public bool StaysOpen => true;
        public ObservableCollection<object> MainActions { get; } = new ObservableCollection<object>();
        public ObservableCollection<object> CollapsedActions { get; } = new ObservableCollection<object>();
        
        public ObservableCollection<MaskingOverlayConfiguration> Configurations { get; }
        public string Title => "Layers";

        public bool ShowOpacity { get; private set; }
        public bool ShowMaskOverlay { get; private set; }

        public override Task Initialize()
        {

            return base.Initialize();
        }

        /// <summary>
        /// Stored opacity is a fraction, while the item shows a whole percentage that the `int`
        /// cast truncates. For example, 0.456 becomes 45.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            foreach (var configuration in Configurations)
            {
                configuration.Opacity = (int)(configuration.ConfiguredLayer.Opacity * 100);
            }
        }

        /// <summary>
        /// Leaves the current state alone when no borehole is selected or its state is missing.
        /// When the borehole has no data yet, the list is emptied and `IsLoading` follows the image
        /// product fetch.
        /// </summary>
        protected override void Update(AppState appState)
        {
            var maskingState = appState.MaskingState;
            var boreholeId = appState.NavigationState.BoreholeId;

            if (boreholeId == null)
            {
                return;
            }

            var boreholeState = appState.GetBoreholeState(boreholeId);
           
            if (boreholeState == null)
            {
                return;
            }

            if (!boreholeState.HasData)
            {
                IsLoading = boreholeState.ImageProducts.IsFetching;
                Configurations.Clear();
                RaiseAllPropertiesChanged();
                return;
            }

            var maskingOverlayState = maskingState.GetLayerConfigForBorehole(boreholeId);

            // `DidChange` compares against the last value seen under this key. Items are rebuilt
            // only when the layers were changed, and otherwise the existing items stay as they
            // are.
            if (DidChange(maskingOverlayState.LayersChangedDate, "AppState.MaskingState.OverlayState.LayersChangedDate"))
            {
                // The view toggle is added only once, and only while no box is selected. It starts
                // on side-by-side when `NotOverlay` is set, and on overlay otherwise.
                if (MainActions.Count == 0 && string.IsNullOrWhiteSpace(appState.NavigationState.BoxId))
                {
                    var topActionButton = new OptionActionsViewModel.OptionAction("/Assets/Icons/layers_18dp.png",
                        () => { Dispatch(new OverlayLayersMessage()); }, "Overlay layers");
                    var withMaskActionButton = new OptionActionsViewModel.OptionAction("/Assets/Icons/coloumns_18dp.png",
                        () => { Dispatch(new HorizontalStackLayersMessage()); }, "View side by side");
                    var actionButton = new OptionActionsViewModel(maskingOverlayState.NotOverlay ? withMaskActionButton : topActionButton, new[] { topActionButton, withMaskActionButton });

                    MainActions.Add(actionButton);
                }

                // Opacity shows in overlay mode or whenever a box is selected. The mask overlay
                // option appears only when layers are side by side during core mask editing.
                ShowOpacity = (!maskingOverlayState.NotOverlay || !string.IsNullOrWhiteSpace(appState.NavigationState.BoxId));
                ShowMaskOverlay = maskingOverlayState.NotOverlay && appState.NavigationState.CurrentlyEditing == NavigationState.EditingState.CoreMaskEditing;

                // Clearing first means layers removed from the state also disappear from the list.
                Configurations.Clear();
                foreach (var config in maskingOverlayState.ConfiguredLayers)
                {
                    var sensors = boreholeState.ImageProducts.Sensors;
                    AddToConfiguredLayers(config, sensors);
                }
            }
            // Reached whenever the borehole has data, including when the layers did not change, so
            // a previous loading flag is cleared.
            IsLoading = false;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Layers whose sensor, section or product id is no longer in the image products are
        /// skipped without any error. Each new item gets all subsections of the matched section,
        /// not only the configured product.
        /// </summary>
        private void AddToConfiguredLayers(MaskedConfiguredLayer config, IEnumerable<ImageProductSensor> sensors)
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

            var newConfig = new MaskingOverlayConfiguration(config, section.SubSections, this, _imageExporter);
            Configurations.Add(newConfig);
        }

        /// <summary>
        /// Setters raise change notifications, so bound views update without a full
        /// `RaiseAllPropertiesChanged`.
        /// </summary>
        public bool IsBusyAddingLayer
        {
            get { return _isBusyAddingLayer; }
            private set
            {
                _isBusyAddingLayer = value;
                RaisePropertyChanged(() => IsBusyAddingLayer);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }
    }
}
