/*
 * Backs the dialog shown when inactivity is detected on a project. Its refresh command starts a
 * loader that dispatches a mineral lock fetch, and store updates then drive both the loader and
 * the closing of the dialog. Init must supply the project id before any update or refresh, because
 * every selector call and dispatch uses it. The view model closes itself when the project leaves
 * the store or the dialog state is no longer InactivityDetected. It also asks the store to close
 * the dialog once a refresh finishes with no info on the loader.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using IXTADOR.Shared.Services.Locks;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
	public class ProjectEditorInactiveDialogViewModel : MvxComponent<AppState>
	{
		#region Fields
		private string projectId;
		private IProjectLockData _lockData;
		private IProjectMineralLockData _projectLockObject;
		#endregion

		#region Properties
		/// <summary>
		/// A new command is built on each read, and executing it only hands off to
		/// RefreshLockLoader.Start.
		/// </summary>
		public ICommand RefreshLockCommand => new MvxCommand(RefreshLockCommandHandler);
		public IProjectLockData LockData
		{
			get { return _lockData; }
			private set
			{
				// Setting the same value again is ignored, so bound views are not notified for no
				// change.
				if (Equals(_lockData, value)) { return; }
				_lockData = value;
				RaisePropertyChanged(() => LockData);
			}
		}

		public LoaderViewModel RefreshLockLoader { get; }

		public IProjectMineralLockData LockObject
		{
			get { return _projectLockObject; }
			private set
			{
				if (Equals(_projectLockObject, value)) { return; }
				_projectLockObject = value;
				RaisePropertyChanged(() => LockObject);
			}
		}
		#endregion

		public ProjectEditorInactiveDialogViewModel(IStore<AppState> store) : base(store)
		{
			// The loader is built around RefreshLockAction, which links the refresh command to the
			// fetch dispatch.
			RefreshLockLoader = new LoaderViewModel(RefreshLockAction);
		}

		#region Public Methods
		public void Init(string projectId)
		{
			// Until Init runs the id is null, and both the selector in Update and the fetch
			// dispatch would use that null.
			this.projectId = projectId;
		}
		#endregion

		#region Action Handlers
		private void RefreshLockAction()
		{
			Dispatch(ActionCreator.FetchProjectMineralLock(projectId));
		}
		#endregion

		#region Handle State Change
		protected override void Update(AppState appState)
		{
			//check to see if project is still open
			ProjectState project = AppStateSelectors.GetProject(appState, projectId);
			// A project missing from the store closes the dialog, and the early return keeps the
			// lines below from dereferencing null.
			if (project == null)
			{
				base.Close(this);
				return;
			}

			ProjectSpectralClassificationState currentState = project.SpectralClassification;

			// Only a new timestamp for the lock status change reaches UpdateLockStatus, so
			// unrelated store updates leave the loader untouched.
			if (DidChange(currentState.MineralLock.LastStatusChange("MineralLockStatusChanged")))
			{
				UpdateLockStatus(currentState);
			}

			if (DidChange(currentState.Dialog.LastUpdated(nameof(ProjectSpectralClassificationState.Dialog))))
			{
				HandleDialogChanged(currentState);
			}
		}
		private void HandleDialogChanged(ProjectSpectralClassificationState state)
		{
			if (state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.InactivityDetected)
			{
				Close(this);
			}
		}

		private void UpdateLockStatus(ProjectSpectralClassificationState state)
		{
			// The previous flag is kept so a falling edge of the busy state can be detected below.
			bool oldIsLoading = RefreshLockLoader.IsLoading;
			RefreshLockLoader.IsLoading = state.MineralLock.IsBusy;
			RefreshLockLoader.ErrorMessage = state.MineralLock.Exception?.Message;
			// While the loader has info to show, the method stops here and the dialog stays open.
			if (RefreshLockLoader.HasInfo) {
				return;
			}

			// Example: the old value was true and IsBusy is now false, so close is dispatched; if
			// it was already false, later status changes dispatch nothing.
			if (oldIsLoading && !RefreshLockLoader.IsLoading)
			{
				Dispatch(new CloseProjectMineralDialog(projectId));
			}
		}
		#endregion
		#region ICommand Handlers
		private void RefreshLockCommandHandler()
		{
			RefreshLockLoader.Start();
		}
		#endregion
	}
}
