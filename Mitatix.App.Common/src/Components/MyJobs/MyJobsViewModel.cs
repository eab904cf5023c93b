/*
 * Presents the user's jobs split into an active list and a completed list, and rebuilds both from
 * the store whenever the jobs state's change timestamp moves. Commands forward user actions to the
 * store: retry as a message, and cancel and refresh-all as actions carrying the job manager
 * service. A refresh of every job's status is dispatched as soon as the view model is constructed.
 */
using System.Linq;
using System.Windows.Input;
using IXTADOR.Shared.Services.JobManagerService;
using Mitatix.App.Common.Components.MyJobs.Messages;
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;

namespace Mitatix.App.Common.Components.MyJobs
{
    public class MyJobsViewModel : MvxComponent<AppState>
    {
        private string _completedJobsHeader;
        private string _activeJobsHeader;
        private bool _hasActiveJobs;
        private readonly IJobManagerService _jobManager;

        public ICommand RetryJobCommand
        {
            get
            {
                // A new command instance is built on every property read; each one dispatches
                // RetryJobMessage, which the reducer turns into a "pending" status with no error.
                return new MvxCommand<JobState>(job =>
                {
                    Dispatch(new RetryJobMessage(job.JobId));
                });
            }
        }

        public MvxObservableCollection<JobState> CompletedJobs
        {
            get => _completedJobs;
            set
            {
                if (Equals(_completedJobs, value)) { return; }
                _completedJobs = value;
                RaisePropertyChanged(() => CompletedJobs);
            }
        }

        public MvxObservableCollection<JobState> ActiveJobs
        {
            get => _activeJobs;
            set
            {
                if (Equals(_activeJobs, value)) { return; }
                _activeJobs = value;
                RaisePropertyChanged(() => ActiveJobs);
            }
        }

        public string CompletedJobsHeader
        {
            get => _completedJobsHeader;
            set
            {
                if (string.Equals(_completedJobsHeader, value)) { return; }
                _completedJobsHeader = value;
                RaisePropertyChanged(() => CompletedJobsHeader);
            }
        }

        public string ActiveJobsHeader
        {
            get => _activeJobsHeader;
            set
            {
                if (string.Equals(_activeJobsHeader, value)) { return; }
                _activeJobsHeader = value;
                RaisePropertyChanged(() => ActiveJobsHeader);
            }
        }

        public bool HasActiveJobs
        {
            get => _hasActiveJobs;
            set
            {
                if (_hasActiveJobs == value) { return; }
                _hasActiveJobs = value;
                RaisePropertyChanged(() => HasActiveJobs);
            }
        }

        public bool HasCompletedJobs
        {
            get => _hasCompletedJobs;
            set
            {
                if (_hasCompletedJobs == value) { return; }
                _hasCompletedJobs = value;
                RaisePropertyChanged(() => HasCompletedJobs);
            }
        }

        public ICommand CancelJobCommand
        {
            get
            {
                return new MvxCommand<JobState>(job =>
                {
                    // Passes the job manager and the selected job to CancelJobAction; no state
                    // changes directly in this view model.
                    Dispatch(new CancelJobAction(_jobManager, job));
                });
            }
        }

        public ICommand RefreshJobsCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Dispatch(new RefreshAllJobStatusAction(_jobManager));
                });
            }
        }

        private MvxObservableCollection<JobState> _completedJobs = new MvxObservableCollection<JobState>();
        private MvxObservableCollection<JobState> _activeJobs = new MvxObservableCollection<JobState>();
        private bool _hasCompletedJobs;

        public MyJobsViewModel(IStore<AppState> store, IJobManagerService jobManager) : base(store)
        {
            _jobManager = jobManager;
            // Dispatched straight through the store during construction, so statuses are refreshed
            // each time this view model is created.
            store.Dispatch(new RefreshAllJobStatusAction(_jobManager));
        }

        protected override void Update(AppState state)
        {
            // Rebuilds the lists only when DidChange reports that JobsChangedDate moved; every
            // handled reducer message stamps that date.
            if (DidChange(state.JobsState.JobsChangedDate, nameof(Update)))
            {
                var jobs = state.JobsState.MyJobs.ToList();
                // Active means any status other than "complete" or "cancelled", including null;
                // the next query takes exactly the rest, so each job lands in exactly one list.
                var completedJobs = jobs.Where(x => x.JobStatus != "complete" && x.JobStatus != "cancelled").ToList();
                var newJobs = jobs.Where(x => x.JobStatus == "complete" || x.JobStatus == "cancelled").ToList();

                // The collections are cleared and refilled rather than replaced, so bindings keep
                // the same instances and the collection setters are not involved.
                ActiveJobs.Clear();
                foreach (var job in completedJobs)
                {
                    ActiveJobs.Add(job);
                }
                // With three active jobs, the header reads "ACTIVE (3)".
                ActiveJobsHeader = $"ACTIVE ({ActiveJobs.Count})";
                HasActiveJobs = ActiveJobs.Count > 0;

                CompletedJobs.Clear();
                foreach (var job in newJobs)
                {
                    CompletedJobs.Add(job);
                }
                HasCompletedJobs = CompletedJobs.Count > 0;
                CompletedJobsHeader = $"COMPLETED ({CompletedJobs.Count})";
            }
        }

        public ICommand HomeCommand => new MvxCommand(Home);
        /// <summary>
        /// Forces the completed section to be visible; the next Update that rebuilds the lists sets
        /// it back from the actual count.
        /// </summary>
        public ICommand ShowCompletedJobs => new MvxCommand(() => { HasCompletedJobs = true; });

        private void Home()
        {
            Close(this);
        }
    }
}
