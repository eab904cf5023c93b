/*
 * A thread-safe job queue that keeps one list per JobPriority and hands out the first job in the
 * list with the highest priority value. It subscribes to each queued job's JPriorityChanged and
 * moves the job into the list for its new priority while it waits. The subscription ends when the
 * job is dequeued, so later priority changes do not touch running jobs.
 */
using System.Collections.Generic;
using System.Linq;
using IXTADOR.Shared.Services.General.Framework;
using IXTADOR.Shared.Services.JobManager.Jobs;

namespace IXTADOR.Shared.Services.JobManager
{
    public class PriorityQueue : AbstractThreadSafeQueue<IJob>
    {
        private readonly Dictionary<JobPriority, List<IJob>> _queueDictionary =
            new Dictionary<JobPriority, List<IJob>>();

        protected override bool TryDequeueInternal(out IJob item
        )
        {
            // Priorities are tried from the highest enum value down. Lists are created lazily and
            // never removed, so empty ones are skipped here.
            var prioritroties = _queueDictionary.Keys.OrderByDescending(x => x);

            foreach (var jobPriority in prioritroties)
            {
                var queue = ListForPriority(jobPriority);

                if (queue.Any())
                {
                    item = queue[0];
                    item.JPriorityChanged -= ItemOnJPriorityChanged;
                    queue.RemoveAt(0);
                    return true;
                }
            }
            item = null;
            return false;
        }

        protected override void EnqueueInternal(IJob item)
        {
            var queue = ListForPriority(item.JobPriority);

            // Enqueue appends to the end of the list, whereas a reprioritized job is placed by
            // CreationDate.
            item.JPriorityChanged += ItemOnJPriorityChanged;

            queue.Add(item);
        }

        private void ItemOnJPriorityChanged(IJob job, JobPriority oldPriority)
        {
            // Takes the base class lock because the event is raised from the job's priority setter
            // on the caller's thread.
            Lock(() =>
            {
                var oldList = ListForPriority(oldPriority);
                oldList.Remove(job);
                var queue = ListForPriority(job.JobPriority);

                if (queue.Any())
                {
                    // Inserts before the first job created later. For jobs created at t=1 and t=5
                    // and a moved job created at t=3, the order becomes 1, 3, 5. If no job is
                    // later, or the list is empty, the job is appended.
                    for (var i = 0; i < queue.Count; i++)
                    {
                        if (queue[i].CreationDate <= job.CreationDate) continue;

                        queue.Insert(i, job);
                        return;
                    }
                }
                queue.Add(job);
            });
        }


        private List<IJob> ListForPriority(JobPriority priority)
        {
            if (_queueDictionary.ContainsKey(priority))
            {
                return _queueDictionary[priority];
            }

            var returnValue = new List<IJob>();

            _queueDictionary.Add(priority, returnValue);

            return returnValue;
        }

        protected override IEnumerable<IJob> ItemsInternal()
        {
            // Builds a new list in dequeue order, so callers may enumerate it while the queue
            // changes.
            var returnValue = new List<IJob>();

            var prioritroties = _queueDictionary.Keys.OrderByDescending(x => x);

            foreach (var jobPriority in prioritroties)
            {
                var queue = _queueDictionary[jobPriority];

                returnValue.AddRange(queue);
            }

            return returnValue;
        }
    }
}
