/*
 * Redux-style store. Dispatch queues each message as a task on the given scheduler, where it
 * passes through the middleware chain and then the reducer, which replaces State. Subscribers are
 * not called on every change: a dispatcher timer ticks once a second and publishes the current
 * state only if it changed since the last tick. Subscribe calls the new subscriber at once and
 * returns an action that unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Mitatix.App.Common.Redux
{
    public class Store<T> : IStore<T>, IDispatcher
    {
        private readonly Action<Message> _reduceAction;
        private readonly TaskScheduler _taskScheduler;
        /// <summary>
        /// Owns the publish timer, so subscribers run on its thread. Defaults to the dispatcher of
        /// the thread that constructs the store.
        /// </summary>
        private readonly Dispatcher _publishScheduler;
        private T _state;
        /// <summary>
        /// Set by the state setter when more than 5 seconds passed without a publish. The next
        /// Publish then catches subscriber exceptions and drops the subscribers that threw.
        /// </summary>
        private bool _didCrash;
        private readonly DispatcherTimer _publishTimer;
        private readonly List<Action<T>> _subscribers = new List<Action<T>>();
        /// <summary>
        /// Time of the last Publish call, or of the last timer restart by the setter. Read and
        /// written under _changeLock.
        /// </summary>
        private DateTime _lastPublishTick = DateTime.Now;
        private bool _didChange;
        private readonly object _changeLock = new object();

        public Store(
            T state,
            Func<T, Message, T> appReducer,
            TaskScheduler taskScheduler,
            IEnumerable<IMiddleware<T>> middlewares,
            Dispatcher publishScheduler = null)
        {
            // Enumerated once, so building the chain and initializing the middleware use the same
            // list.
            var middlewareList = middlewares.ToList();
            _state = state;
            _taskScheduler = taskScheduler;
            _publishScheduler = publishScheduler ?? Dispatcher.CurrentDispatcher;
            _publishTimer = new DispatcherTimer(DispatcherPriority.Input, _publishScheduler)
            {
                Interval = new TimeSpan(0, 0, 0, 0, 1000)
            };
            // Publishes State as it is read at tick time, not as it was at the moment it changed.
            _publishTimer.Tick += (o, e) => Publish(State);
            _publishTimer.Start();

            _reduceAction = BuildReduceFunction(appReducer, middlewareList);
            // Initialize is queued on the store's scheduler rather than run inline, so it can
            // finish after the constructor returns.
            new Task(
                () =>
                {
                    foreach (var middleware in middlewareList)
                    {
                        middleware.Initialize(this);
                    }
                },
                CancellationToken.None).Start(_taskScheduler);
        }

        /// <summary>
        /// Wraps the reducer in each middleware in list order, so the last middleware in the list
        /// is outermost and sees a message first. Example: with [A, B], a dispatch calls B.Handle,
        /// whose next calls A.Handle, whose next runs the reducer.
        /// </summary>
        private Action<Message> BuildReduceFunction(Func<T, Message, T> appReducer, IEnumerable<IMiddleware<T>> middlewares)
        {
            Action<Message> result = actionMessage => State = appReducer(State, actionMessage);
            foreach (var middleware in middlewares)
            {
                // Copied to a local so each closure keeps the previous link. Capturing result
                // itself would make every middleware call itself.
                var next = result;
                result = actionMesage => middleware.Handle(this, next, actionMesage);
            }
            return result;
        }

        public void Dispatch(Message message)
        {
            // Each message becomes a separate task, so the order between messages depends on
            // _taskScheduler.
            new Task(() => _reduceAction(message), CancellationToken.None).Start(_taskScheduler);
        }

        public T State
        {
            get => _state;
            private set
            {
                // The state is written outside the lock. Only the change flags are guarded.
                _state = value;
                lock(_changeLock)
                {
                    _didChange = true;
                    // Ticks update _lastPublishTick even when nothing changed, so a gap of over 5
                    // seconds means the timer has not ticked. The setter then flags this and
                    // restarts the timer, which starts a fresh 1-second interval.
                    if (_lastPublishTick < DateTime.Now.AddSeconds(-5))
                    {
                        _didCrash = true;
                        _lastPublishTick = DateTime.Now;
                        _publishTimer.Stop();
                        _publishTimer.Start();
                    }
                }
            }
        }

        private void Publish(T state)
        {
            bool crashed = false;
            lock(_changeLock)
            {
                // Updated before the change check, so idle ticks still count as publishes for the
                // setter's 5-second test.
                _lastPublishTick = DateTime.Now;
                if (!_didChange)
                {
                    return;
                }
                _didChange = false;
                crashed = _didCrash;
                _didCrash = false;
            }
            // Iterates over a copy, so subscribers can subscribe or unsubscribe while the loop
            // runs.
            var subscribers = _subscribers.ToList();
            if (crashed)
            {
                // Subscriber exceptions are caught only after a flagged stall, and a subscriber
                // that throws is removed. In the other branch, exceptions propagate out of the
                // tick.
                foreach (var subscriber in subscribers)
                {
                    try
                    {
                        subscriber(state);
                    }
                    catch (Exception)
                    {
                        // If the subscriber is spazzing assume it is disposed and remove it from the list
                        _subscribers.Remove(subscriber);
                    }
                }
            }
            else
            {
                foreach (var subscriber in subscribers)
                {
                    subscriber(state);
                }
            }
        }

        /// <summary>
        /// Calls the subscriber synchronously on the calling thread with the current state, before
        /// any timer publish. The returned action removes it again.
        /// </summary>
        public Action Subscribe(Action<T> stateChanged)
        {
            _subscribers.Add(stateChanged);
            stateChanged(State);
            return () => _subscribers.Remove(stateChanged);
        }
    }
}
