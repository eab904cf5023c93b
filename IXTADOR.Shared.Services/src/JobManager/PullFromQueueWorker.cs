/*
 * A worker loop that dequeues jobs from one IThreadSafeQueue and runs them one at a time, polling
 * once a second while the queue is empty. Each run gets a fresh CancellationTokenSource and a
 * limit of two time windows. After that the job is failed with JobTimeoutException and its token
 * cancelled. Job and IsBusy expose the job in progress, and Stop ends the loop and can also cancel
 * that job.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Framework;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.JobManager.Workers;

namespace IXTADOR.Shared.Services.JobManager
{
    public class PullFromQueueWorker : IWorker
    {
        private readonly IThreadSafeQueue<IJob> _queue;

        private CancellationTokenSource _tokenSource;

        private bool _running;
        public PullFromQueueWorker(IThreadSafeQueue<IJob> queue)
        {
            _queue = queue;
        }

        /// <summary>
        /// Only puts the job into the queue this worker reads, so another worker sharing that queue
        /// may run it; always returns true.
        /// </summary>
        public bool DoWork(IJob job)
        {
            _queue.Enqueue(job);
            return true;
        }

        public async void Start()
        {
            _running = true;
            while (_running)
            {
                IJob job;
                if (_queue.TryDequeue(out job))
                {
                    // Jobs not in Initialized status, such as ones set to Cancelling while queued,
                    // are dropped without running.
                    if (job.Status != JobStatus.Initialized)
                    {
                        continue;
                    }

                    Job = job;
                    await ExecuteJob(job);
                    Job = null;
                    continue;
                }

                // This is the poll interval for an empty queue; a stopped worker exits after this
                // delay at the latest.
                await Task.Delay(1000);
            }
        }

        public void Stop(bool cancel = false)
        {
            // The loop checks the flag only between jobs or polls, so without cancel a job in
            // progress finishes first.
            _running = false;

            if (cancel)
            {
                _tokenSource?.Cancel();
            }
        }

        private async Task ExecuteJob(IJob job)
        {
            // The activity runs once and both waits share its token, so Stop(true) cancels it
            // during either wait.
            _tokenSource = new CancellationTokenSource();
            var run = job.RunActivity(_tokenSource.Token);
            var completed = await ExecuteWithTimeout(job, run, _tokenSource.Token);
            if (!completed)
            {
                // A run that outlasts the limit gets a second one to finish, instead of a second
                // run beside it; a job whose activity failed returns before the delay and counts
                // as completed.
                completed = await ExecuteWithTimeout(job, run, _tokenSource.Token);
                if (!completed)
                {
                    var exception = new JobTimeoutException("Job took too long to complete");
                    job.Fail(exception);
                    _tokenSource.Cancel();
                }
            }
        }

        private async Task<bool> ExecuteWithTimeout(IJob job, Task run, CancellationToken token)
        {
            // Each window is in milliseconds: 360000 (6 minutes) for LongRunning jobs and 120000
            // (2 minutes) otherwise. With the second window in ExecuteJob, a normal job fails
            // after 4 minutes.
            var timespan = job.JobType == JobType.LongRunning ? 360000 : 120000;
            var delayTask = Task.Delay(timespan, token);
            await Task.WhenAny(delayTask, run);
            // True only if run finished first. A cancelled token also completes the delay, so
            // cancellation counts as not completed.
            return !delayTask.IsCompleted;
        }

        public bool IsBusy => Job != null;
        public IJob Job { get; private set; }
    }
}
