/*
 * Backs a dialog in which the user builds a mixed mineral group from several minerals and saves it
 * to the current project. Typing in SearchText filters the mineral catalogue into Minerals, and
 * the move methods shift items between that list and MixingMinerals. Each change to the mixing
 * list goes through UpdateMixedMineralGroup, which rebuilds the combined title, short code,
 * blended colour and an existing-group match. Update reads the store: it fills the catalogue and
 * the project's related groups, and it closes the dialog once a save it watched finishes without
 * error. Creating a group starts a loader that dispatches the save action, and the result comes
 * back through Update.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using System.Windows.Input;
	using Actions;
	using DisplayModels;
	using IXTADOR.Shared.Services.General.Colour;
	using IXTADOR.Shared.Services.General.Extensions;
	using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
	using MvvmCross.Core.ViewModels;
	using Redux;
	using ViewModels;
	using Mineral = IXTADOR.Shared.Services.Mineral.DataTransferObjects.Mineral;

	public class MineralGroupCreatorDialogViewModel : MvxComponent<AppState>
	{
		#region Fields

		/// <summary>
		/// True when the current title and short code match a group already in the catalogue; this
		/// blocks creation.
		/// </summary>
		private bool
			_doesMineralGroupExist;

		/// <summary>
		/// Catalogue filled by Update from MineralState; the SearchText filter reads it, so Update
		/// must have run first.
		/// </summary>
		private IReadOnlyCollection<Mineral>
			_minerals;

		private IReadOnlyCollection<MineralGroup>
			_mineralGroups;

		private bool
			_closeOnSuccess;

		private string
			_projectId;

		private MvxObservableCollection<MineralDisplayModel>
			ms_find = new MvxObservableCollection<MineralDisplayModel>();

		private MvxObservableCollection<MineralDisplayModel>
			ms_mix = new MvxObservableCollection<MineralDisplayModel>();

		/// <summary>
		/// Starts as its own mid-grey instance because DefaultMineralGroup builds a new object on
		/// each read.
		/// </summary>
		private MineralDisplayModel
			ms_result = DefaultMineralGroup;

		private IEnumerable<MineralGroup>
			_cms = Enumerable.Empty<MineralGroup>();

		private string
			_searchText = "";

		private IHaveColour
			_baseMineral;

		#endregion

		#region Constructor

		public MineralGroupCreatorDialogViewModel(IStore<AppState> store) : base(store)
		{
			// The loader is given StartCreateMineralGroup as its action, so the save is dispatched
			// through it.
			CreateMineralGroupLoader = new LoaderViewModel(StartCreateMineralGroup);
		}

		#endregion

		#region Public Properties

		public MvxObservableCollection<MineralDisplayModel> Minerals
		{
			get { return ms_find; }
			set
			{
				if (Equals(ms_find, value)) {
					return;
				}

				ms_find = value;
				RaisePropertyChanged(() => Minerals);
			}
		}

		/// <summary>
		/// Replacing the whole collection raises the derived flags here, but Add and Remove on it
		/// do not pass through this setter; the move methods rely on UpdateMixedMineralGroup to
		/// raise them.
		/// </summary>
		public MvxObservableCollection<MineralDisplayModel> MixingMinerals
		{
			get { return ms_mix; }
			set
			{
				if (Equals(ms_mix, value)) {
					return;
				}

				ms_mix = value;
				RaisePropertyChanged(() => CanShowResult);
				RaisePropertyChanged(() => CanCreateMixedMineralGroup);
				RaisePropertyChanged(() => MixingMinerals);
			}
		}

		public MineralDisplayModel MixedMineralGroup
		{
			get { return ms_result; }
			private set
			{
				if (Equals(ms_result, value)) {
					return;
				}

				ms_result = value;
				RaisePropertyChanged(() => MixedMineralGroup);
			}
		}

		public IEnumerable<MineralGroup> CloseToMinerals
		{
			get { return _cms; }
			private set
			{
				if (Equals(_cms, value)) {
					return;
				}

				_cms = value;
				RaisePropertyChanged(() => CloseToMinerals);
			}
		}

		public bool DoesMineralGroupExist
		{
			get { return _doesMineralGroupExist; }
			private set
			{
				if (this._doesMineralGroupExist == value) {
					return;
				}

				_doesMineralGroupExist = value;
				RaisePropertyChanged(() => CanCreateMixedMineralGroup);
				RaisePropertyChanged(() => DoesMineralGroupExist);
			}
		}

		/// <summary>
		/// A mix needs at least two minerals; one alone is just that mineral.
		/// </summary>
		public bool CanShowResult => MixingMinerals.Count > 1;

		public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);
		public ICommand CreateMineralGroupCommand => new MvxCommand(CreateMineralGroupCommandHandler);

		private LoaderViewModel CreateMineralGroupLoader { get; }

		#endregion

		#region Command Handlers

		private void CreateMineralGroupCommandHandler()
		{
			CreateMineralGroupLoader.Start();
			_closeOnSuccess = true;
		}

		private void StartCreateMineralGroup()
		{
			// Sends the mixed group to the project save; Update follows the SaveMineralGroup
			// status that this produces.
			Dispatch(ActionCreator.ProjectSaveMineralGroup(this._projectId, this.MixedMineralGroup.ToMineralGroup()));
		}

		private void ClearData()
		{
			MixedMineralGroup = DefaultMineralGroup;
			this.MixingMinerals.Clear();
			// The setter returns early on an equal value, so clearing and restoring the text
			// forces the filter to run again and list the minerals that were just removed from the
			// mix.
			string search = this.SearchText;
			SearchText = "";
			SearchText = search;
			UpdateMixedMineralGroup();
		}

		private void CancelCommandHandler()
		{
			Close(this);
		}

		#endregion

		#region Handlers

		private static MineralDisplayModel DefaultMineralGroup => new MineralDisplayModel
		{
			Colour  = new HaveColour { R = 128, G = 128, B = 128 },
			Description = ""
		};

		#region Binded Properties

		public bool CanCreateMixedMineralGroup => CanShowResult && !DoesMineralGroupExist;

		public string SearchText
		{
			get { return _searchText; }
			set
			{
				// Ordinal equality means a change of case alone still filters again.
				if (string.Equals(_searchText, value, StringComparison.Ordinal)) {
					return;
				}

				_searchText = value;
				RaisePropertyChanged(() => SearchText);

				// Over two characters, any title containing the text matches. At two or fewer,
				// only a whole title equal to the text, ignoring case, is listed, otherwise the
				// list is empty.
				if (_searchText.Length > 2) {
					IEnumerable<Mineral> currentMinerals = _minerals.Where(x => x.Title.Contains(_searchText, StringComparison.OrdinalIgnoreCase));
					PopulateMinerals(currentMinerals, _searchText);
				}
				else {
					IEnumerable<Mineral> currentMinerals = _minerals.Where(x => x.Title.Equals(_searchText, StringComparison.OrdinalIgnoreCase));
					if (currentMinerals.Any()) {
						PopulateMinerals(currentMinerals);
					}
					else {
						PopulateMinerals(Enumerable.Empty<Mineral>());
					}
				}
			}
		}

		private async void PopulateMinerals(IEnumerable<Mineral> foundMinerals, string searchText = null)
		{
			// Titles are taken on the calling thread before Task.Run, so minerals already in the
			// mix are left out of the results.
			List<string> mixingTitles = this.MixingMinerals.Select(e => e.Title).ToList();
			Minerals = await Task.Run(() =>
			{
				List<MineralDisplayModel> finalMinerals = new List<MineralDisplayModel>();

				foreach (Mineral nextFoundMineral in foundMinerals.Where(x => !mixingTitles.Contains(x.Title))) {
					MineralDisplayModel next = nextFoundMineral.ToDisplay();
					finalMinerals.Add(next);
				}

				IEnumerable<MineralDisplayModel> toReturn;
				if (searchText != null) {
					// Earlier matches rank first: searching "ite" puts Calcite (match at 4) before
					// Dolomite (match at 5); OrderBy is stable, so ties keep catalogue order.
					toReturn = finalMinerals.OrderBy(x => x.Title.IndexOf(searchText, StringComparison.OrdinalIgnoreCase));
				}
				else {
					toReturn = finalMinerals.OrderBy(x => x.Title);
				}

				return new MvxObservableCollection<MineralDisplayModel>(toReturn);
			});
		}

		private void Initialize(AppState state)
		{
			// A null ProjectId in navigation keeps the project already in use.
			if (this._projectId == state.NavigationState.ProjectId || state.NavigationState.ProjectId == null) {
				return;
			}

			this._projectId = state.NavigationState.ProjectId;
		}

		protected override void Update(AppState appState)
		{
			// Runs first so the project lookup below uses the current project id.
			Initialize(appState);
			ProjectState projectState = AppStateSelectors.GetProject(appState, _projectId);
			if (projectState == null) {
				return;
			}

			ProjectSpectralClassificationState spectralClassificationState = projectState.SpectralClassification;

			if (DidChange(spectralClassificationState.SaveMineralGroup.LastStatusChange("SaveMineralGroup"))) {
				bool oldLoading = CreateMineralGroupLoader.IsLoading;

				CreateMineralGroupLoader.IsLoading = spectralClassificationState.SaveMineralGroup.IsBusy;
				CreateMineralGroupLoader.ErrorMessage = spectralClassificationState.SaveMineralGroup.Exception?.NiceMessage();

				// Closes only on a move from loading to not loading with no error, so a failed
				// save leaves the dialog open with its message.
				if (oldLoading && !CreateMineralGroupLoader.IsLoading && CreateMineralGroupLoader.ErrorMessage == null) {
					Close(this);
				}
			}

			if (DidChange(appState.MineralState.LastUpdated, "appState.MineralState")) {
				this._mineralGroups = appState.MineralState.MineralGroups;
				this._minerals = appState.MineralState.Minerals;
			}

			if (DidChange(spectralClassificationState.ProjectMineralGroups.LastUpdated("projectState.MineralGroups"), spectralClassificationState.EditableUsedMineralGroups.LastUpdated("EditableMineralClassMappings"))) {
				// Uses the mixed group's title at the time the project groups change, so later
				// edits to the mix do not recompute this list.
				CloseToMinerals = GenerateCloseToMinerals(MixedMineralGroup, spectralClassificationState.ProjectMineralGroups.Object, spectralClassificationState.EditableUsedMineralGroups.Object);
			}
		}

		private static List<MineralGroup> GenerateCloseToMinerals(MineralDisplayModel editableMineral, IEnumerable<MineralGroup> projectMinerals, List<EditableUsedMineralGroupModel> projectEditable)
		{
			List<EditableUsedMineralGroupModel> toConvert = new List<EditableUsedMineralGroupModel>();

			// Keeps the first entry for each title and skips both the title of the current mix and
			// titles for which IsClassMineral is true.
			foreach (EditableUsedMineralGroupModel projectMineral in projectEditable) {
				bool found = toConvert.FirstOrDefault(x => x.Title == projectMineral.Title) != null;
				if (found == false && projectMineral.Title != editableMineral.Title && !projectMineral.Title.IsClassMineral()) {
					toConvert.Add(projectMineral);
				}
			}

			return toConvert.ToMineralGroup();
		}

		private void UpdateMixedMineralGroup()
		{
			StringBuilder title = new StringBuilder();
			StringBuilder shortCode = new StringBuilder();

			// Joins in list order: Calcite (CC) then Dolomite (DO) gives "Calcite-Dolomite" and
			// "CC-DO".
			foreach (MineralDisplayModel mineral in MixingMinerals) {
				title.Append(mineral.Title);
				shortCode.Append(mineral.ShortCode);

				if (MixingMinerals.IndexOf(mineral) != MixingMinerals.Count - 1) {
					title.Append("-");
					shortCode.Append("-");
				}
			}
			MixedMineralGroup.Title = title.ToString();
			MixedMineralGroup.ShortCode = shortCode.ToString();

			// Colour and description copied from a previous match are reset to the grey defaults
			// before the new check, so stale values do not remain.
			if (DoesMineralGroupExist) {
				MineralDisplayModel defaults = DefaultMineralGroup;
				MixedMineralGroup.Colour = defaults.Colour;
				MixedMineralGroup.Description = defaults.Description;
			}

			DoesMineralGroupExist = false;

			// The match must equal both title and short code; the colour channels are read with
			// .Value.
			if (MixingMinerals.Count > 1) {
				MineralGroup mineral = _mineralGroups.FirstOrDefault(x => x.Title == MixedMineralGroup.Title && x.ShortCode == MixedMineralGroup.ShortCode);
				if (mineral != null) {
					MixedMineralGroup.Colour = new HaveColour { R = mineral.R.Value, G = mineral.G.Value, B = mineral.B.Value };
					MixedMineralGroup.Description = mineral.Description;
					DoesMineralGroupExist = true;
				}
			}

			if (MixingMinerals.Count > 0) {
				IHaveColour color = MixingMinerals[0].Colour;
				// Folds the colours left to right, with each OverlayBlend step weighted 1/n; for
				// three minerals both steps use 1/3.
				for (int index = 1; index < MixingMinerals.Count; index++) {
					color = color.OverlayBlend(MixingMinerals[index].Colour, 1d / MixingMinerals.Count);
				}

				BaseMineral = color;
			}
			else {
				BaseMineral = null;
			}

			// The mixed group was changed in place, so its setter raised nothing; these calls
			// refresh the bindings.
			RaisePropertyChanged(() => CanCreateMixedMineralGroup);
			RaisePropertyChanged(() => CanShowResult);
			RaisePropertyChanged(() => MixedMineralGroup);
		}

		/// <summary>
		/// Keeps a single selection in the search list; the given item is marked even if it is not
		/// in that list.
		/// </summary>
		public void SelectMineral(MineralDisplayModel mineral)
		{
			foreach (MineralDisplayModel nextMineral in this.Minerals) {
				nextMineral.IsSelected = false;
			}

			mineral.IsSelected = true;
		}

		public void SelectMixingMineral(MineralDisplayModel mixingMineral)
		{
			foreach (MineralDisplayModel nextMixingMineral in this.MixingMinerals) {
				nextMixingMineral.IsSelected = false;
			}

			mixingMineral.IsSelected = true;
		}

		public void MoveSelectedMineralToMixingMinerals(MineralDisplayModel mineral)
		{
			mineral.IsSelected = false;
			this.Minerals.Remove(mineral);
			this.MixingMinerals.Add(mineral);
			UpdateMixedMineralGroup();
		}

		public void MoveSelectedMixingMineralToMinerals(MineralDisplayModel mixingMineral)
		{
			mixingMineral.IsSelected = false;
			this.MixingMinerals.Remove(mixingMineral);

			// The item returns to the search list only if it still matches the search text (an
			// empty text matches every title) and the catalogue holds a group with that title. It
			// goes before the first title that is greater in ordinal order, otherwise at the end.
			if (mixingMineral.Title.Contains(this._searchText, StringComparison.OrdinalIgnoreCase)) {
				MineralGroup mineral = _mineralGroups.FirstOrDefault(x => x.Title == mixingMineral.Title);
				if (mineral != null) {
					MineralDisplayModel foundItemGreaterIndex = this.Minerals.FirstOrDefault(x => String.CompareOrdinal(x.Title, mineral.Title) > 0);
					if (foundItemGreaterIndex != null) {
						int foundItemGreaterIndexIndex = this.Minerals.IndexOf(foundItemGreaterIndex);
						this.Minerals.Insert(foundItemGreaterIndexIndex, mixingMineral);
					}
					else {
						this.Minerals.Add(mixingMineral);
					}
				}
			}

			UpdateMixedMineralGroup();
		}

		public bool MoveSelectedMixingMineralToLocation(MineralDisplayModel selectedMixingMineral, MineralDisplayModel dropOn)
		{
			selectedMixingMineral.IsSelected = false;

			// The index is read before removal. With [A,B,C], dropping A on C gives [B,C,A], and
			// dropping C on A gives [C,A,B].
			int index = MixingMinerals.IndexOf(dropOn);
			if (index < 0) {
				// The selection flag is already cleared even when the drop target is not in the
				// mix.
				return false;
			}

			if (MixingMinerals.Contains(selectedMixingMineral)) {
				MixingMinerals.Remove(selectedMixingMineral);
			}

			// Items dragged straight from the search list are taken out of it as well.
			if (Minerals.Contains(selectedMixingMineral)) {
				Minerals.Remove(selectedMixingMineral);
			}

			MixingMinerals.Insert(index, selectedMixingMineral);
			UpdateMixedMineralGroup();

			return true;
		}

		public IHaveColour BaseMineral
		{
			get { return _baseMineral; }
			set
			{
				if (Equals(_baseMineral, value)) {
					return;
				}

				_baseMineral = value;
				RaisePropertyChanged(() => BaseMineral);
				// After the specific notice, every binding on the dialog is refreshed as well.
				RaiseAllPropertiesChanged();
			}
		}

		#endregion

		#endregion
	}
}
