/*
 * Runs QueuedAsyncAction messages on a task scheduler picked by queue name, creating one scheduler
 * per name from the factory on first use. Other messages pass to next. Whether actions in the same
 * queue run one at a time depends on the schedulers the factory returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mitatix.App.Common.Components;

namespace Mitatix.App.Common.Redux.Middleware
{
    public class QueuedAsyncActionMiddleware : IMiddleware<AppState>
    {
        private readonly Func<TaskScheduler> _taskSchedulerFactory;
        /// <summary>
        /// Has no lock, so the check-then-add in GetScheduler assumes Handle is never called
        /// concurrently.
        /// </summary>
        private readonly Dictionary<string, TaskScheduler> _queueList = new Dictionary<string, TaskScheduler>();

        public QueuedAsyncActionMiddleware(Func<TaskScheduler> taskSchedulerFactory)
        {
            _taskSchedulerFactory = taskSchedulerFactory;
        }

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            var queueAction = message as QueuedAsyncAction<AppState>;
            if (queueAction == null)
            {
                next(message);
                return;
            }

            // Queued actions never reach next, so the reducer does not see them.
            var scheduler = GetScheduler(queueAction.QueueName);
            // The outer task runs on the queue's scheduler and blocks in Wait until the async
            // Execute completes, so the queue stays occupied for the whole action, not just its
            // first synchronous part. Execute itself runs on the thread pool and cannot be
            // cancelled.
            new Task(
                () => Task
                    .Run(async () => await queueAction.Execute(store.Dispatch, () => store.State, CancellationToken.None))
                    .Wait()).Start(scheduler);
        }

        private TaskScheduler GetScheduler(string queueName)
        {
            if (_queueList.ContainsKey(queueName))
            {
                return _queueList[queueName];
            }

            var scheduler = _taskSchedulerFactory();
            _queueList.Add(queueName, scheduler);
            return scheduler;
        }

        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
