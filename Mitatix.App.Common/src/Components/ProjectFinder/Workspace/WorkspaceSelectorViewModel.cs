/*
 * Keeps an observable list of selectable workspaces for one project in line with the store and
 * picks the current selection. Update rebuilds only when the workspace data timestamp changes or
 * the borehole id differs from the last one seen. UpdateWorkspaces then adds a virtual "-- No
 * Workspace --" entry if none exists, drops entries missing from the store and refreshes the rest,
 * and appends new ones. SetDefaultWorkspace then chooses what to select. Assigning the
 * SelectedWorkspace property dispatches a SelectWorkspaceMessage. Writing the field directly only
 * raises notifications, which lets the store's active workspace show without a new message.
 */
namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Mitatix.App.Common.Components.ProjectFinder.Project;
    using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
    using Mitatix.App.Common.Redux;
    using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

    public class WorkspaceSelectorViewModel : MvxComponent<AppState>
    {
        private string              _projectId;
        private SelectableWorkspace _selectedWorkspace;
        private string              _boreholeId;
        private bool                _defaultWorkspacesDisabled;

        public SelectableWorkspace SelectedWorkspace
        {
            get { return _selectedWorkspace; }
            set
            {
                if (Equals(_selectedWorkspace, value))
                    return;

                // When nothing was selected and the new value has no id, the selection and
                // notifications update but no message is dispatched.
                if (_selectedWorkspace == null && value?.WorkspaceId == null)
                {
                    // Sometimes workspace switching screws up. It will think a workspace that has an id got overwritten by no workspace
                    // This prevents that issue.
                    _selectedWorkspace = value;
                    RaisePropertyChanged(() => ValidWorkspaceSelected);
                    RaisePropertyChanged(() => SelectedWorkspace);
                    return;
                }

                _selectedWorkspace = value;
                RaisePropertyChanged(() => ValidWorkspaceSelected);
                RaisePropertyChanged(() => SelectedWorkspace);
                // Selecting an entry without an id dispatches the message with a null id.
                Dispatch(new SelectWorkspaceMessage(value?.WorkspaceId));
            }
        }

        /// <summary>
        /// False when nothing is selected or the selected entry's WorkspaceId is null.
        /// </summary>
        public bool ValidWorkspaceSelected => SelectedWorkspace?.WorkspaceId != null;

        /// <summary>
        /// The virtual entry counts too, so the virtual entry plus one real workspace gives 2,
        /// which is true.
        /// </summary>
        public bool HasWorkspaces => Workspaces.Count() > 1;

        public ObservableCollection<SelectableWorkspace> Workspaces { get; } = new ObservableCollection<SelectableWorkspace>();

        public WorkspaceSelectorViewModel(IStore<AppState> store) : base(store)
        {
            
        }

        public void Init(string projectId)
        {
            _projectId = projectId;

            // The field is cleared directly, so no message is dispatched and no notification is
            // raised.
            _selectedWorkspace = null;
            Workspaces.Clear();
        }

        protected override void Update(AppState state)
         {
            if (_projectId == null)
                return;

            var projectState = state.GetProject(_projectId);

            // A changed borehole id forces a rebuild and a new default choice even when the
            // workspace data is unchanged.
            if (!DidChange(projectState.WorkspaceData.LastUpdated) && _boreholeId == state.NavigationState.BoreholeId) 
                return;

            _boreholeId = state.NavigationState.BoreholeId;
            _defaultWorkspacesDisabled = state.SettingsState.DefaultWorkspacesDisabled;

            var newWorkspace = UpdateWorkspaces(projectState);
            SetDefaultWorkspace(newWorkspace, projectState);

            RaisePropertyChanged(() => HasWorkspaces);
        }

        private SelectableWorkspace UpdateWorkspaces(ProjectState projectState)
        {
            SelectableWorkspace newWorkspace = null;

            bool isLastModified = false;

            // The virtual entry is added only when none exists, and on that pass it becomes the
            // first candidate for selection.
            if (Workspaces.Any(x => x.IsVirtual) == false)
            {
                var virtualWorkspace = new SelectableWorkspace();
                virtualWorkspace.ConfigureVirtual("-- No Workspace --");
                Workspaces.Add(virtualWorkspace);
                newWorkspace = virtualWorkspace;
            }

            //not virtual
            foreach (var workspace in Workspaces.Where(x => !x.IsVirtual).ToList())
            {
                var dtoWorkspace = projectState.Workspaces.FirstOrDefault(x => x._id == workspace.WorkspaceId);

                if (dtoWorkspace == null)
                {
                    // When the selected entry is removed, the field is cleared directly so that
                    // SetDefaultWorkspace takes its nothing-selected branch.
                    if (Equals(_selectedWorkspace, workspace))
                        _selectedWorkspace = null;

                    Workspaces.Remove(workspace);
                }
                else
                {
                    workspace.ConfigureWith(dtoWorkspace);
                }
            }

            foreach (var workspace in projectState.Workspaces)
            {
                if (Workspaces.FirstOrDefault(x => x.WorkspaceId == workspace._id) == null)
                {
                    var addWorkspace = new SelectableWorkspace();
                    addWorkspace.ConfigureWith(workspace);
                    Workspaces.Add(addWorkspace);

                    // Only a single new entry is returned. The first load with three workspaces
                    // adds the virtual entry and then three more, so it returns null. A later
                    // update that adds exactly one workspace returns that one.
                    if (newWorkspace == null)
                        newWorkspace = addWorkspace;
                    else
                        isLastModified = true;
                }
            }

            return isLastModified ? null : newWorkspace;
        }

        private void SetDefaultWorkspace(SelectableWorkspace newWorkspace, ProjectState projectState)
        {
            // With nothing selected, the store's active workspace is written directly, which
            // dispatches nothing; the default workspace and the virtual entry are set through the
            // property. With a selection, it switches only to a single newly added entry.
            if (SelectedWorkspace == null)
            {
                var defaultWorkspace = Workspaces.FirstOrDefault(x => x.IsDefault);

                // A workspace marked default wins unless default workspaces are disabled in
                // settings.
                if (defaultWorkspace != null && _defaultWorkspacesDisabled == false)
                {
                    SelectedWorkspace = defaultWorkspace;
                }
                else
                {
                    var selectActiveWorkspace = Workspaces.FirstOrDefault(x =>x.WorkspaceId == projectState.SelectedWorkspace?._id);

                    if (selectActiveWorkspace != null)
                    {
                        _selectedWorkspace = selectActiveWorkspace;
                        RaisePropertyChanged(() => ValidWorkspaceSelected);
                        RaisePropertyChanged(() => SelectedWorkspace);
                    }
                    else
                    {
                        var virtualWorkspace = Workspaces.FirstOrDefault(x => x.IsVirtual);
                        SelectedWorkspace = virtualWorkspace;
                    }
                }
            }
            else
            {
                if (newWorkspace != null)
                    SelectedWorkspace = newWorkspace;
            }
        }
    }
}
