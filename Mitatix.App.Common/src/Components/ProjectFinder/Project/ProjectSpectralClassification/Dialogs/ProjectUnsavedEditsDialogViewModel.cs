/*
 * Drives the dialog that lists a project's unsaved mineral group and spectral classification edits
 * before the user moves on to project or borehole selection. Update reads the project's spectral
 * classification state. When the pending edits change, it either shows them in Minerals and
 * SpectralClassifications or, once none remain, dispatches a dialog close followed by the
 * navigation that dialogOption selects. Save starts Saver, which dispatches SaveChanges, so a save
 * that clears the pending edits reaches that same close-and-continue path. The dialog closes
 * itself when the store's dialog value is neither of the two pending-edits options.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DataModels;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.DisplayModels;
using Mitatix.App.Common.General;
using Mitatix.App.Common.ViewModels;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    class ProjectUnsavedEditsDialogViewModel : MvxComponent<AppState>
    {
        private bool _doNotShowUnsavedChangesMessage;
        private List<EditableUsedMineralGroupModel> _minerals;
        private List<EditedSpectralClassification> _spectralClassifications;
        private string _projectId;
        /// <summary>
        /// Chooses the navigation that follows once the edits are dealt with. Init sets it, and
        /// Initialize replaces it with the store's dialog value on the first Update that finds the
        /// project.
        /// </summary>
        private ProjectSpectralClassificationState.ProjectMineralDialog dialogOption;
        /// <summary>
        /// Keeps Initialize to a single run.
        /// </summary>
        private bool _init;

        public ICommand SaveAndContinueCommand => new MvxCommand(SaveAndContinueCommandHandler);
        
        public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);
        
        public ICommand ContinueWithoutSavingCommand => new MvxCommand(ContinueWithoutSavingCommandHandler);

        public List<EditableUsedMineralGroupModel> Minerals
        {
            get { return _minerals; }
            private set
            {
                if (Equals(_minerals, value)) return;
                _minerals = value;
                RaisePropertyChanged(() => Minerals);
            }
        }

        public List<EditedSpectralClassification> SpectralClassifications
        {
            get { return _spectralClassifications; }
            private set
            {
                if (Equals(_spectralClassifications, value)) return;
                _spectralClassifications = value;
                RaisePropertyChanged(() => SpectralClassifications);
            }
        }

        public LoaderViewModel Saver { get; }

        public bool DoNotShowUnsavedChangesMessage
        {
            get { return _doNotShowUnsavedChangesMessage; }
            set
            {
                if (_doNotShowUnsavedChangesMessage == value) return;
                _doNotShowUnsavedChangesMessage = value;
                RaisePropertyChanged(() => DoNotShowUnsavedChangesMessage);
                // Each change is also dispatched with the project id, so the store receives the
                // checkbox value.
                Dispatch(new DoNotShowProjectMineralUnsavedChangesMessageChanged(_projectId, _doNotShowUnsavedChangesMessage));
            }
        }

        public ProjectUnsavedEditsDialogViewModel(IStore<AppState> store) : base(store)
        {
            // Saver runs SaveUnsavedChanges when started. Its error message is set in
            // HandleDialogChanged.
            Saver = new LoaderViewModel(SaveUnsavedChanges);
            Saver.LoadingMessage = "Saving changes...";
        }

        public void Init(string projectId, ProjectSpectralClassificationState.ProjectMineralDialog dialogOption)
        {
            _projectId = projectId;
            this.dialogOption = dialogOption;
        }

        private void Initialize(AppState appState)
        {
            if (_init) return;
            // Update calls this only once the project is in the state.
            var state = AppStateSelectors.GetProject(appState, _projectId).SpectralClassification;
            dialogOption = state.Dialog.Object;
            _init = true;
        }

        protected override void Update(AppState appState)
        {
            // The project may be missing from the store; nothing is updated until it is present.
            if (AppStateSelectors.GetProject(appState, _projectId) == null)
                return;
            // Runs before the checks below so dialogOption already holds the store's value when
            // navigation is chosen.
            Initialize(appState);
            var state = AppStateSelectors.GetProject(appState, _projectId).SpectralClassification;
            // The string names this check for DidChange, keeping it apart from the unnamed Dialog
            // check below.
            if (DidChange(state.PendingEdits.LastUpdated, "projectState.UsedMineralGroups.LastUpdated"))
            {
                HandlePendingEditsChanged(state);
            }

            if (DidChange(state.Dialog.LastUpdated))
            {
                HandleDialogChanged(state);
            }
        }

        private void HandleDialogChanged(ProjectSpectralClassificationState state)
        {
            // Saver shows whatever exception the dialog state carries and clears its message when
            // there is none, so an old error does not linger.
            if (state.Dialog.Exception != null)
            {
                Saver.ErrorMessage = state.Dialog.Exception.Message;
            }
            else
            {
                Saver.ErrorMessage = null;
            }

            // Only the two pending-edits options keep this dialog open; any other value closes it.
            if (state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToProjectSelection &&
                state.Dialog.Object != ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToBoreholeSelection)
            {
                Close(this);
            }
        }

        private void HandlePendingEditsChanged(ProjectSpectralClassificationState state)
        {
            // With no pending edits left there is nothing to show, so the dialog closes and
            // continues on to the chosen navigation.
            if (!state.PendingEdits.Object.HasPendingEdits)
            {
                CloseAndContinue();
                return;
            }


            DisplayPendingEdits(state);
        }

        private void DisplayPendingEdits(ProjectSpectralClassificationState state)
        {
            // Minerals takes the store's list as it is, while each edited borehole is wrapped in
            // an EditedSpectralClassification for display.
            Minerals = state.PendingEdits.Object.EditedMinerals;
            SpectralClassifications = new List<EditedSpectralClassification>(state.PendingEdits.Object.EditedSpectralClassifications
                .Select(x => new EditedSpectralClassification(x)));
            
            // Raised again because the Minerals setter skips notification when it receives the
            // same list reference as before.
            RaisePropertyChanged(() => Minerals);
            RaisePropertyChanged(() => SpectralClassifications);
        }

        /// <summary>
        /// Pairs a borehole's name with its unsaved mineral class mappings, grouped by spectral
        /// classification filter.
        /// </summary>
        public class EditedSpectralClassification
        {
            public EditedSpectralClassification(Mosaic.BoreholeState borehole)
            {
                BoreholeName = borehole.Name;
                Changes = borehole.SpectralClassification.UnsavedMineralClassMappings.Object;
            }

            public string BoreholeName { get; }

            public SafeDictionary<SpectralClassificationFilter, IEnumerable<UnsavedMineralClassMapping>> Changes { get; }
        }

        /// <summary>
        /// Makes CloseAndContinue act only on its first call. This holds whether that call comes
        /// from the edits clearing in Update or from ContinueWithoutSaving.
        /// </summary>
        private volatile bool _isClosing;
        private void CloseAndContinue()
        {
            if (!_isClosing)
            {
                _isClosing = true;
                // The close is dispatched before the navigation action.
                Dispatch(new CloseProjectMineralDialog(_projectId));
                NavigateToContinue();
            }
        }
        
        private void NavigateToContinue()
        {
            // Any other dialog value leads to no navigation.
            switch (dialogOption)
            {
                case ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToProjectSelection:
                    Dispatch(ActionsCreator.UnselectProject());
                    break;
                case ProjectSpectralClassificationState.ProjectMineralDialog.PendingEditsAndContinueToBoreholeSelection:
                    Dispatch(Components.ActionsCreator.UnselectEditing());
                    break;
            }
        }
        
        private void SaveUnsavedChanges()
        {
            Dispatch(ActionCreator.SaveChanges(_projectId));
        }
        
        private void SaveAndContinueCommandHandler()
        {
            // Nothing navigates here. Continuing happens only when a later Update finds no pending
            // edits.
            Saver.Start();
        }

        private void CancelCommandHandler()
        {
            // Dispatches the close but skips NavigateToContinue, so no unselect action is sent.
            Dispatch(new CloseProjectMineralDialog(_projectId));
        }
    
        private void ContinueWithoutSavingCommandHandler()
        {
            CloseAndContinue();
        }
    }
}
