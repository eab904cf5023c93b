/*
 * Base for queued work: it wraps an async activity with a priority, a type, a status and the
 * exception of its last failure, and runs it through RunActivity. A run that throws is tried once
 * more unless its token was cancelled. Whichever of Done or Fail comes first sets the final status
 * and raises JobsDone, and later calls are ignored. Priority changes raise JPriorityChanged with
 * the old value so that a queue holding the job can move it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.JobManager.Jobs
{
    public abstract class Job : IJob
    {
        public Guid Id { get; } = Guid.NewGuid();
        public DateTime CreationDate { get; } = DateTime.Now;

        private JobPriority _jobPriority;

        public event EventHandler PriorityChanged;

        public event PriorityChangedEventHandler JPriorityChanged;


        private bool _isDone;

        protected Job(Func<IJob, CancellationToken,Task> activity, JobPriority priority = JobPriority.Background,
            JobType type = JobType.Normal)
        {
            Activity = activity;
            _jobPriority = priority;
            JobType = type;
        }  

        public JobType JobType { get; }

        public virtual JobPriority JobPriority
        {
            get { return _jobPriority; }
            set
            {
                // Assigning the current value raises nothing; otherwise JPriorityChanged gets the
                // old priority before PriorityChanged fires.
                if (_jobPriority == value) return;

                var oldPriority = _jobPriority;
                _jobPriority = value;
                JPriorityChanged?.Invoke(this, oldPriority);
                PriorityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Func<IJob, CancellationToken,Task> Activity { get; private set; }
        public Exception Exception { get; private set; }
        public virtual JobStatus Status { get; private set; }

        public async Task RunActivity(CancellationToken ctoken)
        {
            Status = JobStatus.Running;
            Exception = null;
            try
            {
               await Activity.Invoke(this, ctoken);
                Done();
            }
            catch (Exception ex)
            {
                // A failure after cancellation was requested is final; any other failure gets
                // exactly one more run of the activity with the same token.
                if (ctoken.IsCancellationRequested)
                {
                    Fail(ex);
                    return;
                }

                try
                {
                    await Activity.Invoke(this, ctoken);
                    Done();

                }
                catch (Exception exc)
                {
                    Fail(exc);
                }
            }
        }

        private void Done()
        {
            // _isDone makes Done and Fail one-shot, so a job already failed by a timeout stays
            // Failed when its activity later finishes.
            if (_isDone) return;
            Status = JobStatus.Done;
            _isDone = true;
            JobsDone?.Invoke(this, new EventArgs());
        }

        public void Fail(Exception ex)
        {
            if (_isDone) return;
            Status = JobStatus.Failed;
            Exception = ex;
            _isDone = true;
            JobsDone?.Invoke(this, new EventArgs());
        }

        public void Cancel()
        {
            // Only changes the status; the activity's token is not signalled here.
            if (_isDone) return;
            Status = JobStatus.Cancelling;
        }

        public event EventHandler JobsDone;


    }
}
