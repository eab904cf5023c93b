/*
 * Backs a dialog that picks a mineral group and reassigns the project's selected hyperspectral
 * series to it. Init reads the project and mineral lookup state from the store once, and Update
 * refreshes the cached project groups whenever their LastUpdated marker changes. Typing more than
 * two characters into SearchText switches the list from project groups alone to a merged search
 * over project groups and the global mineral lookup. Both lists are built on a background task and
 * ordered by where the search text appears in each title. Done dispatches the reassignment only
 * when a group is selected, and it closes the dialog either way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.Minerals;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using IXTADOR.Shared.Services.General.Extensions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    /// <summary>
    /// Store access, Dispatch, Close, ShowDialog and the DidChange check used in Update come from
    /// the MvxComponent base.
    /// </summary>
    internal class ReassignSelectedSeriesDialogViewModel : MvxComponent<AppState>
    {
        private string _projectId;
        private readonly IStore<AppState> _store;
        private MineralLookupState _mineralLookupState;
        private ProjectState _projectState;
        /// <summary>
        /// Cached project group list, assigned only in PopulateMinerals, so search results stay
        /// empty of project groups until Update has run at least once.
        /// </summary>
        private List<EditableUsedMineralGroupModel> _projectMinerals;
        private readonly IMvxViewModelLoader _viewModelLoader;

        /// <summary>
        /// Each read builds a new MvxCommand around the handler.
        /// </summary>
        public ICommand DoneCommand
        {
            get
            {
                return new MvxCommand(DoneCommandHandler);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new MvxCommand(CancelCommandHandler);
            }
        }

        public ICommand CreateNewMineralGroupCommand
        {
            get { return new MvxCommand(CreateNewMineralGroupCommandHandler); }
        }

        private MvxObservableCollection<DisplayMineralGroup> _minerals;

        public MvxObservableCollection<DisplayMineralGroup> Minerals
        {
			get { return _minerals; }
			set
			{
				if (Equals(_minerals, value)) return;
				_minerals = value;
				RaisePropertyChanged(() => Minerals);
			} 
		}

        private DisplayMineralGroup _selectedMineral;
        public DisplayMineralGroup SelectedMineral
        {
            get { return _selectedMineral; }
            set
            {
                if (Equals(_selectedMineral, value)) return;
                _selectedMineral = value;
                // Listeners of DoneCommand and SelectedMineralTitle are notified because both
                // depend on the current selection.
                RaisePropertyChanged(() => DoneCommand);
                RaisePropertyChanged(() => SelectedMineralTitle);
                RaisePropertyChanged(() => SelectedMineral);
                RaisePropertyChanged(() => SelectedMineral);
                RaisePropertyChanged(() => SelectedMineralTitle);
            }
        }

        public string SelectedMineralTitle
        {
            get { return SelectedMineral?.Title; }
        }

        private string _selectedSeriesCount;

        public string SelectedSeriesCount
        {
            get { return _selectedSeriesCount; }
            set
            {
                if (string.Equals(_selectedSeriesCount, value)) return;
                _selectedSeriesCount = value;
                RaisePropertyChanged(() => SelectedSeriesCount);
            }
        }

        private string _searchText = "";

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Every accepted change rebuilds the list at once, either from project groups or
                // from the search, depending on the new length.
                if (string.Equals(_searchText, value)) return;
                _searchText = value;
                RaisePropertyChanged(() => _shouldSearchForMinerals);
                RaisePropertyChanged(() => SearchText);
                PopulateAvailableMinerals();
            }
        }

        /// <summary>
        /// Search mode starts at three characters: "cal" gives true, "ca" gives false.
        /// </summary>
        private bool _shouldSearchForMinerals
        {
            get
            {
                return _searchText.Length > 2;
            }
        }

        public ReassignSelectedSeriesDialogViewModel(IStore<AppState> store, IMvxViewModelLoader viewModelLoader) : base(store)
        {
            _store = store;
            _viewModelLoader = viewModelLoader;
        }
        public void Init(string projectId)
        {
            _projectId = projectId;
            AppState appState = _store.State;
            _projectState = appState.GetProject(_projectId);
            _mineralLookupState = appState.MineralState;
            // The count of selected series is shown as text, read once here and not refreshed by
            // Update.
            SelectedSeriesCount = _projectState.SpectralClassification.SelectedHyperspectralSeries.Object.Count.ToString() ?? "0";
        }

        /// <summary>
        /// With no selection the dialog closes without dispatching anything.
        /// </summary>
        private void DoneCommandHandler()
        {
            if (SelectedMineral != null)
            {
                MineralGroup selectedMineral = SelectedMineral.ToMineralGroup();
                Dispatch(ActionCreator.ReassignSelectedSeries(_projectId, selectedMineral));

            }
            Close(this);
        }

        private void CancelCommandHandler()
        {
            this.Close(this);
        }

        private void CreateNewMineralGroupCommandHandler()
        {
            // The project id is passed to the creator dialog under the "projectId" key, and the
            // `as` cast yields null if the loader returns another type.
            var mineralGroupCreatorDialogViewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<MineralGroupCreatorDialogViewModel>(new MvxBundle(new Dictionary<string, string>() { { "projectId", _projectId } }), null), null) as MineralGroupCreatorDialogViewModel;
            ShowDialog(mineralGroupCreatorDialogViewModel);
        }

        protected override void Update(AppState appState)
        {
            ProjectSpectralClassificationState projectState = appState.GetProject(_projectId)?.SpectralClassification;
            if (projectState == null) return;
            // DidChange tracks LastUpdated under the given key, so the list is rebuilt only when
            // the project groups actually change, not on every store update.
            if (DidChange(projectState.EditableUsedMineralGroups.LastUpdated, "projectState.UsedMineralGroups.LastUpdated"))
            {
                PopulateMinerals(projectState);
            }
        }

        private void PopulateMinerals(ProjectSpectralClassificationState state)
        {
            _projectMinerals = state.EditableUsedMineralGroups.Object;
            // While a search is active, fresh project data is cached but the shown results stay as
            // they are until SearchText changes again.
            if (!_shouldSearchForMinerals)
            {
                PopulateAvailableMinerals();
            }
        }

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
            // Both fields are copied to locals before Task.Run, so the background work uses the
            // values current at call time.
            List<EditableUsedMineralGroupModel> projectMinerals = _projectMinerals;
            string searchText = _searchText;
            Minerals = await Task.Run(() =>
            {
                List<DisplayMineralGroup> group = new List<DisplayMineralGroup>();

                foreach (ProjectMineralGroup mineral in projectMinerals.ToUsedMineralGroup())
                {
                    group.Add(mineral.ToDisplay());
                }

                List<DisplayMineralGroup> retList = group;
                // In project mode the text has at most two characters; groups containing it sort
                // by match position and the rest get 9999, so they go last. For example, "ba" puts
                // "Basalt" (0) before "Cuba" (2), and "Gypsum" follows. OrderBy is stable, so ties
                // keep project order.
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    retList = group.OrderBy(source =>
                    {
                        var pos = source.Title.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase);

                        if (pos != -1)
                        {
                            return pos;
                        }

                        return 9999;
                    }).ToList();
                }
                return new MvxObservableCollection<DisplayMineralGroup>(retList);
            });
        }



        private async void PopulateAvailableMineralsFromSearchText()
        {
            string searchText = _searchText;
            Minerals = await Task.Run(() =>
            {
                // Project groups are added first so that they take precedence over lookup entries
                // with the same title.
                List<DisplayMineralGroup> group = new List<DisplayMineralGroup>();
                var projectMineralGroups = _projectMinerals.Where(x => x.Title.Contains(searchText, System.StringComparison.OrdinalIgnoreCase)).ToUsedMineralGroup();
                var mineralGroups = _mineralLookupState.MineralGroups.Where(x => x.Title.Contains(searchText, System.StringComparison.OrdinalIgnoreCase));
                foreach (ProjectMineralGroup mineral in projectMineralGroups)
                {
                    group.Add(mineral.ToDisplay());
                }

                // A lookup group is added only when no project group has exactly the same title
                // (case-sensitive), so "Calcite" in both appears once, as the project entry.
                foreach (var foundMineral in mineralGroups)
                {
                    if (group.FirstOrDefault(x => x.Title == foundMineral.Title) == null)
                    {
                        group.Add(foundMineral.ToDisplay());
                    }
                }

                List<DisplayMineralGroup> retList = group;
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    // Every entry here contains the search text, so IndexOf is never -1. For
                    // example, with "cal", "Calcite" (0) comes before "Dolomitic calcite" (10).
                    retList = group.OrderBy(source => source.Title.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase)).ToList();
                }
                return new MvxObservableCollection<DisplayMineralGroup>(retList);
            });
        }
    }
}
