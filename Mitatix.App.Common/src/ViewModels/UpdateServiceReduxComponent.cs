/*
 * Startup screen component driven by store state: on each Update it ignores everything once the
 * step is NavigatedAfterDone, continues into the app when the step is Done, dispatches
 * LocateOfflineStorage on CheckFiles unless a failure flag is set, and then copies the state onto
 * its bindable properties with AutoMapper. Commands let the user re-run the storage lookup,
 * install an update and restart, close the app, or continue. Continue dispatches NavigatedToApp
 * and then chooses between the dashboard and the login view from sign-in and connectivity.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using IXTADOR.Shared.Services.Authentication;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.General.PlatformSpecific;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Components.Login;
using Mitatix.App.Common.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using Action = System.Action;

namespace Mitatix.App.Common.ViewModels
{
	public class UpdateServiceReduxComponent : MvxComponent<Model>
	{
        private readonly IUpdateService _updateService;

        private readonly IAuthenticationContext _authenticationContext;

        private readonly IEnvironment _environment;

        private readonly IConnectivityWatcher _connectivityWatcher;

        /// <summary>
        /// Skip dispatches the same lookup action that Update sends in the CheckFiles step.
        /// </summary>
        public ICommand SkipUpdateCommand => new MvxCommand(() => Dispatch(new Actions2.LocateOfflineStorage(_environment)));

        public ICommand ApplyUpdateCommand => new MvxCommand(ApplyUpdate);

        public ICommand CloseCommand => new MvxCommand(() => _updateService.CloseApplication());

        public ICommand ContinueCommand => new MvxCommand(Continue);
        
        /// <summary>
        /// Update reacts to CheckFiles, Done and NavigatedAfterDone; FileMigration only gets the
        /// property mapping.
        /// </summary>
        public enum StartupStep
        {
            CheckFiles,
            FileMigration,            
            Done,
            NavigatedAfterDone
        }

        public UpdateServiceReduxComponent(IUpdateService updateService, IAuthenticationContext authenticationContext, IEnvironment environment, IConnectivityWatcher connectivityWatcher, IStore<Model> store) : base(store)
        {
            _updateService = updateService;
            _authenticationContext = authenticationContext;
            _environment = environment;
            _connectivityWatcher = connectivityWatcher;
        }
        public override void Start()
        {
            base.Start();
        }

        protected override void Update(Model state)
        {            
            // Once navigation has happened no further state is mapped or acted on.
            if (state.Step == StartupStep.NavigatedAfterDone)
            {
                return;
            }

            // Returns before mapping, so the properties keep the values of the previous state.
            if (state.Step == StartupStep.Done)
            {
                Continue();
                return;
            }

            // This reads the component's own flag, which nothing here assigns directly; any value
            // comes from the Mapper.Map call below, so it reflects the state copied by an earlier
            // Update, not this one.
            if ((state.Step == StartupStep.CheckFiles) && !FailedToLocateOfflineStorageRootPath)
            {
                Dispatch(new Actions2.LocateOfflineStorage(_environment));
            }

            // Copies matching values from the state onto this component, and the property setters
            // raise change notifications for whatever changed.
            Mapper.Map(state, this);
        }

        private string _status;

        public string Status
        {
            get { return _status; }
            private set
            {
                if (string.Equals(_status, value)) return;
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private bool _updateInProgress;

        public bool UpdateInProgress
        {
            get { return _updateInProgress; }
            private set
            {
                if (_updateInProgress == value) return;
                _updateInProgress = value;
                RaisePropertyChanged(() => UpdateInProgress);
            }
        }

        private bool _updateComplete;

        public bool UpdateComplete
        {
            get { return _updateComplete; }
            private set
            {
                if (_updateComplete == value) return;
                _updateComplete = value;
                RaisePropertyChanged(() => UpdateComplete);
            }
        }

        private bool _updateAvailable;

        public bool UpdateAvailable
        {
            get { return _updateAvailable; }
            private set
            {
                if (_updateAvailable == value) return;
                _updateAvailable = value;
                RaisePropertyChanged(() => UpdateAvailable);
            }
        }

        private string _htmlToDisplay;

        public string HtmlToDisplay
        {
            get { return _htmlToDisplay; }
            private set
            {
                if (string.Equals(_htmlToDisplay, value)) return;
                _htmlToDisplay = value;
                RaisePropertyChanged(() => HtmlToDisplay);
            }
        }

        private bool _failedToLocateOfflineStorageRootPath;

        public bool FailedToLocateOfflineStorageRootPath
        {
            get { return _failedToLocateOfflineStorageRootPath; }
            private set
            {
                if (_failedToLocateOfflineStorageRootPath == value)
                {
                    return;
                }
                _failedToLocateOfflineStorageRootPath = value;
                RaisePropertyChanged(() => FailedToLocateOfflineStorageRootPath);
            }
        }
        private bool _busy;

        public bool Busy
        {
            get { return _busy; }
            private set
            {
                if (_busy == value)
                {
                    return;
                }
                _busy = value;
                RaisePropertyChanged(() => Busy);
            }
        }

        private double _copyProgressPercentage;

        public double CopyProgressPercentage
        {
            get { return _copyProgressPercentage; }
            set
            {
                if (_copyProgressPercentage == value)
                {
                    return;
                }
                _copyProgressPercentage = value;
                RaisePropertyChanged(() => CopyProgressPercentage);
            }
        }

        private string _secondaryCopyProgressDescription;

        public string SecondaryCopyProgressDescription
        {
            get { return _secondaryCopyProgressDescription; }
            set
            {
                if (string.Equals(_secondaryCopyProgressDescription, value))
                {
                    return;
                }
                _secondaryCopyProgressDescription = value;
                RaisePropertyChanged(() => SecondaryCopyProgressDescription);
            }
        }

        private bool _migrationInProgress;

        public bool MigrationInProgress
        {
            get { return _migrationInProgress; }
            set
            {
                if (_migrationInProgress == value)
                {
                    return;
                }
                _migrationInProgress = value;
                RaisePropertyChanged(() => MigrationInProgress);
            }
        }

        /// <summary>
        /// Status and flags are set before the service is called so the view shows the install at
        /// once.
        /// </summary>
        public void ApplyUpdate()
        {
            Status = "Installing Update...";
            UpdateInProgress = true;
            UpdateAvailable = false;
            var task = _updateService.ApplyUpdate();

            // A null task means no update ran, so status and progress are reset; UpdateAvailable
            // stays false.
            if (task != null)
            {
                // The continuation runs whether the update task succeeded or faulted, and is
                // scheduled on the calling thread's synchronization context, so this must be
                // called where one exists, such as from the UI command.
                task.ContinueWith(x => _environment.Restart(),
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
            else
            {
                Status = "";
                UpdateInProgress = false;
            }
        }

        /// <summary>
        /// Stores the chosen path and clears the failure flag and the migration and interim path
        /// values, saving before restarting.
        /// </summary>
        public void SetOfflineStorageLocation(string location)
        {
            _environment.OffLineStorageRootPath = location;
            _environment.FailedToLocateOfflineStorageRootPath = false;
            _environment.FileMigration = null;
            _environment.InterimOffLineStorageRootPath = null;
            _environment.Save();
            _environment.Restart();
        }

        /// <summary>
        /// This is async void, so the caller, including Update, returns before navigation happens
        /// and cannot observe its exceptions.
        /// </summary>
        public async void Continue()
        {
            // Sign-in is checked first, then a half-second delay passes before NavigatedToApp is
            // dispatched.
            var isSignedIn = await _authenticationContext.IsSignedIn();

            await Task.Delay(500);            
            Dispatch(new Messages.NavigatedToApp());

            if (isSignedIn)
            {
                ShowViewModel<MainDashboardViewModel>();
            }
            else if (!_connectivityWatcher.IsOnline && _authenticationContext.SignedInForOfflineUsage)
            {
                ShowViewModel<MainDashboardViewModel>();
            }
            else
            {
                ShowViewModel<LoginViewModel>();
            }
        }                
    }
}
