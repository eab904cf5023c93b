/*
 * Loading-state holder for a small loader view: Load awaits a supplied task, counting calls still
 * running so IsLoading clears only when the count reaches zero, and turns a thrown exception into
 * ErrorMessage. IsLoading and ErrorMessage are linked through their setters, since starting a load
 * clears the error and a non-empty error stops loading, and HasError and ShowStatus are derived
 * from both. Start and RetryCommand either call the retry action given to the constructor or
 * repeat the last stored load.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Extensions;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.ViewModels
{
    public class SmallLoaderViewModel : MvxViewModel
    {
        /// <summary>
        /// When non-null, Start calls this instead of repeating the last load and does no loading
        /// of its own.
        /// </summary>
        private readonly Action _retryAction;
        public enum StatusIndicators
        {
            Cloud,
            CloudDone,
            CloudDownload,
            CloudOffOutline, 
            CloudQuestion, 
            CloseCircle, 
            CloudBraces, 
            LayersOffOutline
        }

        /// <summary>
        /// Retrying re-enters Start.
        /// </summary>
        public ICommand RetryCommand => new MvxCommand(Start);

        public SmallLoaderViewModel(Action retryAction)
        {
            _retryAction = retryAction;
        }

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
                // Load returns at once if no earlier Load stored an action; it is not awaited, so
                // Start returns before the load ends.
                Load(LoadAction);
            }
        }

        private bool _showSpinner = true;

        private bool _canRetry = true;

        public bool CanRetry
        {
            get { return _canRetry; }
            set
            {
                if (_canRetry == value)
                {
                    return;
                }
                _canRetry = value;
                RaisePropertyChanged(() => CanRetry);
                RaisePropertyChanged(() => CanRetry);
            }
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(_errorMessage, value)) return;
                _errorMessage = value;
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => ShowStatus);
                RaisePropertyChanged(() => ErrorMessage);

                // Example: with IsLoading true, setting the error to Timeout makes IsLoading
                // false, HasError true and ShowStatus false.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    IsLoading = false;
                }
                RaiseBooleanProperties();
            }
        }

        public bool HasError
        {
            // An error only counts once loading has stopped.
            get { return !IsLoading && !string.IsNullOrEmpty(ErrorMessage); }
        }

        public bool ShowStatus
        {
            // True only when neither the spinner nor an error is shown.
            get { return !HasError && !IsLoading; }
        }

        /// <summary>
        /// Re-raises all three flags because each setter changes values the others depend on.
        /// </summary>
        private void RaiseBooleanProperties()
        {
            RaisePropertyChanged(() => HasError);
            RaisePropertyChanged(() => IsLoading);
            RaisePropertyChanged(() => ShowStatus);
        }

        private int _taskCount;

        private bool _isLoading;

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value) return;
                _isLoading = value;
                RaisePropertyChanged(() => HasError);
                RaisePropertyChanged(() => ShowStatus);
                RaisePropertyChanged(() => IsLoading);
                if (_isLoading)
                {
                    // Beginning a load wipes any earlier error.
                    ErrorMessage = null;
                }
                RaiseBooleanProperties();
            }
        }

        public bool ShowSpinner
        {
            get { return _showSpinner; }
            set
            {
                if (_showSpinner == value)
                {
                    return;
                }
                _showSpinner = value;
                RaisePropertyChanged(() => ShowSpinner);
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        private Func<Task> _loadAction;

        private Func<Task> LoadAction
        {
            get { return _loadAction; }
            set
            {
                if (Equals(_loadAction, value)) return;
                _loadAction = value;
                RaisePropertyChanged(() => LoadAction);
            }
        }

        public async Task Load(Func<Task> loadAction)
        {
            // A null action changes no state.
            if( loadAction == null)
            {
                return;
            }

            // Stored so Start can rerun it when no retry action was given.
            LoadAction = loadAction;
            ErrorMessage = null;
            IsLoading = true;

			try
			{
				// Counts overlapping calls: two Loads give a count of 2; when the first finishes
				// it drops to 1 and IsLoading stays true, and only the second one finishing brings
				// it to 0 and clears it.
				_taskCount = (_taskCount) + 1 ;
				await LoadAction();
				_taskCount = (_taskCount) - 1;
				if (_taskCount == 0)
				{
					IsLoading = false;
				}
			}
			catch (Exception e)
			{
				// On failure the error setter forces IsLoading false even if other loads are still
				// counted.
				_taskCount = (_taskCount) - 1;
				ErrorMessage = e.NiceMessage();
			}
        }

        private string _loadingMessage = "Loading...";

        public string LoadingMessage
        {
            get { return _loadingMessage; }
            set
            {
                if (string.Equals(_loadingMessage, value)) return;
                _loadingMessage = value;
                RaisePropertyChanged(()=>LoadingMessage);
                RaisePropertyChanged(() => LoadingMessage);
            }
        }

        private string _statusMessage = "Nothing is loaded";

        public string StatusMessage
        {
            get { return _statusMessage; }
            set
            {
                if (string.Equals(_statusMessage, value)) return;
                _statusMessage = value;
                RaisePropertyChanged(() => StatusMessage);
                RaisePropertyChanged(() => StatusMessage);
            }
        }

        /// <summary>
        /// Defaults to Cloud, the enum's first member.
        /// </summary>
        private StatusIndicators _statusIndicator;

        public StatusIndicators StatusIndicator
        {
            get { return _statusIndicator; }
            set
            {
                if (_statusIndicator == value) return;
                _statusIndicator = value;
                RaisePropertyChanged(() => StatusIndicator);
                RaisePropertyChanged(() => StatusIndicator);
                // Indicator is derived from this value, so it is raised too.
                RaisePropertyChanged(() => Indicator);
            }
        }

        /// <summary>
        /// The member name as text, e.g. CloudDone gives "CloudDone".
        /// </summary>
        public string Indicator
        {
            get { return _statusIndicator.ToString(); }
        }
    }
}
