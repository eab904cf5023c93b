/*
 * Backs a classification toolbar panel by turning four user commands into store actions scoped to
 * the current project and borehole, and by exposing three flags that say which commands are
 * allowed. On each Update it first copies the navigation ids through Initialize. It then looks up
 * the project and borehole state and recomputes the flags from the edit permission, the selected
 * filter, the expanded state and the selected tab. The command methods use whatever ids Initialize
 * last stored.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationToolbarSidePanelViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// Project and borehole ids last taken from navigation; they stay unchanged when navigation
        /// reports a null id, so commands keep targeting the previous selection.
        /// </summary>
        private string _projectId;
        private string _boreholeId;
        private bool _canCollapseMineralGroups;
        private bool _canExpandMineralGroups;
        private bool _canRemoveEmptyMineralGroups;

        public ClassificationToolbarSidePanelViewModel(IStore<AppState> store) : base(store)
        {
        }

        /// <summary>
        /// Each command only calls the matching public method, which dispatches an action carrying
        /// the stored ids.
        /// </summary>
        public ICommand RemoveEmptyMineralGroupsCommand => new MvxCommand(() => RemoveEmptyMineralGroups());
        public ICommand SelectAllMineralGroupsCommand => new MvxCommand(() => SelectAllMineralGroups());
        public ICommand ExpandMineralGroupsCommand => new MvxCommand(() => ExpandMineralGroups());
        public ICommand CollapseMineralGroupsCommand => new MvxCommand(() => CollapseMineralGroups());

        /// <summary>
        /// The setters of these flags are private and raise a change notification only when the
        /// value actually flips, so repeated Updates with the same outcome don't refresh bindings.
        /// </summary>
        public bool CanRemoveEmptyMineralGroups
        {
            get => _canRemoveEmptyMineralGroups;
            private set
            {
                if (_canRemoveEmptyMineralGroups == value) return;
                _canRemoveEmptyMineralGroups = value;
                RaisePropertyChanged(() => CanRemoveEmptyMineralGroups);
            }
        }


        public bool CanExpandMineralGroups
        {
            get => _canExpandMineralGroups;
            private set
            {
                if (_canExpandMineralGroups == value) return;
                _canExpandMineralGroups = value;
                RaisePropertyChanged(() => CanExpandMineralGroups);
            }
        }

        public bool CanCollapseMineralGroups
        {
            get => _canCollapseMineralGroups;
            private set
            {
                if (_canCollapseMineralGroups == value) return;
                _canCollapseMineralGroups = value;
                RaisePropertyChanged(() => CanCollapseMineralGroups);
            }
        }

        public void RemoveEmptyMineralGroups()
        {
            Dispatch(ActionCreator.RemoveEmptyMineralGroupsMessage(_projectId, _boreholeId));
        }

        public void SelectAllMineralGroups()
        {
            Dispatch(ActionCreator.SelectAllMineralGroupsMessage(_projectId, _boreholeId));
        }

        public void ExpandMineralGroups()
        {
            Dispatch(ActionCreator.ExpandMineralGroupsMessage(_projectId, _boreholeId));
        }

        public void CollapseMineralGroups()
        {
            Dispatch(ActionCreator.CollapseMineralGroupsMessage(_projectId, _boreholeId));
        }

        /// <summary>
        /// Replaces the stored ids only when navigation points to a new pair and both ids are
        /// present; for example, moving to a project with no borehole selected (BoreholeId null)
        /// keeps the old pair.
        /// </summary>
        public void Initialize(AppState state)
        {
            if (_projectId == state.NavigationState.ProjectId && _boreholeId == state.NavigationState.BoreholeId)
                return;
            if (state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null) return;
            _projectId = state.NavigationState.ProjectId;
            _boreholeId = state.NavigationState.BoreholeId;
        }

        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var project = appState.GetProject(_projectId);
            var boreholeState = appState.GetBoreholeState(_boreholeId);
            // If either lookup fails, the flags keep their previous values rather than being
            // reset.
            if (boreholeState == null || project == null) return;
            var spectralClassificationState = boreholeState.SpectralClassification;

            // A missing project, permission set or flag all count as no right to edit.
            var canEdit = appState.GetProject(_projectId)?.PermissionSet
                              ?.CanEditSpectralClassification ??
                          false;

            // Removing empty groups needs edit rights and a selected filter whose classification
            // group reports CanClassify; with no selected filter this is false.
            CanRemoveEmptyMineralGroups = canEdit && 
                                          (spectralClassificationState.SelectedSpectralClassificationFilter.Object?.ClassificationGroup.CanClassify() ?? false);

            // Expand and collapse exclude each other: with edit rights on the preview tab exactly
            // one is true, depending on AreMineralsExpanded, and on any other tab both are false.
            CanExpandMineralGroups = canEdit && !spectralClassificationState.AreMineralsExpanded && spectralClassificationState.SelectedTabControl == SpectralTabItem.PreviewTabItem;

            CanCollapseMineralGroups = canEdit && spectralClassificationState.AreMineralsExpanded && spectralClassificationState.SelectedTabControl == SpectralTabItem.PreviewTabItem;
        }
    }
}
