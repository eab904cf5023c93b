/*
 * Tracks the loading, error and empty state of an asynchronous load for a bound view. Load runs a
 * supplied task and counts how many tasks are in flight, so IsLoading clears only when the last
 * one succeeds. Any exception a task throws becomes ErrorMessage. Start and RetryCommand restart
 * the work, either by calling the retry action given at construction or by rerunning the last task
 * passed to Load. The IsLoading and ErrorMessage setters reset each other: starting a load clears
 * the error, and setting an error ends loading.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Extensions;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
    public class LoaderViewModel : MvxViewModel
    {
        private readonly Action _retryAction;

        string _errorMessage;

        bool _isLoading;

        bool _isEmpty;

        private string _loadingMessage = "Loading...";

        private string _noResultsMessage = "There are no results.";

        private bool _showSpinner = true;

        /// <summary>
        /// Number of Load calls whose task has not finished yet; overlapping loads share the single
        /// IsLoading flag.
        /// </summary>
        private int _taskCount;

        private bool _canRetry = true;

        public LoaderViewModel(Action retryAction = null)
        {
            _retryAction = retryAction;
        }
        
		/// <summary>
		/// When a retry action is present, that action drives the reload itself. Otherwise the last
		/// task given to Load is run again, and a null LoadAction makes Load return at once with
		/// IsLoading still true.
		/// </summary>
		public override void Start()
        {
            IsLoading = true;
            ErrorMessage = null;
            if (_retryAction != null)
            {
                _retryAction();
            }
            else
            {
                Load(LoadAction);
            }
        }

        /// <summary>
        /// Stores loadAction so later retries can rerun it. Example: two overlapping calls raise
        /// the count to 2; the first to finish drops it to 1 and IsLoading stays true, and the
        /// second drops it to 0 and clears it. A failure lowers the count and sets ErrorMessage,
        /// which itself ends loading.
        /// </summary>
        public async Task Load(Func<Task> loadAction)
        {
            if (loadAction == null)
            {
                return;
            }
            LoadAction = loadAction;
            ErrorMessage = null;
            IsLoading = true;
            try
            {
                _taskCount++;
                await LoadAction();
                _taskCount--;

                if (_taskCount == 0)
                {
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                _taskCount--;
                ErrorMessage = ex.NiceMessage();
            }
        }

        /// <summary>
        /// Each read builds a new command bound to Start.
        /// </summary>
        public ICommand RetryCommand
        {
            get { return new MvxCommand(Start); }
        }

        public bool CanRetry
        {
            get { return _canRetry; }
            set
            {
                _canRetry = value;
                RaisePropertyChanged(() => CanRetry);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                // A non-null message ends loading so the view can replace the spinner with the
                // error; setting null leaves IsLoading as it is.
                if (ErrorMessage != null)
                {
                    IsLoading = false;
                }
                RaisePropertyChanged(() => ErrorMessage);
                // HasError and HasInfo are derived from this value, so their bindings are notified
                // too.
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => HasInfo);
            }
        }

        public bool HasError { get { return !string.IsNullOrEmpty(ErrorMessage); } }

        public bool IsEmpty
        {
            // Reports empty only while no error is shown, so an error takes precedence over the
            // no-results message.
            get { return _isEmpty && !HasError; }
            set
            {
                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                // Starting a load clears any previous error, so loading and error are not shown
                // together.
                if (_isLoading)
                {
                    ErrorMessage = null;
                }
                RaisePropertyChanged(() => IsLoading);
                RaisePropertyChanged(() => HasInfo);
            }
        }

        public bool ShowSpinner
        {
            get { return _showSpinner; }
            set
            {
                _showSpinner = value;
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        protected Func<Task> LoadAction { get; set; }

        public string LoadingMessage
        {
            get
            {
                return _loadingMessage;
            }
            set
            {
                _loadingMessage = value;
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        public string NoResultsMessage
        {
            get
            {
                return _noResultsMessage;
            }
            set
            {
                _noResultsMessage = value;
                RaisePropertyChanged(() => NoResultsMessage);
            }
        }

        public bool HasInfo
        {
            get
            {
                // True while either the loading message or the error message should be visible.
                return IsLoading || HasError;
            }
        }
    }

    public class LoaderViewModel<T> : LoaderViewModel
    {
        private readonly Action<T> _retryAction;
        /// <summary>
        /// Passes null to the base so that only this class's typed retry action is used.
        /// </summary>
        public LoaderViewModel(Action<T> retryAction)
            : base(null)
        {
            _retryAction = retryAction;
        }

        public void Start(T parameter)
        {
            IsLoading = true;
            ErrorMessage = null;
            if (_retryAction != null)
            {
                _retryAction(parameter);
            }
            else
            {
                Load(LoadAction);
            }
        }

        /// <summary>
        /// Parameterless entry point, also reached through the inherited RetryCommand; it retries
        /// with default(T).
        /// </summary>
        public override void Start() { Start(default(T)); }
    }
}
