/*
 * A view model for the borehole filter bar. Typing a borehole name dispatches a filter update.
 * When the store's borehole filter changes, the list of removable filter chips is rebuilt from its
 * classification group, sensor and state. Each chip's command dispatches a copy of the filter with
 * that one field cleared. Init must run first, because the setter, Update and the commands all use
 * the project id it stores.
 */
using IXTADOR.Shared.Services.General.Extensions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.SubComponents
{
	public class ProjectMineralBoreholeFilterViewModel : MvxComponent<AppState>
	{
		private string _projectId;

		private string _boreholeName = string.Empty;

		public ICommand ShowAdvancedBoreholeFilterCommand => new MvxCommand(ShowAdvancedBoreholeFilterCommandHandler);

		public MvxObservableCollection<RemoveFilterDisplayModel> Filters { get; } =
			new MvxObservableCollection<RemoveFilterDisplayModel>();

		public ProjectMineralBoreholeFilterViewModel(IStore<AppState> store) : base(store)
		{ }

		/// <summary>
		/// Must be called before any state update reaches Update, which looks up the project by
		/// this id.
		/// </summary>
		public void Init(string projectId)
		{
			_projectId = projectId;
		}

		public string BoreholeName
		{
			get { return _boreholeName; }
			set
			{
				// The value is compared before trimming, and then stored with its leading
				// whitespace removed, so " core" is stored as "core". A change event is raised and
				// the update is dispatched.
				if (value == _boreholeName) return;
				_boreholeName = value.TrimStart();
				RaisePropertyChanged();
				RaisePropertyChanged(() => BoreholeName);
				Dispatch(Actions.ActionCreator.UpdateProjectMineralSpectralClassificationBoreholeFilter(_projectId, _boreholeName));
			}
		}

		protected override void Update(AppState appState)
		{
			var state = appState.GetProject(_projectId).SpectralClassification;
			// The rebuild runs only when the filter's last-updated marker has changed, so
			// unrelated state changes leave the chips alone.
			if (DidChange(state.BoreholeFilter.LastUpdated(nameof(state.BoreholeFilter))))
			{
				UpdateFilterDisplay(state);
			}
		}

		private void ShowAdvancedBoreholeFilterCommandHandler()
		{
			Dispatch(new Messages.ShowProjectMineralDialog(_projectId, ProjectSpectralClassificationState.ProjectMineralDialog.AdvancedBoreholeFilter));
		}

		private void UpdateFilterDisplay(ProjectSpectralClassificationState state)
		{
			// The list is emptied and refilled in a fixed order: classification group, then
			// sensor, then state. Only non-null parts get a chip.
			Filters.Clear();
			var filter = state.BoreholeFilter.Object;

			if (filter.ClassificationGroup != null)
			{
				Filters.Add(new RemoveFilterDisplayModel(filter.ClassificationGroup.GROUPTITLE, () =>
				{
					// The field is cleared on the result of CloneJson, not on the captured filter,
					// and the rest of that filter is kept. The captured filter is the one seen
					// when the chips were built.
					var clone = filter.CloneJson();
					clone.ClassificationGroup = null;
					Dispatch(new Actions.UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess(_projectId, clone));
				}));
			}

			if (filter.Sensor != null)
			{
				Filters.Add(new RemoveFilterDisplayModel(filter.Sensor.ToString(), () =>
				{
					var clone = filter.CloneJson();
					clone.Sensor = null;
					Dispatch(new Actions.UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess(_projectId, clone));
				}));
			}

			if (filter.State != null)
			{
				Filters.Add(new RemoveFilterDisplayModel(filter.State.ToString(), () =>
				{
					var clone = filter.CloneJson();
					clone.State = null;
					Dispatch(new Actions.UpdateProjectMineralSpectralClassificationBoreholeFilterSuccess(_projectId, clone));
				}));
			}
		}
	}

	/// <summary>
	/// Pairs a chip label with the action that removes it. RemoveFilterCommand wraps that action in
	/// a new command every time it is read.
	/// </summary>
	public class RemoveFilterDisplayModel
	{
		public RemoveFilterDisplayModel(string name, System.Action removeFilterCommandHandler)
		{
			Name = name;
			RemoveFilterCommandHandler = removeFilterCommandHandler;
		}

		public ICommand RemoveFilterCommand => new MvxCommand(RemoveFilterCommandHandler);

		public string Name { get; set; }
		public System.Action RemoveFilterCommandHandler { get; }
	}
}
