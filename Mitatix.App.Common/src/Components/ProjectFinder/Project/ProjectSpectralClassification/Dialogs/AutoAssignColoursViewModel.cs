/*
 * A confirmation dialog: Start dispatches an automatic colour assignment for the project passed to
 * Init and then closes the dialog, Cancel only closes it, and store updates are ignored.
 */
using System.Windows.Input;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Actions;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.Dialogs
{
    public class AutoAssignColoursViewModel : MvxComponent<AppState>
    {
        private string _projectId;

        public ICommand StartCommand => new MvxCommand(StartHandler);

        public ICommand CancelCommand => new MvxCommand(CancelHandler);

        public AutoAssignColoursViewModel(IStore<AppState> store) : base(store)
        {
        }

        public void Init(string projectId)
        {
            _projectId = projectId;
        }

        private void StartHandler()
        {
            // _projectId is whatever Init last stored, or null if Init never ran. The action is
            // dispatched before the dialog closes.
            Dispatch(ActionCreator.AutoAssignColours(_projectId));
            Close(this);
        }

        private void CancelHandler()
        {
            Close(this);
        }

        protected override void Update(AppState state)
        {
        }
    }
}
