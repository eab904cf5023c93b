/*
 * Drives the classification preview side panel from the Redux-style store. Each Update first syncs
 * the project and borehole ids from navigation state. It then reads that borehole's spectral
 * classification state and either shows an empty-state message or publishes the mineral legend
 * collection for the selected filter. ReloadMinerals, AddMineralLegend and SelectMineralLegend put
 * the ids and filter captured during Update into the actions they dispatch, so they send nulls
 * until an Update has got past the id checks. Start loads a toolbar view model and registers it as
 * a child component.
 */
using System;
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.SpectralOperations;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Selectors;
using Mitatix.App.Common.General;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationPreviewSidePanelViewModel : MvxComponent<AppState>

    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Public mutable field, overwritten on every Update that finds both project and borehole,
        /// including with null when no filter is selected.
        /// </summary>
        public SpectralClassificationFilter selectedSpectralClassificationFilter;
        
        public ClassificationToolbarSidePanelViewModel Toolbar { get; private set; }
        public string BoxId { get; set; }
        public string EmptyMineralGroupsMessage { get; private set; }
        public MvxObservableCollection<EditableMineralClassMappingDisplay> MineralLegends { get; private set; } = new MvxObservableCollection<EditableMineralClassMappingDisplay>();

        public ClassificationPreviewSidePanelViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // Loader is get-only, so this one instance is the one whose ErrorMessage
            // UpdatedMineralLegends sets and clears.
            Loader = new LoaderViewModel(null)
            {
                CanRetry = false
            };
            _viewModelLoader = viewModelLoader;

        }


        /// <summary>
        /// Set true only when the selected filter's legend list exists but is empty, and false when
        /// it has entries; the change is announced at the end of UpdatedMineralLegends, not by this
        /// setter.
        /// </summary>
        public bool CanReloadClassificationMappings { get; set; }

        /// <summary>
        /// Each read builds a new command object; it reloads using the ids and filter last captured
        /// by Update.
        /// </summary>
        public ICommand ReloadClassificationMappingsCommand => new MvxCommand(() => ReloadMinerals());

        public void ReloadMinerals()
        {
            Dispatch(ActionCreator.ReloadClassificationMappings(_projectId, _boreholeId,selectedSpectralClassificationFilter));
        }

        public void AddMineralLegend(EditableMineralClassMappingDisplay mineralLegend)
        {
            Dispatch(new SelectAddMineralLegend(_boreholeId, mineralLegend));
        }

        public void SelectMineralLegend(EditableMineralClassMappingDisplay mineralLegend)
        {
            Dispatch(new SelectMineralLegend(_boreholeId, mineralLegend));
        }

        public override void Start()
        {
            
            // The as cast gives null rather than throwing if the loader returns another type.
            Toolbar = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ClassificationToolbarSidePanelViewModel>(), null) as
                ClassificationToolbarSidePanelViewModel;
            AddChild(Toolbar); 
            base.Start();
        }

        public bool HasSpectralEditorRole { get; private set; }


        public void Init(string boxId)
        {

        }

        /// <summary>
        /// Called at the top of every Update; acts only when navigation points at a different
        /// project or borehole.
        /// </summary>
        private void Initialize(AppState state)
        {
            // Because && binds tighter than ||, this returns when both ids already match
            // navigation, or when either navigation id is null, so a null id keeps the previous
            // borehole. Example: stored P1/B1 with navigation P1/B2 passes through and switches to
            // B2.
            if (_projectId == state.NavigationState.ProjectId && _boreholeId == state.NavigationState.BoreholeId || state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null)      
            {
                return;
            }

            _boreholeId = state.NavigationState.BoreholeId;
            _projectId = state.NavigationState.ProjectId;

            var project = AppStateSelectors.GetProject(state, _projectId);
            if (project != null)
            {
                // Recomputed only when the ids change and the project is found; a missing
                // PermissionSet yields false, and a missing project keeps the earlier value.
                HasSpectralEditorRole = project.PermissionSet?.CanEditSpectralClassification == true;
            }
        }

        protected override void Update(AppState appState)
        {
            Initialize(appState);

            // Lookups use the ids just synced, so while navigation holds a null id the panel keeps
            // reading the previously selected borehole.
            var project = AppStateSelectors.GetProject(appState, _projectId);
            var borehole = AppStateSelectors.GetBoreholeState(appState, _boreholeId);
            if (borehole == null || project == null)
            {
                return;
            }

            var state = borehole.SpectralClassification;

            // Stored before the null check so ReloadMinerals dispatches the current filter, even
            // when that is null.
            selectedSpectralClassificationFilter = state.SelectedSpectralClassificationFilter.Object;
            

            // With no selection the message is shown and all legend updates are skipped, so
            // MineralLegends keeps its previous contents.
            if (state.SelectedSpectralClassificationFilter.Object == null)
            {
                EmptyMineralGroupsMessage = $"No classification mappings found";
                RaisePropertyChanged(() => EmptyMineralGroupsMessage);
                return;
            }

            // Uses a different key string from the filter check further down.
            if ( DidChange(state.SelectedSpectralClassificationFilter.LastUpdated, "state.SelectedSomLevelOrSensorLastUpdated"))
            {
                var range = state.EditableMineralClassMappings.Object?.GetRange(state.SelectedSpectralClassificationFilter
                    .Object);
                
                // Only entries whose HasData has no value count as lacking data. All is also true
                // on an empty list, so an empty range reports 0 mappings and returns here.
                // Example: three entries all with HasData null give the message with 3.
                if (range != null && range.All(x => !x.HasData.HasValue))
                {
                    EmptyMineralGroupsMessage = $"We've found {range.Count} mineral mappings, but none have data";
                    RaisePropertyChanged(() => EmptyMineralGroupsMessage);
                    return;
                }
            }

            // This runs only when the mappings or filter timestamp changes. Any returns above can delay it
            // to a later update.
            if (DidChange(state.EditableMineralClassMappings.LastUpdated, "state.MineralLegendsLastUpdated") | DidChange(state.SelectedSpectralClassificationFilter.LastUpdated, "state.MineralLegendsFilterLastUpdated"))
            {
                // The condition above uses the non-short-circuiting |, so both DidChange calls are
                // evaluated on every pass even when the first already reports a change.
                UpdatedMineralLegends(state);
            }
        }

        /// <summary>
        /// A missing dictionary and a filter with no entry both give a null range, which leaves
        /// MineralLegends unchanged.
        /// </summary>
        private void UpdatedMineralLegends(SpectralClassificationState state)
        {
            var range = state.EditableMineralClassMappings.Object?.GetRange(state.SelectedSpectralClassificationFilter.Object);
            if (range == null)
            {
                EmptyMineralGroupsMessage = "No minerals found for selected filter";
                RaisePropertyChanged(() => EmptyMineralGroupsMessage);
                return;
            }

            // Assigns the collection stored in state itself, so later Add and Remove calls on that
            // observable collection reach the bound list without another assignment.
            MineralLegends = range;
            if (!MineralLegends.Any())
            {
                // An entry that exists but holds no items is treated as an error and enables the
                // reload command.
                EmptyMineralGroupsMessage = "Could not find mineral information";
                RaisePropertyChanged(() => EmptyMineralGroupsMessage);
                Loader.ErrorMessage = "Could not find mineral information";
                CanReloadClassificationMappings = true;
            }
            else
            {
                // Clears any error left by an earlier empty result.
                Loader.ErrorMessage = null;
                CanReloadClassificationMappings = false;
            }


            RaisePropertyChanged(() => MineralLegends);
            RaisePropertyChanged(() => CanReloadClassificationMappings);
        }


        public LoaderViewModel Loader { get; }
    }
}
