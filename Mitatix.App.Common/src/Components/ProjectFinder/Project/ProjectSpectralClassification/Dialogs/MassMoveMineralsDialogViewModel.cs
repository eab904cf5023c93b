/*
 * This view model backs a dialog that moves a list of minerals in a project, using a target
 * mineral the user picks and the project's current classification filter. Init reads the selected
 * minerals and the filter from the store and starts a loader, which dispatches a fetch of
 * classification mappings for all boreholes. Update runs on store changes. It copies busy and
 * error flags into the two loaders, closes the dialog when a move finishes or the list runs empty,
 * and rebuilds the pick list when the project's mineral groups change. When the search text is
 * longer than two characters, the pick list comes from a search of project and lookup minerals
 * instead of the project minerals alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    internal class MassMoveMineralsDialogViewModel : MvxComponent<AppState>
    {
        private string _projectId;
        private IStore<AppState> _store;
        private MineralLookupState _mineralLookupState;
        private ProjectState _projectState;
        private List<EditableUsedMineralGroupModel> _projectMinerals;
        private readonly IMvxViewModelLoader _viewModelLoader;
        private MvxObservableCollection<DisplayMineralGroup> minerals;
        private MvxObservableCollection<DisplayMineralGroupWithRemove> mineralsToTransfer;
        private SpectralClassificationFilter filter;

        public MassMoveMineralsDialogViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader)
            : base(store)
        {
            _store = store;
            _viewModelLoader = viewModelLoader;
            // Each loader wraps one action: Loader runs the borehole fetch when Init starts it,
            // and MovingAction dispatches the move when the Move command starts it.
            Loader = new LoaderViewModel(LoadAllProjects) { LoadingMessage = "Downloading all boreholes" };
            MovingAction = new LoaderViewModel(StartMoveAction) { LoadingMessage = "Moving minerals" };
        }


        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand MoveCommand => new MvxCommand(MoveCommandHandler);
        public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);

        public MvxObservableCollection<DisplayMineralGroup> Minerals
        {
            get { return minerals; }
            set
            {
                if (Equals(minerals, value))
                    return;

                minerals = value;
                RaisePropertyChanged(() => Minerals);
            }
        }

        public MvxObservableCollection<DisplayMineralGroupWithRemove> MineralsToTransfer
        {
            get { return mineralsToTransfer; }
            set
            {
                if (Equals(mineralsToTransfer, value))
                    return;

                mineralsToTransfer = value;
                // The count is raised along with the collection because MineralsToTransferCount is
                // derived from it.
                RaisePropertyChanged(() => MineralsToTransferCount);
                RaisePropertyChanged(() => MineralsToTransfer);
            }
        }

        /// <summary>
        /// A null collection shows "0", and three queued minerals show "3".
        /// </summary>
        public string MineralsToTransferCount => MineralsToTransfer?.Count.ToString() ?? "0";

        private string _searchText = "";

        public string SelectedMineralTitle
        {
            get { return SelectedMineral?.Title; }
        }

        public LoaderViewModel Loader { get; }
        public LoaderViewModel MovingAction { get; }
        public SpectralClassificationFilter Filter
        {
            get { return filter; }
            private set
            {
                if (filter == value)
                    return;

                filter = value;
                RaisePropertyChanged(() => Filter);
            }
        }


        private void LoadAllProjects()
        {
            Dispatch(ActionCreator.FetchClassificationMappingsForAllBoreholes(_projectId));
        }

        private void StartMoveAction()
        {
            // The selected mineral and the transfer list are converted to group models and
            // dispatched with the filter copied in Init. The result comes back through Update as
            // MassMove state.
            var mineralSource = SelectedMineral.ToMineralGroup();
            var mineralsToTransfer = MineralsToTransfer.ToMineralGroup();
            Dispatch(ActionCreator.MassMoveMinerals(_projectId, mineralsToTransfer, mineralSource, Filter));
        }

        public void Init(string projectId)
        {
            _projectId = projectId;
            var state = _store.State;
            _projectState = state.GetProject(_projectId);
            _mineralLookupState = state.MineralState;
            // Each display item gets RemoveMineral as its remove callback, so removals change this
            // local list and not the store.
            MineralsToTransfer = _projectState.SpectralClassification.SelectedMinerals.Object.ToDisplayWithRemove(RemoveMineral);
            Filter = _projectState.SpectralClassification.SelectedSpectralClassificationFilter.Object;
            // Starting the loader dispatches the fetch. From then on, its busy flag follows
            // FilterDetails in Update.
            Loader.Start();
        }

        private void RemoveMineral(DisplayMineralGroupWithRemove mineral)
        {
            MineralsToTransfer.Remove(mineral);
            // Remove changes the collection without going through the setter, so the count
            // notification has to be raised here.
            RaisePropertyChanged(() => MineralsToTransferCount);

            // Removing the last queued mineral closes the dialog, because nothing is left to move.
            if (MineralsToTransfer.Count == 0)
                Dispatch(new CloseProjectMineralDialog(_projectId));
        }

        private void MoveCommandHandler()
        {
            MovingAction.Start();
        }

        private void CancelCommandHandler()
        {
            Dispatch(new CloseProjectMineralDialog(_projectId));
        }

        protected override void Update(AppState appState)
        {
            // Updates for a project with no classification state are ignored.
            var state = appState.GetProject(_projectId)?.SpectralClassification;
            if (state == null)
                return;

            // While the list is null or empty, a close is dispatched on every update, not just
            // once.
            if (MineralsToTransfer == null || MineralsToTransfer.Count == 0)
            {
                Dispatch(new CloseProjectMineralDialog(_projectId));
            }

            Loader.IsLoading = state.FilterDetails.IsBusy;
            Loader.ErrorMessage = state.FilterDetails.ExceptionMessage();

            // The old flag is saved before it is overwritten so that a busy-to-idle change can be
            // seen. For example, a previous value of true and a new IsBusy of false closes the
            // dialog. This happens whether the move succeeded or failed, because only IsBusy is
            // compared.
            var wasMovingLoading = MovingAction.IsLoading;
            MovingAction.IsLoading = state.MassMove.IsBusy;
            MovingAction.ErrorMessage = state.MassMove.ExceptionMessage();

            if(wasMovingLoading && !MovingAction.IsLoading)
                Dispatch(new CloseProjectMineralDialog(_projectId));

            // The cached project minerals are rebuilt only when DidChange reports a new
            // LastUpdated value for the editable mineral groups.
            if (DidChange(state.EditableUsedMineralGroups.LastUpdated, "projectState.UsedMineralGroups.LastUpdated"))
                PopulateMinerals(state);

            if (DidChange(state.Dialog.LastUpdated("Dialog")))
            {
                HandleDialogChanged(state);
            }
        }

        private void HandleDialogChanged(ProjectSpectralClassificationState state)
        {
            // Any dialog value other than MassMove means this dialog is no longer the active one,
            // so the view model closes itself.
            if (state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.MassMove)
            {
                Close(this);
            }
        }

        private DisplayMineralGroup _selectedMineral;

        public DisplayMineralGroup SelectedMineral
        {
            get { return _selectedMineral; }
            set
            {
                if (Equals(_selectedMineral, value))
                    return;
                _selectedMineral = value;
                // The title is derived from the selection, so it is raised together with
                // SelectedMineral.
                RaisePropertyChanged(() => SelectedMineralTitle);
                RaisePropertyChanged(() => SelectedMineral);
                RaisePropertyChanged(() => SelectedMineral);
                RaisePropertyChanged(() => SelectedMineralTitle);
            }
        }

        private void PopulateMinerals(ProjectSpectralClassificationState state)
        {
            // The list is cached so that later search text changes can rebuild from it without the
            // store.
            _projectMinerals = state.EditableUsedMineralGroups.Object;

            // While a search is active, the shown list stays search-driven, and the new project
            // list is only used by the next rebuild.
            if (!_shouldSearchForMinerals)
                PopulateAvailableMinerals();
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (string.Equals(_searchText, value))
                    return;
                _searchText = value;
                RaisePropertyChanged(() => _shouldSearchForMinerals);
                RaisePropertyChanged(() => SearchText);
                // Each edit rebuilds the list. Crossing the length threshold switches which source
                // is used.
                PopulateAvailableMinerals();
            }
        }

        /// <summary>
        /// For example, "qua" (three characters) triggers a search, while "qu" shows the project
        /// minerals.
        /// </summary>
        private bool _shouldSearchForMinerals => _searchText.Length > 2;

        private void PopulateAvailableMinerals()
        {
            if (_shouldSearchForMinerals)
            {
                PopulateAvailableMineralsFromSearchText();
                return;
            }

            PopulateAvailableMineralsFromProject();
        }

        private async void PopulateAvailableMineralsFromProject()
        {
            // The fields are copied to locals so that the background task uses the values from
            // when it started. If runs overlap, Minerals ends up with whichever run finishes last.
            var projectMinerals = _projectMinerals;
            var searchText = _searchText;
            Minerals = await Task.Run(() =>
            {
                var projectMineralBaseClasses = new List<DisplayMineralGroup>();
                foreach (var item in projectMinerals.ToUsedMineralGroup())
                {
                    projectMineralBaseClasses.Add(item.ToDisplay());
                }

                var data = projectMineralBaseClasses;

                // Short search text only reorders the project minerals and never filters them out.
                // Titles are sorted by where the text appears, and titles without it get the key
                // 9999 so they come last. With "qu", "Quartz" (index 0) sorts before "Aqua" (index
                // 1), and "Mica" comes last.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    data = data.OrderBy(source =>
                    {
                        var index = source.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                        return index != -1 ? index : 9999;
                    }).ToList();
                }

                return new MvxObservableCollection<DisplayMineralGroup>(data);
            });
        }

        private async void PopulateAvailableMineralsFromSearchText()
        {
            var searchText = _searchText;
            Minerals = await Task.Run(() =>
            {
                // Project minerals and lookup groups are both filtered by case-insensitive
                // containment. _projectMinerals is read directly inside the task, not copied
                // first.
                var selectedMinerals = _projectMinerals.Where(x => x.Title.Contains(searchText, StringComparison.OrdinalIgnoreCase));
                var mineralGroups = _mineralLookupState.MineralGroups.Where(x => x.Title.Contains(searchText, StringComparison.OrdinalIgnoreCase));

                var projectMineralBaseClasses = new List<DisplayMineralGroup>();

                foreach (var item in selectedMinerals.ToUsedMineralGroup())
                {
                    projectMineralBaseClasses.Add(item.ToDisplay());
                }

                // Add items from mineralGroups that are not equal to existing ones in projectMineralBaseClasses
                foreach (var foundMineral in mineralGroups)
                {
                    // A lookup group is added only when no project mineral has exactly the same
                    // title (case-sensitive), so the project entry wins when titles repeat.
                    if (projectMineralBaseClasses.FirstOrDefault(x => x.Title == foundMineral.Title) == null)
                    {
                        projectMineralBaseClasses.Add(foundMineral.ToDisplay());
                    }
                }

                var data = projectMineralBaseClasses;

                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // Every remaining title contains the text, so the index is never -1 and the
                    // earliest matches come first.
                    data = data.OrderBy(source => source.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                return new MvxObservableCollection<DisplayMineralGroup>(data);
            });
        }
    }
}
