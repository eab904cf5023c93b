/*
 * A side-panel view model mirrors the current borehole's spectral classification state from the
 * Redux store and turns user gestures into dispatched actions. On each store update it reads the
 * borehole and project ids from navigation state and looks both up. It stops unless both exist and
 * a classification filter is selected. It then refreshes the mineral legend collection and the
 * lock flag, each only when DidChange reports a new LastUpdated value for it. The mouse handlers
 * and the legend move build their actions from the cached ids, so they rely on Update having run
 * first.
 */
using System.Windows.Input;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System.Collections.Generic;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification
{
    public class ClassificationEditSidePanelViewModel : MvxComponent<AppState>
    {
        private IStore<AppState> _store;
        private readonly IMvxViewModelLoader _viewModelLoader;
        /// <summary>
        /// Both ids are reassigned from navigation state on every Update and stay null until the
        /// first one.
        /// </summary>
        private string _boreholeId;
        private string _projectId;

        public ClassificationEditSidePanelViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            _store = store;
            _viewModelLoader = viewModelLoader;
        }

        public MvxObservableCollection<EditableMineralClassMappingDisplay> SelectedMineralLegends
        {
            get => _selectedMineralLegends;
            private set
            {
                if (Equals(_selectedMineralLegends, value)) return;
                _selectedMineralLegends = value;
                RaisePropertyChanged(() => SelectedMineralLegends);
            }
        }

        private MvxObservableCollection<EditableMineralClassMappingDisplay> _selectedMineralLegends = new MvxObservableCollection<EditableMineralClassMappingDisplay>();

        /// <summary>
        /// Each read of this property builds a new command. The dialog view model gets the ids as
        /// string bundle parameters, and the clicked item is then assigned directly.
        /// </summary>
        public ICommand EditMineralCommand => new MvxCommand<EditableMineralClassMappingDisplay>(editableMineral =>
        {
            var project = AppStateSelectors.GetProject(_store.State, _projectId);

            var parameterDictionary = new Dictionary<string, string>
            {
                { "boreholeId", _boreholeId },
                { "projectId", _projectId }
            };

            var editMineralViewModel =
                _viewModelLoader.LoadViewModel(
                        new MvxViewModelRequest<ClassificationEditMineralDialogViewModel>(
                            new MvxBundle(parameterDictionary), null), null) as
                    ClassificationEditMineralDialogViewModel;

            // The mineral is set after loading because the bundle carries only strings; the dialog
            // receives the panel's own item instance.
            editMineralViewModel.EditableMineral = editableMineral;

            ShowDialog(editMineralViewModel);
        });

        public bool IsLockMine
        {
            get => _isBorholeLockMine;
            private set
            {
                if (_isBorholeLockMine == value) return;
                _isBorholeLockMine = value;

                RaisePropertyChanged(() => IsLockMine);
            }
        }

        private bool _isBorholeLockMine;

        private void Initialize(AppState appState)
        {
            _boreholeId = appState.NavigationState.BoreholeId;
            _projectId = appState.NavigationState.ProjectId;
        }

        /// <summary>
        /// Initialize runs before the lookups so the ids match the latest navigation even when the
        /// borehole or project is missing and the method returns early.
        /// </summary>
        protected override void Update(AppState appState)
        {
            Initialize(appState);

            var project = AppStateSelectors.GetProject(appState, _projectId);
            var borehole = AppStateSelectors.GetBoreholeState(appState, _boreholeId);

            if (borehole == null || project == null)
            {
                return;
            }

            var state = borehole.SpectralClassification;

            if (state.SelectedSpectralClassificationFilter.Object == null)
            {
                return;
            }

            // Each stamp is tracked under its own string key, so a change to one part refreshes
            // only that part.
            if (DidChange(state.SelectedClassificationMappings.LastUpdated,
                "SelectedClassificationMappingsLastUpdated"))
            {
                UpdateSelectedClassificationMappings(state);
            }

            if (DidChange(state.BoreholeLock.LastUpdated,
                "state.BoreholeLockLastUpdated"))
            {
                UpdateBoreholeLock(state);
            }
        }

        private void UpdateSelectedClassificationMappings(SpectralClassificationState state)
        {
            // The store's collection instance is used as is. When it is the same instance, the
            // setter's reference check returns early, so the explicit raise below still makes
            // bindings re-read a collection changed in place.
            SelectedMineralLegends = state.SelectedClassificationMappings.Object;

            RaisePropertyChanged(() => SelectedMineralLegends);
        }

        public void UpdateBoreholeLock(SpectralClassificationState state)
        {
            // IsLockMine is true only when the lock data exists and IsMine is set and true. A
            // missing object, a different type or a null IsMine all give false.
            var data = state.BoreholeLock.Object as ISpectralClassificationLockData;

            if (data != null)
            {
                IsLockMine = (data.IsMine.HasValue && data.IsMine.Value);
            }
            else
            {
                IsLockMine = false;
            }

            // The notification is raised even when the value did not change, matching the mappings
            // refresh.
            RaisePropertyChanged(() => IsLockMine);
        }

        public void MoveSelectedClassesToLegend(EditableMineralClassMappingDisplay editableMineralLegendItem)
        {
            Dispatch(new MoveSelectedClassNumbersToMineralLegend(_projectId, _boreholeId,
                editableMineralLegendItem));
        }

        /// <summary>
        /// These four handlers keep no selection state here. They only pair the class number with
        /// the borehole id in separate down, up, ctrl-down and ctrl-up actions.
        /// </summary>
        public void MouseDownClassNumber(ClassNumber classNumber)
        {
            Dispatch(new MouseDownClassNumber(_boreholeId, classNumber));
        }

        public void CtrlMouseDownClassNumber(ClassNumber classNumber)
        {
            Dispatch(new MouseCtrlDownClassNumber(_boreholeId, classNumber));
        }

        public void CtrlMouseUpClassNumber(ClassNumber classNumber)
        {
            Dispatch(new MouseCtrlUpClassNumber(_boreholeId, classNumber));
        }

        public void MouseUpClassNumber(ClassNumber classNumber)
        {
            Dispatch(new MouseUpClassNumber(_boreholeId, classNumber));
        }

    }
}
