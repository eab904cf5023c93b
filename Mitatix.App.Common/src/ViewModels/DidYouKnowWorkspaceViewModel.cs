/*
 * Modal component with accept and cancel commands that run an optional callback and then close it,
 * plus a command that opens the website view, dispatches a NavigateToUrl message for a fixed
 * tutorial video and closes. It is connected to the store but ignores state updates; its callbacks
 * come only through OnAccepted and OnRejected.
 */
using System;
using System.Windows.Input;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Website;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using Action = System.Action;

namespace Mitatix.App.Common.ViewModels
{
    public class DidYouKnowWorkspaceViewModel : MvxComponent<AppState>
    {
        private Action _onAccepted;
        private Action _onRejected;

        public DidYouKnowWorkspaceViewModel(IStore<AppState> store) : base(store)
        {
            
        }

        /// <summary>
        /// Each read builds a fresh MvxCommand, so re-raising AcceptCommand or CancelCommand from
        /// the setters below makes bindings fetch a new instance.
        /// </summary>
        public ICommand CancelCommand => new MvxCommand(ActionCanceled);

        public ICommand AcceptCommand => new MvxCommand(ActionAccepted);

        public ICommand ShowWorkspaceVideo => new MvxCommand(() =>
        {
            // The website view is shown before the navigation message is dispatched, and this view
            // closes last.
            ShowViewModel<WebsiteWithCloseViewModel>();
            var uri = new Uri("https://www.youtube.com/embed/QVLst4bnMik");
            Dispatch(new Components.Website.Messages.NavigateToUrl(uri, true, "Workspace Tutorial"));
            Close(this);
        });

        public Action OnAccepted
        {
            get { return _onAccepted; }
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again raises no notifications.
                if (Equals(_onAccepted, value)) return;
                _onAccepted = value;
                RaisePropertyChanged(() => AcceptCommand);
                RaisePropertyChanged(() => OnAccepted);
            }
        }

        public Action OnRejected
        {
            get { return _onRejected; }
            set
            {
                if (Equals(_onRejected, value)) return;
                _onRejected = value;
                RaisePropertyChanged(() => CancelCommand);
                RaisePropertyChanged(() => OnRejected);
            }
        }

        private void ActionAccepted()
        {
            // A null callback is skipped, but the dialog still closes.
            OnAccepted?.Invoke();
            Close(this);
        }

        private void ActionCanceled()
        {
            OnRejected?.Invoke();
            Close(this);
        }

        protected override void Update(AppState state)
        {
        }
    }
}
