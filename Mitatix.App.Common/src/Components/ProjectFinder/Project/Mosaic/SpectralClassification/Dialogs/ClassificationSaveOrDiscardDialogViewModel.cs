/*
 * Backs a three-choice dialog in which save and discard each run the callback given by the creator
 * and then close the dialog, while cancel only closes it; the store goes to the base component.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Dialogs
{
    public class ClassificationSaveOrDiscardDialogViewModel : MvxComponent<AppState>
    {
        private readonly Action saveAction;
        private readonly Action discardAction;
        private readonly string projectId;

        public ICommand SaveCommand => new MvxCommand(SaveHandler);
        public ICommand DiscardCommand => new MvxCommand(DiscardHandler);
        public ICommand CancelCommand => new MvxCommand(CancelHandler);

        /// <summary>
        /// Either callback may be null, since the handlers call it with ?.Invoke, so a null
        /// callback just closes the dialog.
        /// </summary>
        public ClassificationSaveOrDiscardDialogViewModel(string projectId, Action saveAction, Action discardAction, IStore<AppState> store) : base(store)
        {
            this.projectId = projectId;
            this.saveAction = saveAction;
            this.discardAction = discardAction;
        }

        private void SaveHandler()
        {
            // The callback runs before Close, so it executes while the dialog is still open, and
            // an exception from it means Close is never reached.
            saveAction?.Invoke();
            Close(this);
        }

        private void DiscardHandler()
        {
            discardAction?.Invoke();
            Close(this);
        }

        private void CancelHandler()
        {
            Close(this);
        }

        protected override void Update(AppState appState)
        {
            var project = appState.GetProject(projectId);
        }
    }
}
