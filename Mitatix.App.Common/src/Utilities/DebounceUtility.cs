/*
 * Delays an action until Debounce has not been called for a set time, then runs it once with the
 * most recent value. A single System.Threading timer, created disarmed, is rearmed by each
 * Debounce call. The timer callback reads the last value under a lock and then runs the action in
 * one of three ways: directly on the timer thread, posted to a WPF Dispatcher, or posted to an
 * MvvmCross main-thread dispatcher. Dispose stops the timer; after that, Debounce throws and any
 * pending callback does nothing.
 */
using MvvmCross.Platform.Core;
using System;
using System.Threading;
using System.Windows.Threading;

namespace Mitatix.App.Common.Utilities
{
    public class DebounceUtility<T> : IDisposable
    {
        /// <summary>
        /// Whole milliseconds; the constructors truncate, so a 1.9 ms delay becomes 1 ms and
        /// anything under 1 ms becomes 0, which fires immediately.
        /// </summary>
        private readonly int _delayMs;
        private readonly Action<T> _action;
        /// <summary>
        /// Guards _lastValue, the timer rearm and _disposed across Debounce, the timer callback and
        /// Dispose.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dispatcher _wpfDispatcher;
        private readonly IMvxMainThreadDispatcher _mvxDispatcher;
        private readonly DispatcherPriority _priority;
        private readonly Timer _timer;
        private T _lastValue;
        private bool _disposed;

        /// <summary>
        /// Constructor for when you don't need UI thread marshaling (simple case)
        /// </summary>
        public DebounceUtility(TimeSpan delay, Action<T> action)
        {
            if (delay <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay must be positive.");

            if (delay.TotalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay exceeds maximum supported value.");

            _delayMs = (int)delay.TotalMilliseconds;
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _priority = DispatcherPriority.Normal;

            // Due time and period of Infinite create the timer disarmed; only Debounce starts it,
            // and each arming fires at most once.
            _timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Constructor for WPF/native Dispatcher support
        /// </summary>
        public DebounceUtility(TimeSpan delay, Action<T> action,
                             Dispatcher dispatcher = null,
                             DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (delay <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay must be positive.");

            if (delay.TotalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay exceeds maximum supported value.");

            _delayMs = (int)delay.TotalMilliseconds;
            _action = action ?? throw new ArgumentNullException(nameof(action));
            // A null dispatcher, the default, leaves the action to run on the timer thread.
            _wpfDispatcher = dispatcher;
            _priority = priority;

            _timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Constructor for MvvmCross main thread dispatcher support
        /// </summary>
        public DebounceUtility(TimeSpan delay, Action<T> action,
                             IMvxMainThreadDispatcher dispatcher = null,
                             DispatcherPriority priority = DispatcherPriority.Normal)
        {
            if (delay <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay must be positive.");

            if (delay.TotalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(delay), "Delay exceeds maximum supported value.");

            _delayMs = (int)delay.TotalMilliseconds;
            _action = action ?? throw new ArgumentNullException(nameof(action));
            // As with the WPF overload, a null dispatcher means direct execution. A literal null
            // third argument matches both overloads and needs a cast to choose one. The priority
            // is stored, but the MvvmCross path does not use it.
            _mvxDispatcher = dispatcher;
            _priority = priority;

            _timer = new Timer(OnTimerElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Debounces the action execution with the provided value.
        /// </summary>
        /// <param name="value">The value to pass to the action</param>
        public void Debounce(T value)
        {
            // Calls made after Dispose throw.
            if (_disposed)
                throw new ObjectDisposedException(nameof(DebounceUtility<T>));

            lock (_lock)
            {
                // Only the newest value is kept. For example, with a 300 ms delay, calls at 0, 200
                // and 400 ms each rearm the timer and produce one run at about 700 ms, using the
                // value from the 400 ms call.
                _lastValue = value;

                // Stop and restart timer to extend the debounce window
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                _timer.Change(_delayMs, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once the delay passes without a newer Debounce call.
        /// </summary>
        private void OnTimerElapsed(object state)
        {
            T lastValueToExecute;

            lock (_lock)
            {
                if (_disposed)
                    return;

                // The value is copied under the lock and the action runs after the lock is
                // released, so a Debounce call from the action or another thread does not wait on
                // the action.
                lastValueToExecute = _lastValue;
            }

            // Execute the action on the appropriate thread
            if (_wpfDispatcher != null)
            {
                // BeginInvoke queues the action at the chosen priority and returns without waiting
                // for it.
                _wpfDispatcher.BeginInvoke(_priority, _action, lastValueToExecute);
            }
            else if (_mvxDispatcher != null)
            {
                // The lambda captures the copied value, so a later Debounce cannot change what
                // this run receives.
                _mvxDispatcher.RequestMainThreadAction(() => _action(lastValueToExecute));
            }
            else
            {
                // No dispatcher, execute directly
                _action(lastValueToExecute);
            }
        }

        public void Dispose()
        {
            // Fast exit without locking; the check is repeated inside the lock so that concurrent
            // Dispose calls dispose the timer only once.
            if (_disposed)
                return;

            lock (_lock)
            {
                if (_disposed)
                    return;

                _timer?.Change(Timeout.Infinite, Timeout.Infinite);
                _timer?.Dispose();
                // A callback waiting on the lock sees this flag and returns without running the
                // action; a callback that already passed its check still runs.
                _disposed = true;
            }
        }
    }
}
