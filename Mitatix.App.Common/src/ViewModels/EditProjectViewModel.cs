/*
 * Edits a project's pixel size against the Redux store. On the first usable store update it
 * captures the selected project's identifier and current pixel size. Accept dispatches an update
 * action unless the size is unchanged. Later store updates mirror the project's saving flag and
 * error, and the screen closes when a save it was waiting on ends without an error.
 */
using System.Windows.Input;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
    public partial class EditProjectViewModel : MvxComponent<AppState>
    {
        private double _pixelSize;
        private bool _updating;
        private string _errorMessage;
        private string _projectId;
        /// <summary>
        /// The size read from the store when the screen first bound, used to detect whether
        /// anything changed.
        /// </summary>
        private double _initialPixelSize;

        public double PixelSize
        {
            get { return _pixelSize; }
            set {
                if (_pixelSize == value) {
                    return;
                }
                _pixelSize = value;
                // Announces AcceptCommand as well, so bindings fetch a new command instance after
                // each edit.
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => PixelSize);
            }
        }

        public bool Updating
        {
            get { return _updating; }
            set {
                if (_updating == value) {
                    return;
                }
                _updating = value;
                RaisePropertyChanged(() => Updating);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set {
                if (string.Equals(_errorMessage, value)) {
                    return;
                }
                _errorMessage = value;
                RaisePropertyChanged(() => DidFail);
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool DidFail => !string.IsNullOrEmpty(ErrorMessage);

        public EditProjectViewModel(IStore<AppState> store)
            : base(store)
        {
            // Kept here as well as passed to the base class.
            Store = store;
        }
        
        /// <summary>
        /// Both commands are rebuilt on each read.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(Canceled);
        public ICommand AcceptCommand => new MvxCommand(Accepted);

        public IStore<AppState> Store { get; }

        void Canceled()
        {
            Close(this);
        }

        /// <summary>
        /// Saves the pixel size of the project; an unchanged size just closes.
        /// </summary>
        void Accepted()
        {
            // Compared exactly as doubles; for example, a size that was 0.5 and is set back to 0.5
            // closes without dispatching.
            if (PixelSize == _initialPixelSize)
            {
                Close(this);
                return;
            }

            // Set before dispatching so that the next Update sees a save in progress and can close
            // the screen once the save finishes.
            Updating = true;
            Dispatch(ActionsCreator.UpdatePixelSize(_projectId, PixelSize));
        }

        /// <summary>
        /// The selected project's pixel size is read once. After that the save is followed: busy
        /// while it runs, its error shown, and the screen closed when it ends without one.
        /// </summary>
        protected override void Update(AppState state)
        {
            // Runs only until a project is found. If no selected project exists yet, the method
            // returns and tries again on the next store update.
            if (_projectId == null)
            {
                var selectedProject = state.GetProject(state.NavigationState.ProjectId);
                if (selectedProject == null)
                {
                    return;
                }

                _projectId = selectedProject._id;
                _initialPixelSize = selectedProject.PixelSize;
                PixelSize = _initialPixelSize;
            }

            // Looked up by the captured identifier, so changing the navigation selection later
            // does not change which project is edited.
            var project = state.GetProject(_projectId);
            if (project == null)
            {
                return;
            }

            var wasUpdating = Updating;
            Updating = project.IsUpdatingPixelSize;
            ErrorMessage = project.PixelUpdateError;
            // Closes only when a save goes from running to done with no error. If PixelUpdateError
            // is set, the screen stays open and shows it.
            if (wasUpdating && !Updating && !DidFail)
            {
                Close(this);
            }
        }
    }
}
