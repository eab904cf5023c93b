/*
 * Owns two priority queues and a pool of PullFromQueueWorker instances that pull jobs from them on
 * the given TaskScheduler. AddJob places every job in the normal queue, and workers built over a
 * CombinedQueue also read the long-running queue. Workers can be added or removed at run time.
 * CancelJobsById sets matching jobs that are still queued to Cancelling, a status the workers do
 * not run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.General.Framework;
using IXTADOR.Shared.Services.JobManager.Jobs;
using IXTADOR.Shared.Services.JobManager.Workers;

namespace IXTADOR.Shared.Services.JobManager
{
    public class PriorityJobManager : IJobManager
    {
        private readonly TaskScheduler _taskScheduler;
        private readonly PriorityQueue _normalQueue = new PriorityQueue();
        private readonly PriorityQueue _longRunningQueue = new PriorityQueue();

        /// <summary>
        /// Order matters here: RemoveWorker always stops the most recently added worker.
        /// </summary>
        private readonly List<PullFromQueueWorker> _workers = new List<PullFromQueueWorker>();


        public bool ShouldReprioritize { get; set; }
        public IEnumerable<IWorker> Workers => _workers.AsEnumerable();

        /// <summary>
        /// Lists only the normal queue, in dequeue order.
        /// </summary>
        public IEnumerable<IJob> Jobs => _normalQueue.Items();

        public PriorityJobManager(TaskScheduler taskScheduler)
        {
            _taskScheduler = taskScheduler;

            // The pool starts with nine workers: this one and the last four read only the normal
            // queue, and the four in between read both queues through CombinedQueue.
            var worker = new PullFromQueueWorker(_normalQueue);
            _workers.Add(worker);

            worker = new PullFromQueueWorker(new CombinedQueue<IJob>(_normalQueue, _longRunningQueue));
            _workers.Add(worker);
            worker = new PullFromQueueWorker(new CombinedQueue<IJob>(_normalQueue, _longRunningQueue));
            _workers.Add(worker);
            worker = new PullFromQueueWorker(new CombinedQueue<IJob>(_normalQueue, _longRunningQueue));
            _workers.Add(worker);
            worker = new PullFromQueueWorker(new CombinedQueue<IJob>(_normalQueue, _longRunningQueue));
            _workers.Add(worker);

            worker = new PullFromQueueWorker(_normalQueue);
            _workers.Add(worker);


            worker = new PullFromQueueWorker(_normalQueue);
            _workers.Add(worker);

            worker = new PullFromQueueWorker(_normalQueue);
            _workers.Add(worker);

            worker = new PullFromQueueWorker(_normalQueue);
            _workers.Add(worker);

            // The copy fixes the set this task starts. Start is async void, so ForEach moves to
            // the next worker once a worker reaches an await that is not already complete.
            var initialWorkers = _workers.ToList();
            var task = new Task(() => initialWorkers.ForEach(worker1 => worker1.Start()));
            task.Start(_taskScheduler);
        }

        public void AddWorker()
        {
            var generalWorker = new PullFromQueueWorker(new CombinedQueue<IJob>(_normalQueue, _longRunningQueue));
            _workers.Add(generalWorker);

            var task = new Task(() => { generalWorker.Start(); });
            task.Start(_taskScheduler);
        }

        public void RemoveWorker()
        {
            // With an empty pool this does nothing. Stop is called without cancel, so a job in
            // progress runs to its end and the worker leaves its loop afterwards.
            var worker = _workers.LastOrDefault();
            if (worker == null) return;

            _workers.Remove(worker);
            worker.Stop();
        }

        public void AddJob(IJob job)
        {
            var queue = GetQueueForJob(job);
            queue.Enqueue(job);
        }

        /// <summary>
        /// Returns the normal queue for every job, whatever its JobType.
        /// </summary>
        private IThreadSafeQueue<IJob> GetQueueForJob(IJob job)
        {
            return _normalQueue;
        }

        public void CancelJobsById(IEnumerable<Guid> ids)
        {
            // Materialized once so that ids is enumerated a single time; each Contains is a linear
            // scan of this list.
            var guidList = ids.ToList();
            var longRunningList = _longRunningQueue.Items();

            // Items returns jobs still waiting in the queue. A job a worker has already dequeued
            // is not found, so a running job is not affected.
            foreach (var job in longRunningList)
            {
                if (guidList.Contains(job.Id))
                {
                    job.Cancel();
                }
            }

            var normalList = _normalQueue.Items();
            foreach (var job in normalList)
            {
                if (guidList.Contains(job.Id))
                {
                    job.Cancel();
                }
            }
        }
    }
}
