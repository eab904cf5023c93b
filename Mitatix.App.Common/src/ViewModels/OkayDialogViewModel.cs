/*
 * Single-button message dialog: accepting sets Accepted, publishes an OkayDialogEvent carrying
 * this instance when a messenger exists, runs the optional OnAccepted callback and closes, while
 * Dismiss closes without any of that.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Mitatix.App.Common.MvxMessages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.ViewModels
{
    public class OkayDialogViewModel : MvxViewModel
    {
        private readonly IMvxMessenger _messenger;

        public string AcceptText { get; set; } = "Okay";

        public OkayDialogViewModel(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        public ICommand AcceptCommand => new MvxCommand(ActionAccepted);

        public bool Accepted { get; set; }

        public Action OnAccepted { get; set; }

        public string Title { get; set; }
        public string Message { get; set; }
        public bool ShowSpinner { get; set; }

        private void ActionAccepted()
        {
            Accepted = true;

            // With no messenger the event is skipped and only the callback runs.
            if (_messenger != null)
            {
                _messenger.Publish(new OkayDialogEvent(this));
            }

            OnAccepted?.Invoke();
            Close(this);
        }

        /// <summary>
        /// Accepted keeps its value and no event is published.
        /// </summary>
        public void Dismiss()
        {
            Close(this);
        }
    }
}
