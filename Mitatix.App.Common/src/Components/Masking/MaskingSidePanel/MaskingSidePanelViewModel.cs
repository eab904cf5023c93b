/*
 * Side panel of collapsible sections built from store state, each held as a PanelDisplayModel in
 * ActiveViews. Start adds four fixed configuration panels, and each Update adds or removes an
 * "Errors" panel and diffs the configured layers to add or remove heat-map and mineral-legend
 * panels. Expand flags are kept in the store by section title: ToggleVisibility dispatches
 * changes, and UpdateExpandedState applies stored flags back to the panels. Child view models that
 * are IPausable are registered as children for as long as their panel is shown.
 */
namespace Mitatix.App.Common.Components.Masking.MaskingSidePanel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Mitatix.App.Common.Components.Masking.Image;
    using Mitatix.App.Common.Components.Masking.MaskBoxSelectionFilter;
    using Mitatix.App.Common.Components.Masking.MaskingLayers;
    using Mitatix.App.Common.Components.Masking.MaskQuickPassQaqcSidePanelItem;
    using Mitatix.App.Common.Components.Masking.QualityAssurance;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
    using Mitatix.App.Common.Redux;
    using Mitatix.App.Common.Services.Image;
    using Mitatix.App.Common.ViewModels;

    using MvvmCross.Core.ViewModels;

    public class MaskingSidePanelViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _loader;

        private MaskingOverlayConfigurationViewModel _overlayConfig;
        private MaskBoxDisplayFilterViewModel _filterConfig;
        private MaskQualityAssuranceViewModel _qaqcConfig;
        private MaskQuickPassQaqcSidePanelItemViewModel _quickPass;
        private LayerDownloadInfoViewModel _layerInfoViewModel;
        private MineralLegendViewModel _mineralLegend;
        /// <summary>
        /// Change stamps from the last handled state; both start at default(DateTime), so a first
        /// state carrying default dates counts as unchanged.
        /// </summary>
        private DateTime _previousLayerDate;
        private DateTime _previousSidePanelDate;
        private PanelDisplayModel _layerInfoPanel;

        /// <summary>
        /// Starts empty rather than null, so Contains and the diff loops in Update need no null
        /// check.
        /// </summary>
        private ConfiguredLayer[] _displayingLayers = new ConfiguredLayer[0];
        public ObservableCollection<PanelDisplayModel> ActiveViews { get; } = new ObservableCollection<PanelDisplayModel>();

        public MaskingSidePanelViewModel(IStore<AppState> store, IMvxViewModelLoader loader)
            : base(store)
        {
            this._loader = loader;
            this._layerInfoViewModel = new LayerDownloadInfoViewModel(store);
        }

        public override void Start()
        {
            base.Start();
            // The four panels are appended in this order, which is their order in ActiveViews.
            this._overlayConfig = this._loader.LoadViewModel(new MvxViewModelRequest<MaskingOverlayConfigurationViewModel>(null, null), null) as MaskingOverlayConfigurationViewModel;
            this._filterConfig = this._loader.LoadViewModel(new MvxViewModelRequest<MaskBoxDisplayFilterViewModel>(null, null), null) as MaskBoxDisplayFilterViewModel;
            this._qaqcConfig = this._loader.LoadViewModel(new MvxViewModelRequest<MaskQualityAssuranceViewModel>(null, null), null) as MaskQualityAssuranceViewModel;
            this._quickPass = this._loader.LoadViewModel(new MvxViewModelRequest<MaskQuickPassQaqcSidePanelItemViewModel>(null, null), null) as MaskQuickPassQaqcSidePanelItemViewModel;

            this.AddViewModel(
                this._overlayConfig,
                this._overlayConfig.Title);
            this.AddViewModel(
                this._filterConfig,
                this._filterConfig.Title);
            this.AddViewModel(
                this._qaqcConfig,
                this._qaqcConfig.Title);
            this.AddViewModel(
                this._quickPass,
                this._quickPass.Title);

            this.RaiseAllPropertiesChanged();
        }

        protected override void Update(
            AppState appState)
        {
            var maskingState = appState.MaskingState;
            // The error panel exists only while either failed-download list has entries; the null
            // check keeps repeated updates from adding it twice.
            if (appState.LayerDownloadInfo.FailedDownloads.Any()
                || appState.LayerDownloadInfo.HdFailedDownloads.Any())
            {
                if (this._layerInfoPanel == null)
                {
                    this._layerInfoPanel = this.AddViewModel(this._layerInfoViewModel, "Errors");
                    // A new PanelDisplayModel starts expanded, so this toggle collapses it and
                    // dispatches SidePanelExpandChange("Errors", false).
                    this.ToggleVisibility(this._layerInfoPanel);
                }
            }
            else if (this._layerInfoPanel != null)
            {
                this.RemoveViewModel(this._layerInfoPanel.ViewModel);
                this._layerInfoPanel = null;
            }

            var layers = Masking.Selectors.GetDefaultLayerConfig(maskingState);

            // When the layer stamp is unchanged, only expand flags may need syncing, and only when
            // the side panel stamp moved.
            if (this._previousLayerDate == layers.LayersChangedDate)
            {
                if (this._previousSidePanelDate != maskingState.SidePanelState.ChangedDate)
                {
                    this._previousSidePanelDate = maskingState.SidePanelState.ChangedDate;
                    this.UpdateExpandedState(maskingState.SidePanelState);
                }
                return;
            }
            // Recorded before the empty check below, so an empty configuration is not rechecked
            // until its stamp changes.
            this._previousLayerDate = layers.LayersChangedDate;

            // Reuses the array when it already is one, copies any other sequence, and falls back
            // to empty when ConfiguredLayers is null.
            var currentLayers = layers.ConfiguredLayers as ConfiguredLayer[] ?? layers.ConfiguredLayers?.ToArray() ?? new ConfiguredLayer[0];
            // With no layers and nothing displayed there is nothing to add or remove.
            if (!currentLayers.Any() && !this._displayingLayers.Any())
            {
                // No active layers.
                return;
            }

            // Example diff: displaying [A, B] with current [B, C] removes A's heat map and legend
            // entry, skips B because it is already displayed, and adds panels for C.
            foreach (var oldLayer in this._displayingLayers)
            {
                if (!currentLayers.Contains(oldLayer))
                {
                    // Something needs to be removed
                    this.RemoveHeatMap(oldLayer);
                    this.RemoveMineralLegend(oldLayer);
                }
            }

            foreach (var layer in currentLayers)
            {
                this.EnsurePanelIsPresentForLayer(layer);
            }

            // This must be replaced only after the add loop, because EnsurePanelIsPresentForLayer
            // checks the old list to skip layers already shown.
            this._displayingLayers = currentLayers;
            this.UpdateExpandedState(maskingState.SidePanelState);
        }


        /// <summary>
        /// Titles missing from ProductExpandState keep their flag. Setting IsExpanded directly
        /// dispatches nothing, so applying stored state does not feed back into the store.
        /// </summary>
        private void UpdateExpandedState(MaskingSidePanelState state)
        {
            foreach (var panel in this.ActiveViews)
            {
                if (state.ProductExpandState.ContainsKey(panel.Title))
                {
                    panel.IsExpanded = state.ProductExpandState[panel.Title];
                }
            }

            this.RaisePropertyChanged(() => this.HasCollaped);
            this.RaisePropertyChanged(() => this.Width);
            this.RaisePropertyChanged(() => this.IsExpanded);
        }

        private void EnsurePanelIsPresentForLayer(
            ConfiguredLayer layer)
        {
            if (this._displayingLayers.Contains(layer))
            {
                return;
            }

            this.AddPanelForLayer(layer);
        }

        private void AddPanelForLayer(
            ConfiguredLayer layer)
        {
            // Layer types other than mineral legend and heat map get no panel.
            if (layer.Type == IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ProductType.MineralLegend)
            {
                this.AddMineralLegend(layer);
            }
            else if (layer.Type == IXTADOR.Shared.Services.ImageProduct.DataTransferObject.ProductType.HeatMap)
            {
                this.AddHeatMap(layer);
            }
        }

        /// <summary>
        /// All mineral-legend layers share one panel: the first such layer loads it and adds it to
        /// ActiveViews, and later ones only add their legend to it.
        /// </summary>
        private void AddMineralLegend(
            ConfiguredLayer layer)
        {
            if (this._mineralLegend == null)
            {
                this._mineralLegend = this._loader.LoadViewModel(
                    new MvxViewModelRequest<MineralLegendViewModel>(null, null),
                    null) as MineralLegendViewModel;
                // If loading fails, the field stays null and the next mineral layer tries to load
                // it again.
                if (this._mineralLegend != null)
                {
                    this._mineralLegend.AddLegendForLayer(layer);
                    this.AddViewModel(
                        this._mineralLegend,
                        this._mineralLegend.Title);
                }
            }
            else
            {
                this._mineralLegend.AddLegendForLayer(layer);
            }
            this.RaiseAllPropertiesChanged();
        }

        private void RemoveMineralLegend(
            ConfiguredLayer layer)
        {
            if (this._mineralLegend == null)
            {
                // Never displayed to start with.
                return;
            }

            if (this._mineralLegend != null)
            {
                this._mineralLegend.RemoveLegendForLayer(layer);
                // The shared panel is removed only after its last layer legend goes; for example,
                // with two legend layers, removing one keeps the panel.
                if (this._mineralLegend.LayerLegends.Count == 0)
                {
                    this.RemoveViewModel(this._mineralLegend);
                    this._mineralLegend = null;
                }
            }

            this.RaiseAllPropertiesChanged();
        }

        private void AddHeatMap(
            ConfiguredLayer configuredLayer)
        {
            // The sensor enum goes as its integer text and the product id as-is, through the
            // request bundle.
            var viewModel = this._loader.LoadViewModel(
                new MvxViewModelRequest<HeatMapViewModel>(
                    new MvxBundle(
                        new System.Collections.Generic.Dictionary<string, string>
                            {
                                {
                                    "sensor",
                                    ((int)configuredLayer.Product.Sensor).ToString()
                                },
                                {
                                    "productId",
                                    configuredLayer.Product.ProductId
                                }
                            }),
                    null),
                null) as HeatMapViewModel;
            // A failed load adds nothing, so that layer has no heat-map panel.
            if (viewModel == null)
            {
                return;
            }

            // Stored so RemoveHeatMap can later find this panel by its layer.
            viewModel.Layer = configuredLayer;
            // The title is the layer's SubSectionName plus " Legend", for example "Upper" becomes
            // "Upper Legend". Expand flags are keyed by this title.
            this.AddViewModel(viewModel, string.Concat(configuredLayer.SubSectionName, " Legend"));
        }

        private void RemoveHeatMap(
            ConfiguredLayer layer)
        {
            // Iterates a copy because RemoveViewModel changes ActiveViews, and changing an
            // ObservableCollection while enumerating it throws.
            foreach (var model in this.ActiveViews.ToList())
            {
                var heatMap = model.ViewModel as HeatMapViewModel;
                if (heatMap == null)
                {
                    continue;
                }

                // Every heat-map panel whose layer matches under == is removed, not just the first
                // one.
                if (heatMap.Layer == layer)
                {
                    this.RemoveViewModel(heatMap);
                }
            }
        }

        /// <summary>
        /// IsExpanded is true if any panel is open, and HasCollaped is true if any panel is closed,
        /// so both can be true at once. Width follows IsExpanded: for example, three panels all
        /// collapsed give IsExpanded false and Width 30, and one open panel gives 450.
        /// </summary>
        public bool IsExpanded => this.ActiveViews.Any(x => x.IsExpanded);
        public int Width => this.IsExpanded ? 450 : 30;
        public bool HasCollaped => this.ActiveViews.Any(x => !x.IsExpanded);

        public void ToggleVisibility(
            PanelDisplayModel viewModel)
        {
            viewModel.IsExpanded = !viewModel.IsExpanded;
            // Records the new flag under the panel's title so later UpdateExpandedState calls keep
            // it.
            this.Dispatch(new SidePanelExpandChange(viewModel.Title, viewModel.IsExpanded));

            this.RaisePropertyChanged(() => this.HasCollaped);
            this.RaisePropertyChanged(() => this.Width);
            this.RaisePropertyChanged(() => this.IsExpanded);
        }

        /// <summary>
        /// A null view model adds nothing and returns null. Otherwise the new entry points back to
        /// this panel through Delegate so its ToggleVisibility command can call in.
        /// </summary>
        public PanelDisplayModel AddViewModel(
            object viewModel,
            string title)
        {
            if (viewModel == null)
            {
                return null;
            }

            var newdisplay = new PanelDisplayModel()
                                 {
                                     Title = title,
                                     ViewModel = viewModel,
                                     Delegate = this
                                 };
            this.ActiveViews.Add(newdisplay);

            this.RaisePropertyChanged(() => this.HasCollaped);
            this.RaisePropertyChanged(() => this.Width);
            this.RaisePropertyChanged(() => this.IsExpanded);

            var pausable = viewModel as IPausable;
            if (pausable != null)
            {
                this.AddChild(pausable);
            }
            return newdisplay;
        }

        public void RemoveViewModel(
            object toRemove)
        {
            // Matches by reference, because both sides are typed object, and removes only the
            // first match; an unknown view model is ignored.
            var existing = this.ActiveViews.FirstOrDefault(x => x.ViewModel == toRemove);
            if (existing == null)
            {
                return;
            }

            var pausable = existing.ViewModel as IPausable;
            if (pausable != null)
            {
                this.RemoveChild(pausable);
            }
            this.ActiveViews.Remove(existing);
        }
    }

    /// <summary>
    /// One side-panel entry: its title, the hosted view model, its expanded flag, and a toggle
    /// command that goes through the owning side panel.
    /// </summary>
    public class PanelDisplayModel : MvxNotifyPropertyChanged
    {
        private MaskingSidePanelViewModel _delegate;
        public MaskingSidePanelViewModel Delegate
        {
            get
            {
                return this._delegate;
            }

            set
            {
                if (object.Equals(this._delegate, value))
                {
                    return;
                }

                this._delegate = value;
                // ToggleVisibility is derived from Delegate, so views bound to the command are
                // also told it changed.
                this.RaisePropertyChanged(() => this.ToggleVisibility);
                this.RaisePropertyChanged(() => this.Delegate);
            }
        }

        private bool _isExpaned;
        public bool IsExpanded
        {
            get
            {
                return this._isExpaned;
            }

            set
            {
                if (this._isExpaned == value) return;
                this._isExpaned = value;
                this.RaisePropertyChanged(() => this.IsExpanded);
                this.RaisePropertyChanged(() => this.IsExpanded);
            }
        }

        public PanelDisplayModel()
        {
            // Every new panel starts expanded.
            this.IsExpanded = true;
        }

        private string _title;
        public string Title
        {
            get
            {
                return this._title;
            }

            set
            {
                if (string.Equals(this._title, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Each read builds a new command, which calls Delegate.ToggleVisibility with this entry;
        /// Delegate must be set before the command runs.
        /// </summary>
        public MvxCommand ToggleVisibility
            => new MvxCommand(() => this.Delegate.ToggleVisibility(this));

        private object _viewModel;
        public object ViewModel
        {
            get
            {
                return this._viewModel;
            }

            set
            {
                if (object.Equals(this._viewModel, value))
                {
                    return;
                }

                this._viewModel = value;
                this.RaisePropertyChanged(() => this.ViewModel);
            }
        }
    }
}
