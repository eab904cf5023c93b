/*
 * Holds the workspace menu state for one project. It copies the editing, saving and change flags
 * from the store, exposes commands that dispatch workspace messages or open dialogs, and decides
 * what happens when a borehole is about to close. Selection comes from the injected
 * WorkspaceSelectorViewModel, which the constructor assigns, Init resets with the same project id,
 * and Start attaches as a child. Update ignores state until Init has set a project id. After that
 * it copies the project's workspace flags whenever the value of WorkspacesChanged differs, and it
 * keeps the last state for WillCloseBorehole.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    using System;
    using Mitatix.App.Common.Components.ProjectFinder.Project;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
    using Mitatix.App.Common.Components.Settings.Messages;
    using Mitatix.App.Common.Redux;
    using Mitatix.App.Common.ViewModels;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;

    using IXTADOR.Shared.Services.Workspace;
    using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

    using System.Windows.Input;

    public class WorkspaceMenuViewModel : MvxComponent<AppState>
    {
        private readonly IMvxViewModelLoader _viewModelLoader;
        private readonly IStore<AppState> _store;
        private string _projectId;
        private bool _showEditControls;
        private bool _isEditingWorkspace;
        private bool hasChanges;
        private string _workspaceSaveError;
        private bool _isBusySavingWorkspace;
        private WorkspaceSelectorViewModel _workspaceSelector;
        private AppState _lastKnownState;
        private bool _hasWorkspaceEditRights;

        /// <summary>
        /// Changing the id raises the two commands that read it, so bindings fetch fresh command
        /// instances.
        /// </summary>
        private string ProjectId 
        { 
            get { return _projectId; } 
            set
            {
                if (string.Equals(_projectId, value, StringComparison.Ordinal))
                    return;

                _projectId = value;
                RaisePropertyChanged(() => EditWorkspaceCommand);
                RaisePropertyChanged(() => CancelWorkspaceEditCommand);
                RaisePropertyChanged(() => ProjectId);
            }
        }
       
        /// <summary>
        /// True when the selector reports more than one entry or when edit controls are shown.
        /// </summary>
        public bool HasContent => WorkspaceSelector.HasWorkspaces || ShowEditControls;

        public bool HasWorkspaces => WorkspaceSelector.HasWorkspaces;

        public bool HasWorkspaceEditRights
        {
            get { return _hasWorkspaceEditRights; }
            set
            {
                if (_hasWorkspaceEditRights == value)
                    return;

                _hasWorkspaceEditRights = value;
                RaisePropertyChanged(() => HasWorkspaceEditRights);

                // Losing or gaining edit rights during an edit dispatches a cancel.
                // IsEditingWorkspace itself only changes later, when Update copies it from the
                // store.
                if (IsEditingWorkspace)
                    CancelWorkspaceEditCommand.Execute(null);
            }
        }

        public bool ShowEditControls
        {
            get { return _showEditControls; }
            set
            {
                if (_showEditControls == value)
                    return;

                _showEditControls = value;
                RaisePropertyChanged(() => HasContent);
                RaisePropertyChanged(() => ShowCreateWorkspace);
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => ShowEditControls);

                // Hiding or showing the edit controls during an edit likewise dispatches a cancel
                // message.
                if (IsEditingWorkspace)
                    CancelWorkspaceEditCommand.Execute(null);
            }
        }

        public bool IsEditingWorkspace
        {
            get { return _isEditingWorkspace; }
            set
            {
                if (_isEditingWorkspace == value)
                    return;

                _isEditingWorkspace = value;
                RaisePropertyChanged(() => ShowCreateWorkspace);
                RaisePropertyChanged(() => IsEditingWorkspace);
            }
        }

        public bool HasChanges
        {
            get { return hasChanges; }
            set
            {
                if (hasChanges == value)
                    return;

                hasChanges = value;
                RaisePropertyChanged(() => HasChanges);
            }
        }

        public bool ShowCreateWorkspace
        {
            // True only when edit controls are shown, no workspace with an id is selected and no
            // edit is in progress. For example, with edit controls shown and the "-- No Workspace
            // --" entry selected outside an edit, it is true.
            get { return ShowEditControls && _workspaceSelector.ValidWorkspaceSelected == false && !IsEditingWorkspace; }
        }

        public bool CanEdit
        {
            get
            {
                // Needs both a selected workspace that has an id and visible edit controls.
                return _workspaceSelector.ValidWorkspaceSelected && ShowEditControls;
            }
        }

        public ICommand CreateWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The hint is disabled before the dialog opens. The "as" cast gives null if
                    // the loader returns another type.
                    Dispatch(new DisableWorkspaceHintMessage());

                    var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<CreateWorkspaceViewModel>(), null) as CreateWorkspaceViewModel;

                    ShowDialog(viewModel);
                });
            }
        }

        public ICommand EditWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // This command only dispatches messages. The editing flag follows later
                    // through Update.
                    if (!_workspaceSelector.ValidWorkspaceSelected)
                        return;

                    Dispatch(new DisableWorkspaceHintMessage());
                    Dispatch(new StartWorkspaceEditMessage(ProjectId));
                });
            }
        }

        public ICommand ResetWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Dispatches the current selection's id again, or null when nothing is
                    // selected.
                    Dispatch(new SelectWorkspaceMessage(WorkspaceSelector.SelectedWorkspace?.WorkspaceId));
                });
            }
        }

        public ICommand ManageWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (!_workspaceSelector.ValidWorkspaceSelected)
                        return;

                    Dispatch(new DisableWorkspaceHintMessage());

                    var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<ManageWorkspaceViewModel>(), null) as ManageWorkspaceViewModel;

                    ShowDialog(viewModel);
                });
            }
        }

        public ICommand SaveWorkspaceCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The write and read models are resolved from the Mvx container each time the
                    // command runs, not held by this class.
                    Dispatch(new Project.Workspace.Actions.SaveWorkspace(Mvx.Resolve<IWorkspaceWriteModel>(), Mvx.Resolve<IWorkspaceReadModel>(), null, false));
                });
            }
        }

        public ICommand CancelWorkspaceEditCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Dispatch(new CancelWorkspaceEditMessage(ProjectId));
                });
            }
        }

        public string WorkspaceSaveError
        {
            get { return _workspaceSaveError; }
            set
            {
                if (string.Equals(_workspaceSaveError, value, StringComparison.Ordinal))
                    return;

                _workspaceSaveError = value;
                RaisePropertyChanged(() => WorkspaceSaveError);
            }
        }

        public bool IsBusySavingWorkspace
        {
            get { return _isBusySavingWorkspace; }
            set
            {
                if (_isBusySavingWorkspace == value)
                    return;

                _isBusySavingWorkspace = value;
                RaisePropertyChanged(() => IsBusySavingWorkspace);
            }
        }

        public WorkspaceSelectorViewModel WorkspaceSelector
        {
            get { return _workspaceSelector; }
            set
            {
                if (Equals(_workspaceSelector, value))
                    return;

                _workspaceSelector = value;
                RaisePropertyChanged(() => HasContent);
                RaisePropertyChanged(() => HasWorkspaces);
                RaisePropertyChanged(() => ShowCreateWorkspace);
                RaisePropertyChanged(() => CanEdit);
                RaisePropertyChanged(() => EditWorkspaceCommand);
                RaisePropertyChanged(() => ResetWorkspaceCommand);
                RaisePropertyChanged(() => ManageWorkspaceCommand);
                RaisePropertyChanged(() => WorkspaceSelector);
            }
        }

        public WorkspaceMenuViewModel(IStore<AppState> store, 
                                      WorkspaceSelectorViewModel workspaceSelector,
                                      IMvxViewModelLoader viewModelLoader) : base(store)
        {
            // Going through the property setter raises every notification that depends on the
            // selector.
            WorkspaceSelector = workspaceSelector;
            _viewModelLoader = viewModelLoader;
            _store = store;
        }

        public void Init(string projectId)
        {
            // Setting the project id first lets the reset flags below apply to that project.
            // Clearing _lastKnownState turns off the hint path in WillCloseBorehole until the next
            // Update.
            ProjectId = projectId;
            ShowEditControls = false;
            _lastKnownState = null;
            WorkspaceSaveError = null;
            IsBusySavingWorkspace = false;
            HasChanges = false;
            IsEditingWorkspace = false;

            // The selector receives the same project id and clears its own list and selection.
            WorkspaceSelector?.Init(projectId);
        }

        public override void Start()
        {
            base.Start();

            // The selector is attached as a child only when Start runs. A selector assigned later
            // is not attached here.
            if (WorkspaceSelector != null)
                AddChild(WorkspaceSelector);
        }

        protected override void Update(AppState state)
        {
            // No project is set before Init, so state is ignored until then.
            if (ProjectId == null)
                return;

            _lastKnownState = state;
            var projectState = state.GetProject(ProjectId);

            // The four flags are copied only when DidChange reports a change in WorkspacesChanged,
            // so at other times they keep their last copied values.
            if (DidChange(projectState.WorkspacesChanged))
            {
                IsBusySavingWorkspace = projectState.IsBusySavingWorkspace;
                WorkspaceSaveError = projectState.WorkspaceSaveErrorMessage;
                IsEditingWorkspace = projectState.IsEditingWorkspace;
                HasChanges = projectState.HasWorkspaceChanges;

                // Both properties depend on the selector's selection, which can change without any
                // setter here running, so they are raised again.
                RaisePropertyChanged(() => ShowCreateWorkspace);
                RaisePropertyChanged(() => CanEdit);
            }
        }

        /// <summary>
        /// Either runs willCloseAccepted at once or shows one dialog that decides whether it runs.
        /// Without edit rights, closing always goes ahead. With edit rights, the hint dialog comes
        /// first if the hint was not viewed and there are changes. Next comes the save prompt if
        /// edit controls are shown and there are changes. Otherwise closing goes ahead.
        /// </summary>
        internal void WillCloseBorehole(Action willCloseAccepted)
        {
            if (HasWorkspaceEditRights)
            {
                // _lastKnownState is null before the first Update, and Init sets it back to null;
                // the hint is skipped until a state is known.
                if (_lastKnownState?.SettingsState.WorkspaceCreationHintViewed == false && HasChanges)
                {

                    Dispatch(new DisableWorkspaceHintMessage());

                    var didYouKnowModel = new DidYouKnowWorkspaceViewModel(_store);

                    // Accepting opens the create-workspace dialog and does not run
                    // willCloseAccepted, so the borehole stays open. Rejecting closes the
                    // borehole.
                    didYouKnowModel.OnAccepted = new Action(() =>
                        {
                            var viewModel = _viewModelLoader.LoadViewModel(new MvxViewModelRequest<CreateWorkspaceViewModel>(), null) as CreateWorkspaceViewModel;
                            ShowDialog(viewModel);
                        });

                    didYouKnowModel.OnRejected = willCloseAccepted;

                    ShowDialog(didYouKnowModel);

                    // The return stops the direct call at the end, so closing happens only through
                    // a dialog callback.
                    return;
                }


                if (ShowEditControls && HasChanges)
                {
                    var confirmDialogModel = new ConfirmDialogViewModel();
                    var title = "Unsaved Changes";
                    var message = "You have made changes to the workspace that have not been saved.\n\nDo you want to save these changes?";

                    // SAVE saves the selected workspace when it has an id, and otherwise opens the
                    // create dialog; it never calls willCloseAccepted. The left button closes the
                    // borehole without saving. No OnRejected action is set.
                    confirmDialogModel.ConfigureAsMessageBox(title, message, new DialogConfiguration
                    {
                            AcceptText = "SAVE",
                            RejectText = "CANCEL",
                            OnAccepted = new Action(() =>
                            {
                                if (WorkspaceSelector.ValidWorkspaceSelected)
                                    SaveWorkspaceCommand.Execute(null);
                                else
                                    CreateWorkspaceCommand.Execute(null);
                            }),
                            OnLeftButton = willCloseAccepted,
                            LeftButtonText = "CLOSE BOREHOLE",
                            ShowLeftButton = true
                        });

                    ShowDialog(confirmDialogModel);
                    return;
                }
            }

            // Reached when there are no edit rights, or no changes, or changes while edit controls
            // are hidden.
            willCloseAccepted();
        }
    }
}
