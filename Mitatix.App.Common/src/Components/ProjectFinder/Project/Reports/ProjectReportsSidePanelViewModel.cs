/*
 * Side panel that wraps arbitrary view models in titled panel display models and tracks which are
 * expanded. AddViewModel and RemoveViewModel maintain ActiveViews and attach or detach IPausable
 * view models as child components. Expand state flows both ways: ToggleVisibility flips a panel
 * and dispatches SidePanelExpandChange, and Update copies the store's per-title expand map back
 * onto the panels. IsExpanded, Width and HasCollaped are computed from the panels, so changes
 * raise notifications for them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Layers;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Reports
{
    public class ProjectReportsSidePanelViewModel : MvxComponent<AppState>, IPanelDelegate
    {
        public PanelDisplayModel FocusModel { get; set; }

        /// <summary>
        /// The splitter needs both a focus model and at least one expanded panel.
        /// </summary>
        public bool ShowSplitter => FocusModel != null && ActiveViews.Any(x => x.IsExpanded);

        public bool FocusModelEnabled { get; set; }

        public PanelDisplayModel FullScreenModel { get; set; }

        public void ShowFullScreen(PanelDisplayModel panelDisplayModel)
        {
            FullScreenModel = panelDisplayModel;
            RaisePropertyChanged(() => FullScreenModel);
        }

        public void RestoreView()
        {
            FullScreenModel = null;
            RaisePropertyChanged(() => FullScreenModel);
        }

        public ObservableCollection<PanelDisplayModel> ActiveViews { get; } =
            new ObservableCollection<PanelDisplayModel>();

        public ProjectReportsSidePanelViewModel(IStore<AppState> store) : base(store)
        {

        }

        protected override void Update(AppState state)
        {
            var projectId = state.NavigationState.ProjectId;
            var boreholeId = state.NavigationState.BoreholeId;

            // Without a selected project there is nothing to sync, so panels keep their current
            // state.
            if (string.IsNullOrEmpty(projectId)) return;

            var project = AppStateSelectors.GetProject(state, projectId);
            var borehole = AppStateSelectors.GetBoreholeState(state, boreholeId);

            if (project == null) return;

            // Expand state is only reapplied once both the project and the borehole resolve from
            // the store.
            if (borehole == null) return;

            UpdateExpandedState(state.SidePanelState);
        }

        void UpdateExpandedState(SidePanelState state)
        {
            foreach (var viewModel in ActiveViews)
            {
                // Panels whose title has no stored entry keep their current state; panels sharing
                // a title get the same value.
                if (state.ProductExpandState.ContainsKey(viewModel.Title))
                {
                    viewModel.IsExpanded = state.ProductExpandState[viewModel.Title];
                }
            }

            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
        }

        public bool IsExpanded => ActiveViews.Any(x => x.IsExpanded) || FocusModel != null;
        /// <summary>
        /// For example, one expanded panel or a set FocusModel gives 450; all panels collapsed and
        /// no focus model gives 30.
        /// </summary>
        public int Width => IsExpanded ? 450 : 30;
        /// <summary>
        /// True when at least one panel is collapsed; an empty ActiveViews gives false.
        /// </summary>
        public bool HasCollaped => ActiveViews.Any(x => x.IsExpanded == false);

        public void ToggleVisibility(PanelDisplayModel viewModel)
        {
            viewModel.IsExpanded = !viewModel.IsExpanded;

            // The new value goes to the store keyed by title, which Update later reads back
            // through ProductExpandState.
            Dispatch(new SidePanelExpandChange(viewModel.Title, viewModel.IsExpanded));

            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);
            RaisePropertyChanged(() => ShowSplitter);
        }

        public PanelDisplayModel AddViewModel(object viewModel, string title)
        {
            // A null view model adds nothing, and callers get null back.
            if (viewModel == null) return null;

            var panelDisplayModel = new PanelDisplayModel
            {
                Title = title,
                ViewModel = viewModel,
                Delegate = this
            };

            ActiveViews.Add(panelDisplayModel);

            RaisePropertyChanged(() => HasCollaped);
            RaisePropertyChanged(() => Width);
            RaisePropertyChanged(() => IsExpanded);

            // Only IPausable view models become children; others are just displayed.
            if (viewModel is IPausable pausable)
            {
                AddChild(pausable);
            }

            return panelDisplayModel;
        }

        public void RemoveViewModel(object toRemove)
        {
            // The == on object compares references, so only the instance that was added matches.
            var active = ActiveViews.FirstOrDefault(x => x.ViewModel == toRemove);
            if (active == null) return;

            if (active.ViewModel is IPausable pausable)
            {
                RemoveChild(pausable);
            }

            ActiveViews.Remove(active);
        }
    }
}
