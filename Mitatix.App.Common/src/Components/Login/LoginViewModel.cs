/*
 * Drives the sign-in screen, authenticating typed or public-project credentials through
 * IAuthenticationContext and then running SuccessAction, which by default dispatches UserSignedIn,
 * starts external analytics and shows the main dashboard. A private ViewState picks one of four
 * panels, and the password-reset flow walks them in order: ResetPassword requests a code,
 * ConfirmOTP exchanges the OTP for a token held in _token, and SubmitNewPassword sends that token
 * with the new password. Proxy failures, whether in a result or published on the messenger, open
 * ProxyCredentialsViewModel. Every store update asks the launch service to sign in as a public
 * user, passing this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mitatix.App.Common.Redux;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Mitatix.App.Common.Components.Login;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.Authentication.Events;
using IXTADOR.Shared.Services.PublicAccess;
using Mitatix.App.Common.MvxMessages;
using Mitatix.App.Common.Services.ApplicationLauncher;
using Mitatix.App.Wpf.Telemetries;

namespace Mitatix.App.Common.Components.Login
{
    /// <summary>
    /// Implements IPublicUserLoginHandler and IShowDialogHandler so this instance can be handed to
    /// the launch service, which Update does on each store update.
    /// </summary>
    public class LoginViewModel : MvxComponent<AppState>, IPublicUserLoginHandler, IShowDialogHandler
    {
        /// <summary>
        /// Selects the visible panel; each value maps to exactly one of the Show* flags.
        /// </summary>
        private enum ViewState
        {
            LoginView,
            ForgotPasswordView,
            ConfirmationView,
            NewPassword
        }

        private readonly IMvxViewModelLoader _loader;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly IApplicationLaunchService _applicationLaunchService;
        /// <summary>
        /// Holds the token returned by Subscribe for proxy-authentication messages handled by
        /// HandleProxyAuthenticationRequired.
        /// </summary>
        private readonly MvxSubscriptionToken _proxyAuthRequiredSubscription;
        private ViewState _currentView;
        private string _username;
        private string _password;
        private bool _rememberMe;
        private string _status;

        /// <summary>
        /// The four Show* flags are computed from this value, so a change re-raises all of them;
        /// assigning the current value raises nothing.
        /// </summary>
        private ViewState CurrentView
        {
            get { return _currentView; }
            set
            {
                if (_currentView == value)
                    return;
                _currentView = value;

                RaisePropertyChanged(() => ShowLogin);
                RaisePropertyChanged(() => ShowForgotPassword);
                RaisePropertyChanged(() => ShowConfirmation);
                RaisePropertyChanged(() => ShowNewPassword);
                RaisePropertyChanged(() => CurrentView);
            }
        }

        /// <summary>
        /// Starts true; both sign-in paths clear it while a request runs and set it back only on a
        /// failure that is not a proxy error.
        /// </summary>
        private bool _canLogin = true;

        public bool CanLogin
        {
            get => _canLogin;
            set
            {
                if (_canLogin == value)
                    return;
                _canLogin = value;

                RaisePropertyChanged(() => CanLogin);
            }
        }

        /// <summary>
        /// Cleared while a reset, OTP or new-password request is running, so controls bound to it
        /// are disabled until the request ends.
        /// </summary>
        private bool _canResetPassword = true;

        public bool CanResetPassword
        {
            get { return _canResetPassword; }
            set
            {
                if (_canResetPassword == value)
                    return;
                _canResetPassword = value;

                RaisePropertyChanged(() => CanResetPassword);
            }
        }

        /// <summary>
        /// Ordinal comparison suppresses notifications for unchanged text; a real change also
        /// re-raises IsValid, as Password does.
        /// </summary>
        public string Username
        {
            get { return _username; }
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                    return;
                _username = value;

                RaisePropertyChanged(() => IsValid);
                RaisePropertyChanged(() => Username);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;
                _password = value;

                RaisePropertyChanged(() => IsValid);
                RaisePropertyChanged(() => Password);
            }
        }

        public bool RememberMe
        {
            get { return _rememberMe; }
            set
            {
                if (_rememberMe == value)
                    return;
                _rememberMe = value;

                RaisePropertyChanged(() => RememberMe);
            }
        }

        /// <summary>
        /// Only one of these four flags is true at a time, since each compares CurrentView with a
        /// different value.
        /// </summary>
        public bool ShowLogin { get { return CurrentView == ViewState.LoginView; } }
        public bool ShowForgotPassword { get { return CurrentView == ViewState.ForgotPasswordView; } }
        public bool ShowConfirmation { get { return CurrentView == ViewState.ConfirmationView; } }
        public bool ShowNewPassword { get { return CurrentView == ViewState.NewPassword; } }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;
                _status = value;

                RaisePropertyChanged(() => Status);
            }
        }

        private bool _showPublicProjects = true;
        public bool ShowPublicProjects
        {
            get { return _showPublicProjects; }
            set
            {
                if (_showPublicProjects == value)
                    return;
                _showPublicProjects = value;

                RaisePropertyChanged(() => ShowPublicProjects);
            }
        }


        /// <summary>
        /// Invoked after any successful sign-in, typed or public; ChangeSuccessAction replaces the
        /// default built in the constructor.
        /// </summary>
        public Action SuccessAction
        {
            get { return _successAction; }
            private set
            {
                if (Equals(_successAction, value))
                    return;
                _successAction = value;

                RaisePropertyChanged(() => SuccessAction);
            }
        }

        /// <summary>
        /// Each get of this and the other reset-flow commands builds a new MvxCommand, whereas
        /// LoginCommand is created once in the constructor.
        /// </summary>
        public ICommand BackToLoginCommand
        {
            get { return new MvxCommand(() => { CurrentView = ViewState.LoginView; }); }
        }

        public ICommand LoginCommand { get; }

        public ICommand ForgotPasswordCommand
        {
            get { return new MvxCommand(() => { CurrentView = ViewState.ForgotPasswordView; }); }
        }

        public ICommand ResetPasswordCommand
        {
            get { return new MvxCommand(async () => { await ResetPassword(); }); }
        }

        public ICommand ConfirmOTPCommand
        {
            get { return new MvxCommand(async () => { await ConfirmOTP(); }); }
        }

        public ICommand SubmitNewPasswordCommand
        {
            get { return new MvxCommand(async () => { await SubmitNewPassword(); }); }
        }

        /// <summary>
        /// Subscribes to proxy messages, pre-fills Username from the context's current username and
        /// builds the default success action.
        /// </summary>
        public LoginViewModel(
            IStore<AppState> store,
            IAuthenticationContext authenticationContext,
            IDispatcher dispatcher,
            IMvxMessenger messenger,
            IMvxViewModelLoader loader,
            IApplicationLaunchService applicationLaunchService,
            IExternalAnalytics externalAnalytics
        ) : base(store)
        {
            _loader = loader;
            _authenticationContext = authenticationContext;
            _proxyAuthRequiredSubscription = messenger.Subscribe<MvxWrapperMessage<ProxyRequiresAuthenticationEvent>>(HandleProxyAuthenticationRequired);
            _applicationLaunchService = applicationLaunchService;

            CanLogin = true;
            LoginCommand = new MvxCommand(Login);
            Username = _authenticationContext.CurrentUsername;

            // The default action reads the username and user kind from the context when it runs,
            // after Authenticate has succeeded, and reports _isPublicUser as set by whichever
            // sign-in path ran last.
            SuccessAction = () =>
            {
                dispatcher.Dispatch(new Messages.UserSignedIn(_authenticationContext.CurrentUsername, _isPublicUser,
                    _authenticationContext.IsTCUser(), _authenticationContext.IsPreviewUser()));
                externalAnalytics.StartAsync();
                ShowViewModel<MainDashboardViewModel>();
            };
        }

        /// <summary>
        /// Opens the proxy credentials screen whenever the event arrives, whether or not a sign-in
        /// is in progress.
        /// </summary>
        private void HandleProxyAuthenticationRequired(MvxWrapperMessage<ProxyRequiresAuthenticationEvent> obj)
        {
            ShowViewModel<ProxyCredentialsViewModel>();
        }

        public void ChangeSuccessAction(Action action)
        {
            SuccessAction = action;
        }

        /// <summary>
        /// Does nothing unless IsValid passes; clears _isPublicUser first so UserSignedIn reports a
        /// credential sign-in.
        /// </summary>
        public async void Login()
        {
            if (IsValid)
            {
                _isPublicUser = false;
                CanLogin = false;
                Status = "Authenticating...";
                var result = await _authenticationContext.Authenticate(Username, Password, RememberMe);
                if (result.IsSuccess)
                {
                    Status = "Success";
                    // Called directly, so the action must be non-null; ChangeSuccessAction does
                    // not check its argument.
                    SuccessAction();
                }
                else if (result.ErrorMessage?.Contains("Proxy") ?? false)
                {
                    // A failure whose message contains "Proxy" stores that message for the proxy
                    // screen and opens it; CanLogin stays false on this branch.
                    _authenticationContext.CurrentProxyAuthenticationError = result.ErrorMessage;
                    ShowViewModel<ProxyCredentialsViewModel>();
                }
                else
                {
                    CanLogin = true;
                    Status = result.ErrorMessage;
                }
            }
        }

        /// <summary>
        /// Getter with a side effect: a failed check writes its prompt to Status, username first,
        /// so with both fields blank only the username prompt shows.
        /// </summary>
        private bool IsValid
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Username))
                {
                    Status = "Please enter your username/email address.";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(Password))
                {
                    Status = "Please enter your password.";
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// First step of the reset flow; only null or empty is rejected, so a whitespace username
        /// is sent as is. Success moves to the confirmation panel, an exception's message goes to
        /// Status, and CanResetPassword is restored in both cases.
        /// </summary>
        private async Task ResetPassword()
        {
            if (string.IsNullOrEmpty(Username))
            {
                Status = "Email address is required.";
                return;
            }

            Status = "";
            CanResetPassword = false;
            try
            {
                await _authenticationContext.ForgotPassword(Username);
                CurrentView = ViewState.ConfirmationView;
            }
            catch (Exception ex)
            {
                Status = ex.Message;
            }
            CanResetPassword = true;
        }

        private string _otp;

        public string OTP
        {
            get { return _otp; }
            set
            {
                if (string.Equals(_otp, value, StringComparison.Ordinal))
                    return;
                _otp = value;

                RaisePropertyChanged(() => OTP);
            }
        }

        private async Task ConfirmOTP()
        {
            if (string.IsNullOrEmpty(OTP))
            {
                Status = "OTP is required.";
                return;
            }

            Status = "";
            CanResetPassword = false;

            try
            {
                // The token is kept for SubmitNewPassword; a null or empty token keeps the user on
                // the confirmation panel with a message.
                _token = await _authenticationContext.ConfirmOTP(Username, OTP);
                if (string.IsNullOrEmpty(_token))
                    Status = "The token returned from the server is invalid. Please confirm the OTP.";
                else
                    CurrentView = ViewState.NewPassword;
            }
            catch (Exception ex)
            {
                Status = ex.Message;
            }
            CanResetPassword = true;
        }

        /// <summary>
        /// Set only by ConfirmOTP and passed unchanged to SubmitNewPassword together with Username.
        /// </summary>
        private string _token;
        private string _newPassword;

        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                    return;
                _newPassword = value;

                RaisePropertyChanged(() => NewPassword);
            }
        }

        private string _confirmNewPassword;

        public string ConfirmNewPassword
        {
            get { return _confirmNewPassword; }
            set
            {
                if (string.Equals(_confirmNewPassword, value, StringComparison.Ordinal))
                    return;
                _confirmNewPassword = value;

                RaisePropertyChanged(() => ConfirmNewPassword);
            }
        }

        /// <summary>
        /// Checked locally before any request: fewer than 6 characters is rejected, e.g. "abc12"
        /// (5) fails and "abc123" passes, and the confirmation must match exactly.
        /// </summary>
        private async Task SubmitNewPassword()
        {
            if (NewPassword == null || NewPassword.Length < 6)
            {
                Status = "The password must be at least 6 characters long.";
                return;
            }

            if (ConfirmNewPassword != NewPassword)
            {
                Status = "The passwords do not match, please re-enter both passwords.";
                return;
            }

            Status = "";
            CanResetPassword = false;
            try
            {
                var result = await _authenticationContext.SubmitNewPassword(_token, Username, NewPassword, ConfirmNewPassword);
                // Success returns before the last line, so CanResetPassword stays false and the
                // panel stays as it is while the user is told to sign in again.
                if (result.IsSuccess)
                {
                    Status = "Successfully updated your password. Please sign in again.";
                    return;
                }
                Status = result.ErrorMessage;
            }
            catch (Exception ex)
            {
                Status = ex.Message;
            }
            CanResetPassword = true;
        }

        /// <summary>
        /// Every entry of PublicUser.AllPublicUsers, offered for selection.
        /// </summary>
        public IEnumerable<PublicUser> PublicProjects
        {
            get { return PublicUser.AllPublicUsers; }
        }

        /// <summary>
        /// The getter always returns null, so any non-null choice passes the Equals check and
        /// starts a public sign-in, and the binding then sees the selection cleared; choosing null
        /// does nothing.
        /// </summary>
        public PublicUser SelectedPublicProject
        {
            get { return null; }
            set
            {
                if (Equals(SelectedPublicProject, value))
                    return;
                LoginForPublicProject(value);

                RaisePropertyChanged(() => SelectedPublicProject);
            }
        }

        /// <summary>
        /// Same outcomes as Login, using the project's stored credentials with RememberMe forced to
        /// true and no IsValid check; the setter keeps null from reaching here.
        /// </summary>
        private async void LoginForPublicProject(PublicUser publicProject)
        {
            _isPublicUser = true;
            CanLogin = false;
            Status = "Connecting...";
            var result = await _authenticationContext.Authenticate(publicProject.Username, publicProject.Password, true);
            if (result.IsSuccess)
            {
                Status = "Success";
                SuccessAction();
            }
            else if (result.ErrorMessage?.Contains("Proxy") ?? false)
            {
                _authenticationContext.CurrentProxyAuthenticationError = result.ErrorMessage;
                ShowViewModel<ProxyCredentialsViewModel>();
            }
            else
            {
                CanLogin = true;
                Status = result.ErrorMessage;
            }
        }

        private Action _successAction;
        private bool _isPublicUser;

        /// <summary>
        /// Ignores the new state; on each store update asks the launch service to sign in as a
        /// public user with this instance as handler.
        /// </summary>
        protected override void Update(AppState state)
        {
            LoginWithPublicUserOnLaunch();
            return;
        }

        private void LoginWithPublicUserOnLaunch()
        {
            _applicationLaunchService.LoginAsPublicUser(this);
        }
    }
}
