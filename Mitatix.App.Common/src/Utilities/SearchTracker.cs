/*
 * Counts operations in progress across threads. It raises IsSearchingChanged(true) when the count
 * goes from zero to one and IsSearchingChanged(false) when it returns to zero, so overlapping
 * operations yield a single pair of events. TrackAsync and Track share the counter and the lock,
 * and differ only in whether the action is awaited.
 */
using System;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Utilities
{
    public class SearchTracker
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Changed only under _lock; IsSearching reads it without the lock.
        /// </summary>
        private int _activeSearches = 0;

        public event Action<bool> IsSearchingChanged;

        public bool IsSearching => _activeSearches > 0;

        public async Task TrackAsync(Func<Task> action)
        {
            bool isNowSearching;

            lock (_lock)
            {
                // Thrown before the increment, so a null action leaves the count and the events
                // untouched.
                if (action == null)
                    throw new ArgumentNullException(nameof(action));

                isNowSearching = _activeSearches == 0;
                _activeSearches++;
            }

            if (isNowSearching)
            {
                // Raised outside the lock, on the caller's thread, before the action starts.
                IsSearchingChanged?.Invoke(true);
            }
            try
            {
                await action();
            }
            finally
            {
                // The finally block decrements even when the action throws, so a failed operation
                // still lowers the count; after the await this may run on a different thread.
                lock (_lock)
                {
                    _activeSearches--;
                    isNowSearching = _activeSearches == 0;
                }

                if (isNowSearching)
                {
                    IsSearchingChanged?.Invoke(false);
                }
            }
        }

        public void Track(Action action)
        {
            bool isNowSearching;

            // Same counting rules as TrackAsync, but synchronous, so both events fire on the
            // calling thread.
            lock (_lock)
            {
                if (action == null)
                    throw new ArgumentNullException(nameof(action));

                isNowSearching = _activeSearches == 0;
                _activeSearches++;
            }

            // Notify that searching has started
            if (isNowSearching)
            {
                IsSearchingChanged?.Invoke(true);
            }

            try
            {
                action();
            }
            finally
            {
                lock (_lock)
                {
                    _activeSearches--;
                    isNowSearching = _activeSearches == 0;
                }

                // Notify that searching has stopped
                if (isNowSearching)
                {
                    IsSearchingChanged?.Invoke(false);
                }
            }
        }
    }
}
