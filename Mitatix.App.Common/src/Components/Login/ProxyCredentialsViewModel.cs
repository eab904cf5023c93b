/*
 * Collects proxy credentials from the user, shows the last proxy authentication error, and on
 * login hands the credentials to the authentication context before asking the environment to
 * restart. Username, Password and AuthError share one pattern: the setter stores the value and
 * raises a change notification only when it differs from the current one. The constructor seeds
 * AuthError from the context once; later changes in the context are not picked up. Login runs in a
 * fixed order: store the credentials, call Restart, then close this view model.
 */
using System.Windows.Input;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.Login
{
    public class ProxyCredentialsViewModel : MvxViewModel
    {
        private readonly IAuthenticationContext _authenticationContext;
        private string _username;

        public string Username
        {
            get { return _username; }
            set
            {
                // The static string.Equals compares ordinally and accepts nulls, so setting null
                // over null raises no notification.
                if (string.Equals(_username, value))
                    return;
                _username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value))
                    return;
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string _authError;
        private readonly IEnvironment _environment;

        public string AuthError
        {
            get { return _authError; }
            set
            {
                if (string.Equals(_authError, value))
                    return;
                _authError = value;
                RaisePropertyChanged(() => AuthError);
            }
        }

        public ICommand LoginCommand { get; }

        /// <summary>
        /// LoginCommand wraps Login without a CanExecute check, so the command can run while
        /// Username or Password is still null.
        /// </summary>
        public ProxyCredentialsViewModel(IAuthenticationContext authenticationContext, IEnvironment environment)
        {
            _authenticationContext = authenticationContext;
            LoginCommand = new MvxCommand(Login);
            _environment = environment;
            // The backing field starts as null, so a non-null error raises a notification here; a
            // null error leaves the property untouched.
            AuthError = _authenticationContext.CurrentProxyAuthenticationError;
        }

        public void Login()
        {
            // The credentials reach the context before Restart is called, and Close comes last.
            _authenticationContext.SetProxyAuth(Username, Password);
            _environment.Restart();
            Close(this);
        }
    }
}
