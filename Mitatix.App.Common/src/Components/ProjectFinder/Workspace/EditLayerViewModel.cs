/*
 * Backs a dialog that edits a workspace layer's title and description. SetLayer fills the fields
 * from an OverlayConfiguration. AcceptCommand checks the title and dispatches an
 * EditLayerForWorkspaceMessage to the store. Update copies the store's workspace save state into
 * IsBusy and Error. SetLayer must run before AcceptCommand executes, because the command reads the
 * layer's Order and Product. The view closes right after the dispatch, and also in Update when a
 * later save state reports Done.
 */
using System.Windows.Input;
using IXTADOR.Shared.Services.Workspace;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Workspace.Messages;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Services.Image;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Workspace
{
    public class EditLayerViewModel : MvxComponent<AppState>
    {
        private readonly IWorkspaceWriteModel _workspaceWriteModel;
        private OverlayConfiguration _layer;
        private string _projectId;
        /// <summary>
        /// Stays true until the first Update in which DidChange reports a changed save-state date,
        /// so a Done flag already present at that point does not close the view.
        /// </summary>
        private bool _firstUpdate = true;
        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        private string _error;

        public string Error
        {
            get { return _error; }
            private set
            {
                if (string.Equals(_error, value)) return;
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }
        

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value)) return;
                _title = value;
                // AcceptCommand builds a new command on each get, so raising its change makes
                // bindings fetch a fresh instance after every title or description edit.
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Title);
            }
        }

        private string _description;

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value)) return;
                _description = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => Description);
            }
        }

      
        public ICommand AcceptCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Whitespace-only titles are rejected too; the message goes to Error and
                    // nothing is dispatched or closed.
                    if (string.IsNullOrWhiteSpace(Title))
                    {
                        Error = "Please enter a title for the layer.";
                        return;
                    }
                    // The new WorkspaceLayer keeps the original layer's Order, ProductId and
                    // Sensor; only Title and Description come from the edited fields.
                    Dispatch(new EditLayerForWorkspaceMessage(_projectId, new WorkspaceLayer()
                    {
                        Title = Title,
                        Description = Description,
                        Order = _layer.Order,
                        ProductId = _layer.Product.ProductId,
                        Sensor = _layer.Product.Sensor
                    }));
                    Close(this);
                });
            }
        }
        public ICommand CancelCommand
        {
            get { return new MvxCommand(() => Close(this)); }
        }
        public EditLayerViewModel(IStore<AppState> store, IWorkspaceWriteModel workspceWriteModel) : base(store)
        {
            _workspaceWriteModel = workspceWriteModel;
        }


        /// <summary>
        /// Setting Title and Description here goes through their setters, so bindings are notified
        /// and AcceptCommand is re-raised with the layer's current values.
        /// </summary>
        public void SetLayer(OverlayConfiguration layer)
        {
            _layer = layer;
            Title = _layer.Title;
            Description = _layer.Description;
        }

        protected override void Update(AppState state)
        {
            // The project id is taken from the first state that supplies a non-empty one and is
            // never replaced afterwards, even if the navigation state moves to another project.
            if (string.IsNullOrEmpty(_projectId))
            {
                _projectId = state.NavigationState.ProjectId;
            }
            // IsBusy and Error are refreshed only when DidChange reports the save state's
            // ChangedDate as changed; otherwise both keep their last values.
            if (DidChange(state.NavigationState.WorkspaceSaveState.ChangedDate))
            {
                IsBusy = state.NavigationState.WorkspaceSaveState.IsBusy;
                Error = state.NavigationState.WorkspaceSaveState.Error;

                if (!_firstUpdate && state.NavigationState.WorkspaceSaveState.Done)
                {
                    Close(this);
                }

                _firstUpdate = false;
            }
        }
    }
}
