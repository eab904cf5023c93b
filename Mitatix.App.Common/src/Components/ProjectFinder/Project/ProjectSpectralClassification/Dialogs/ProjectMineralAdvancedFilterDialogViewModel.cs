/*
 * Backs the advanced borehole filter dialog. Init stores the project id and starts a loader that
 * dispatches a fetch of classification mappings for all boreholes. Each store update copies that
 * fetch's busy and error state into the loader. When the mappings change, it rebuilds the group,
 * sensor and state option lists from the mappings of every borehole and restores the selection
 * from the current borehole filter. Apply dispatches the chosen values and closes the dialog,
 * Cancel only closes it, and the view model closes itself once the dialog state is no longer
 * AdvancedBoreholeFilter.
 */
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
	public class ProjectMineralAdvancedFilterDialogViewModel : MvxComponent<AppState>
	{
		#region SelectableSpectralGroup Class
		/// <summary>
		/// Pairs a group with its label; a null group stands for the "Any" entry.
		/// </summary>
		public class SelectableSpectralGroup
		{
			public ClassificationGroup ClassificationGroup { get; set; }
			public string DisplayName { get; set; }
		}
		#endregion

		#region SelectableSensor Class
		public class SelectableSensor
		{
			public Sensor? Sensor { get; set; }
			public string DisplayName { get; set; }
		}
		#endregion

		#region SelectableState Class
		public class SelectableState
		{
			public BoreholeQAQCStates? State { get; set; }
			public string DisplayName { get; set; }
		}
		#endregion

		#region Static Fields
		/// <summary>
		/// These shared "Any" entries carry null values, which are passed on when the user leaves a
		/// criterion unconstrained, and they are the fallback whenever no entry matches the filter.
		/// </summary>
		private static SelectableSpectralGroup anySpectralGroup = new SelectableSpectralGroup
		{
			DisplayName = "Any",
			ClassificationGroup = null,
		};
		private static SelectableSensor anySensor = new SelectableSensor { DisplayName = "Any", Sensor = null };
		private static SelectableState anyState = new SelectableState { DisplayName = "Any", State = null };
		#endregion

		#region Properties
		public SelectableSpectralGroup SelectedSpectralGroup
		{
			get => _selectedSpectralGroup;
			set
			{
				// These nested classes do not override Equals, so this is reference equality, and
				// a rebuilt entry with the same contents still counts as a change.
				if (Equals(_selectedSpectralGroup, value))
				{
					return;
				}
				_selectedSpectralGroup = value;
				// Notifying ApplyFilterCommand makes bound views read it again, which builds a
				// fresh command because its getter creates one on each read.
				RaisePropertyChanged(() => ApplyFilterCommand);
				RaisePropertyChanged(() => SelectedSpectralGroup);
			}
		}

		public SelectableSensor SelectedSensor
		{
			get => _selectedSensor;
			set
			{
				if (Equals(_selectedSensor, value))
				{
					return;
				}
				_selectedSensor = value;
				RaisePropertyChanged(() => ApplyFilterCommand);
				RaisePropertyChanged(() => SelectedSensor);
			}
		}

		public SelectableState SelectedState
		{
			get => _selectedState;
			set
			{
				if (Equals(_selectedState, value))
				{
					return;
				}
				_selectedState = value;
				RaisePropertyChanged(() => ApplyFilterCommand);
				RaisePropertyChanged(() => SelectedState);
			}
		}
		#endregion

		#region Fields
		SelectableSpectralGroup _selectedSpectralGroup;
		SelectableSensor _selectedSensor;
		SelectableState _selectedState;
		string _projectId;
		#endregion

		/// <summary>
		/// The Populate methods clear and refill these lists in place, so bound views see one Clear
		/// followed by one Add per entry.
		/// </summary>
		public MvxObservableCollection<SelectableSpectralGroup> SpectralGroups { get; } = new MvxObservableCollection<SelectableSpectralGroup>();
		public MvxObservableCollection<SelectableSensor> Sensors { get; } = new MvxObservableCollection<SelectableSensor>();
		public MvxObservableCollection<SelectableState> States { get; } = new MvxObservableCollection<SelectableState>();

		public ProjectMineralAdvancedFilterDialogViewModel(IStore<AppState> store) : base(store)
		{
			// The loader is built around LoadClassificationMappings, so starting it leads to the
			// fetch dispatch.
			FilterDetailLoader = new LoaderViewModel(LoadClassificationMappings);
			FilterDetailLoader.LoadingMessage = "Loading filter details";
		}

		#region ICommands
		public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);
		public ICommand ApplyFilterCommand => new MvxCommand(ApplyFilterCommandHandler);
		#endregion

		#region Loaders
		public LoaderViewModel FilterDetailLoader { get; }
		#endregion

		#region Public methods
		public void Init(string projectId)
		{
			_projectId = projectId;
			// The id must be set before Start, because the fetch dispatch reads _projectId.
			FilterDetailLoader.Start();
		}
		#endregion

		#region Action Handlers
		private void LoadClassificationMappings()
		{
			Dispatch(ActionCreator.FetchClassificationMappingsForAllBoreholes(_projectId));
		}
		#endregion

		#region Handle State Change
		protected override void Update(AppState appState)
		{
			ProjectState projectState = AppStateSelectors.GetProject(appState, _projectId);
			// The project may be missing from the store (closed or not yet added); nothing is
			// updated until it is present.
			if (projectState == null)
			{
				return;
			}
			ProjectSpectralClassificationState state = projectState.SpectralClassification;

			if (DidChange(state.Dialog.LastUpdated(nameof(ProjectSpectralClassificationState.Dialog))))
			{
				HandleDialogChanged(state);
			}

			// Busy and error state are copied on every update, not only when the mappings change.
			FilterDetailLoader.IsLoading = state.FilterDetails.IsBusy;
			FilterDetailLoader.ErrorMessage = state.FilterDetails.Exception?.Message;

			// Rebuilding resets the selections from the stored filter, so it runs only when the
			// mappings timestamp moves and the user's choices are not overwritten by unrelated
			// updates.
			if (DidChange(state.FilterDetails.LastUpdated("ClassificationMappingsForAllBoreholes")))
			{
				PopulateFilterSelections(projectState);
			}
		}

		private void HandleDialogChanged(ProjectSpectralClassificationState state)
		{
			if (state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.AdvancedBoreholeFilter)
			{
				Close(this);
			}
		}

		private void PopulateFilterSelections(ProjectState projectState)
		{
			ProjectSpectralClassificationState state = projectState.SpectralClassification;

			// Boreholes with no mapping wrapper or a null mapping list are skipped, and the rest
			// are flattened. Example: mappings A/s1 and A/s2 on two boreholes, plus a third
			// borehole with none, give groups [A] and sensors [s1, s2], with Distinct using each
			// type's own equality.
			List<ClassificationMapping> classificationMappings = projectState.Boreholes.Values.Select(x => x.SpectralClassification.ClassificationMappings?.Object).Where(x => x != null).SelectMany(x => x).ToList();
			List<ClassificationGroup> classificationGroups = classificationMappings.Select(x => x.ClassificationGroup).Distinct().ToList();
			List<Sensor> sensors = classificationMappings.Select(x => x.SensorId).Distinct().ToList();

			PopulateSpectralGroups(classificationGroups, state);
			PopulateSensors(sensors, state);
			PopulateStates(state);
		}

		private void PopulateSpectralGroups(List<ClassificationGroup> classificationGroups, ProjectSpectralClassificationState state)
		{
			SpectralGroups.Clear();
			SpectralGroups.Add(anySpectralGroup);

			foreach (ClassificationGroup classificationGroup in classificationGroups)
			{
				SpectralGroups.Add(new SelectableSpectralGroup
				{
					DisplayName = classificationGroup.GROUPTITLE,
					ClassificationGroup = classificationGroup
				});
			}

			if (state.BoreholeFilter.Object != null)
			{
				// If no entry matches, FirstOrDefault yields null, and the check below falls back
				// to the Any entry.
				SelectedSpectralGroup = SpectralGroups.FirstOrDefault(x => x.ClassificationGroup == state.BoreholeFilter.Object.ClassificationGroup);
			}

			if (SelectedSpectralGroup == null)
			{
				SelectedSpectralGroup = anySpectralGroup;
			}
			// The explicit notification still fires when the setter above saw the same value and
			// skipped it, because the list itself was rebuilt.
			RaisePropertyChanged(() => SelectedSpectralGroup);
		}

		private void PopulateSensors(List<Sensor> sensors, ProjectSpectralClassificationState state)
		{
			Sensors.Clear();
			Sensors.Add(anySensor);

			foreach (Sensor sensor in sensors)
			{
				Sensors.Add(new SelectableSensor
				{
					DisplayName = sensor.GetDescription(),
					Sensor = sensor
				});
			}

			if (state.BoreholeFilter.Object != null)
			{
				SelectedSensor = Sensors.FirstOrDefault(x => x.Sensor == state.BoreholeFilter.Object.Sensor);
			}

			if (SelectedSensor == null)
			{
				SelectedSensor = anySensor;
			}
			RaisePropertyChanged(() => SelectedSensor);
		}

		private void PopulateStates(ProjectSpectralClassificationState state)
		{
			States.Clear();
			States.Add(anyState);

			// Every value of the enum becomes an option, in the order Enum.GetValues returns them.
			foreach (BoreholeQAQCStates stateOption in Enum.GetValues(typeof(BoreholeQAQCStates)))
			{
				States.Add(new SelectableState
				{
					DisplayName = stateOption.GetDescription(),
					State = stateOption,
				});
			}

			if (state.BoreholeFilter.Object != null)
			{
				SelectedState = States.FirstOrDefault(x => x.State == state.BoreholeFilter.Object.State);
			}

			if (SelectedState == null)
			{
				SelectedState = anyState;
			}
			RaisePropertyChanged(() => SelectedState);
		}
		#endregion

		#region ICommand Handlers
		private void CancelCommandHandler()
		{
			Dispatch(new CloseProjectMineralDialog(_projectId));
		}

		private void ApplyFilterCommandHandler()
		{
			// Each criterion is null when its Any entry is chosen. The filter update is dispatched
			// before the close, so the filter is stored before the dialog state changes.
			Dispatch(new UpdateProjectMineralSpectralClassificationBoreholeAdvancedFilter(_projectId, SelectedSensor.Sensor, SelectedState.State, SelectedSpectralGroup.ClassificationGroup));
			Dispatch(new CloseProjectMineralDialog(_projectId));
		}
		#endregion
	}
}
