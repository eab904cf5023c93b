/*
 * Holds the title, message and button text of a simple dialog, and closes itself when its button
 * command runs.
 */
using MvvmCross.Core.ViewModels;
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Mitatix.App.Common.ViewModels
{
    public class MessageDialogViewModel : MvxViewModel
    {
        private string _title;

        public ICommand ButtonCommand
        {
            get
            {
                // A new command is created on each read; running it asks MvvmCross to close this
                // view model.
                return new MvxCommand(() =>
                {
                    Close(this);
                });
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // The ordinal comparison skips the change notification when the text is unchanged,
                // including null replaced by null; the other setters follow the same rule.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// Default label, used until ButtonText is set.
        /// </summary>
        private string _buttonText = "CLOSE";
        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal))
                    return;

                _buttonText = value;
                RaisePropertyChanged(() => ButtonText);
            }
        }
    }
}
