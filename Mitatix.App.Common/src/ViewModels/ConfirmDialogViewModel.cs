/*
 * Backs a confirmation or message dialog whose buttons, texts, callbacks and size come from a
 * DialogConfiguration. ConfigureAsMessageBox sets the title and message, may swap in a caller's
 * configuration, and copies that configuration's keyboard flags. The remaining properties read
 * straight from the current configuration. Each of the three commands runs its matching callback
 * when one is set, then asks MvvmCross to close this view model.
 */
using System;
using Mitatix.App.Common.Components;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Windows.Input;
using MvvmCross.Plugins.Messenger;
using Mitatix.App.Common.Redux;
using IXTADOR.Shared.Services;
using Mitatix.App.Common.Components.PhotoUploads;


namespace Mitatix.App.Common.ViewModels
{
    public class ConfirmDialogViewModel
        : MvxViewModel
    {
        /// <summary>
        /// Starts as an empty DialogConfiguration so the pass-through properties have an object to
        /// read before any configuration is supplied.
        /// </summary>
        DialogConfiguration _dialogConfiguration;
        private bool escapeRejects;
        private bool enterAccepts;
        private string title;
        private string message;

        public ConfirmDialogViewModel()
        {
            _dialogConfiguration = new DialogConfiguration();
        }

        public void ConfigureAsMessageBox(string title, string message, DialogConfiguration configuration = null)
        {
            Title = title;
            Message = message;
            // Only a supplied configuration gets its sizes filled in: a missing Height becomes 250
            // and a missing Width 412, written back onto the caller's object. With Height 300 and
            // no Width, the dialog is 300 by 412. Without a supplied configuration, the default
            // keeps both null, so the Width and Height properties fall back to 512 and 500.
            if (configuration != null)
            {
                _dialogConfiguration = configuration;
                _dialogConfiguration.Height =
                    _dialogConfiguration.Height.GetValueOrDefault(250);
                _dialogConfiguration.Width =
                    _dialogConfiguration.Width.GetValueOrDefault(412);
            }
            // The keyboard flags are copied once here, so later changes to the configuration do
            // not update them.
            EnterAccepts = _dialogConfiguration.EnterAccepts;
            EscapeRejects = _dialogConfiguration.EscapeRejects;
        }

        public bool EscapeRejects
        {
            get { return escapeRejects; }
            set
            {
                if (escapeRejects == value) return;
                escapeRejects = value;
                RaisePropertyChanged(() => EscapeRejects);
            }
        }

        public bool EnterAccepts
        {
            get { return enterAccepts; }
            set
            {
                if (enterAccepts == value) return;
                enterAccepts = value;
                RaisePropertyChanged(() => EnterAccepts);
            }
        }


        public string Title
        {
            get { return title; }
            private set
            {
                // Ordinal comparison skips the change notification when the same text is set
                // again.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        
        public string Message
        {
            get { return message; }
            private set
            {
                if (string.Equals(message, value, StringComparison.Ordinal)) return;
                message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public ICommand LeftButtonCommand
        {
            // A new command object is built on each read.
            get { return new MvxCommand(LeftButtonSelected); }
        }

        public ICommand RejectCommand
        {
            get { return new MvxCommand(ActionRejected); }
        }

        public ICommand AcceptCommand
        {
            get { return new MvxCommand(ActionAccepted); }
        }

        /// <summary>
        /// These read the current configuration on each access and raise no change notification of
        /// their own.
        /// </summary>
        public bool ShowLeftButton
        {
            get { return _dialogConfiguration.ShowLeftButton; }
        }

        public bool ShowReject
        {
            get { return _dialogConfiguration.ShowReject; }
        }

        public string LeftButtonText
        {
            get { return _dialogConfiguration.LeftButtonText; }
        }
        
        public string RejectText
        {
            get { return _dialogConfiguration.RejectText; }
        }

        public string AcceptText
        {
            get { return _dialogConfiguration.AcceptText; }
        }

        public Action OnAccepted
        {
            get { return _dialogConfiguration.OnAccepted; }
        }

        public Action OnRejected
        {
            get { return _dialogConfiguration.OnRejected; }
        }

        public Action OnLeftButton
        {
            get { return _dialogConfiguration.OnLeftButton; }
        }


        public int Width
        {
            get { return _dialogConfiguration.Width.GetValueOrDefault(512); }
        }
        
        public int Height
        {
            get { return _dialogConfiguration.Height.GetValueOrDefault(500); }
        }

        private void ActionAccepted()
        {
            // The callback runs before Close, so it executes while the dialog is still open; a
            // null callback is skipped.
            OnAccepted?.Invoke();
            Close(this);
        }
        
        private void ActionRejected()
        {
            OnRejected?.Invoke();
            Close(this);
        }

        private void LeftButtonSelected()
        {
            OnLeftButton?.Invoke();
            Close(this);
        }
    }
}
