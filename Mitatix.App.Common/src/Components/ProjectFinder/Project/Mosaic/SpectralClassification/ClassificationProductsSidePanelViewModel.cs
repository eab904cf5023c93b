/*
 * Drives a side panel for spectral classification products in a borehole. On each store update,
 * Update runs Initialize to take the project and borehole ids from navigation state. It then uses
 * the borehole id to select that borehole's spectral classification state. From that state it sets
 * whether the current user holds the borehole lock and a label for the selected filter.
 * DeleteSelectedProducts dispatches a delete action for the stored ids and closes the
 * confirmation.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationProductsSidePanelViewModel : MvxComponent<AppState>
    {
        /// <summary>
        /// The backing fields are changed only through setters that raise a change notification
        /// when the value actually differs.
        /// </summary>
        private bool _isLockMine;
        private bool _showConfirmDelete;
        private string _selectedFilterText;

        public bool IsLockMine
        {
            get => _isLockMine;
            private set
            {
                if (_isLockMine == value) return;
                _isLockMine = value;
                RaisePropertyChanged(() => IsLockMine);
            }
        }
        /// <summary>
        /// Each read of this property builds a new command, and that command calls
        /// DeleteSelectedProducts.
        /// </summary>
        public ICommand DeleteSelectedProductsCommand => new MvxCommand(() => DeleteSelectedProducts());
        public bool ShowConfirmDelete
        {
            get => _showConfirmDelete;
            set
            {
                if (_showConfirmDelete == value) return;
                _showConfirmDelete = value;
                RaisePropertyChanged(() => ShowConfirmDelete);
            }
        }
        public string SelectedFilterText
        {
            get => _selectedFilterText;
            private set
            {
                if (string.Equals(_selectedFilterText, value)) return;
                _selectedFilterText = value;
                RaisePropertyChanged(() => SelectedFilterText);
            }
        }

        private bool _initialized;
        /// <summary>
        /// These ids keep the last pair for which navigation supplied both values, and they stay
        /// null until that happens.
        /// </summary>
        private string _boreholeId;
        private string _projectId;

        public ClassificationProductsSidePanelViewModel(IStore<AppState> store) : base(store)
        {
        }

        public void DeleteSelectedProducts()
        {
            // Uses the stored ids rather than the current navigation state, so it targets the last
            // complete project and borehole pair.
            Dispatch(ActionCreator.DeleteSelectedProductsAction(_projectId, _boreholeId));
            ShowConfirmDelete = false;
        }

        private void Initialize(AppState state)
        {
            if (_projectId == state.NavigationState.ProjectId && _boreholeId == state.NavigationState.BoreholeId) return;
            // If either navigation id is null, the previous pair is kept instead of being cleared.
            if (state.NavigationState.ProjectId == null || state.NavigationState.BoreholeId == null) return;
            _boreholeId = state.NavigationState.BoreholeId;
            _projectId = state.NavigationState.ProjectId;
        }

        protected override void Update(AppState appState)
        {
            // Must run before the selector, because the lookup depends on _boreholeId.
            Initialize(appState);

            var boreholeState = AppStateSelectors.GetBoreholeState(appState, _boreholeId);
            // When no state exists for the borehole, every exposed property keeps its previous
            // value.
            if (boreholeState == null)  return;

            var state = boreholeState.SpectralClassification;

            // A missing lock object counts as not held by the current user.
            IsLockMine = state.BoreholeLock.Object?.IsMine == true;

            var isLockMine = state.BoreholeLock.Object?.IsMine == true;
            if (IsLockMine != isLockMine)
            {
                IsLockMine = isLockMine;
                RaisePropertyChanged(() => IsLockMine);
            }

            // The label is rebuilt only when DidChange, under this key, reports a new LastUpdated
            // value for the selected filter.
            if (DidChange(state.SelectedSpectralClassificationFilter.LastUpdated, "state.SelectedClassificationFilterLastUpdated"))
                UpdateSelectedFilterText(state);
        }

        private void UpdateSelectedFilterText(SpectralClassificationState state)
        {
            // With no selected filter, the previous label is left in place.
            if (state.SelectedSpectralClassificationFilter.Object == null) return;
            // Sensor "A" with group title "B" gives the label "A - B".
            var text = $"{state.SelectedSpectralClassificationFilter.Object.Sensor} - {state.SelectedSpectralClassificationFilter.Object.ClassificationGroup.GROUPTITLE}";

            if (text == SelectedFilterText) return;
            SelectedFilterText = text;
            RaisePropertyChanged(() => SelectedFilterText);
        }
    }
}
