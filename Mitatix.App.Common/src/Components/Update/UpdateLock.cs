/*
 * Holds a named system mutex so that app instances can tell which of them may run update checks
 * and applies. The instance that creates the mutex owns it until Dispose releases it.
 */
using System;
using System.Threading;

namespace Mitatix.App.Common.Components.Update
{
    public class UpdateLock : IUpdateLock, IDisposable
    {
        private bool _disposed = false;
        public bool IsLockAcquired { get; private set; }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            // ReleaseMutex must run on the owning thread, so Dispose releases the mutex only while
            // IsLockAcquired is still set.
            lock (_lock)
            {
                if (IsLockAcquired)
                {
                    mutex.ReleaseMutex();
                    IsLockAcquired = false;
                }
                mutex?.Dispose();
            }
        }
        
        private Mutex mutex;
        private static readonly string mutexName = "MitaTixAppUpdateMutex";

        private object _lock = new object();

        public UpdateLock()
        {
            
            try
            {
                lock (_lock)
                {
                    // The out value is Mutex's createdNew flag. With initiallyOwned true, this
                    // thread owns the mutex only when it created it, so a second process opening
                    // the existing name gets false.
                    mutex = new Mutex(true, mutexName, out var acquiredLockAlready);
                    IsLockAcquired = acquiredLockAlready;    
                }
            }
            catch
            {
                // Any failure to create or open the mutex counts as not holding the lock.
                IsLockAcquired = false;
            }
        }

        /// <summary>
        /// The finalizer only closes the handle: it runs on the finalizer thread, which never owns
        /// the mutex, so releasing it there would throw.
        /// </summary>
        ~UpdateLock()
        {
            IsLockAcquired = false;
            Dispose();
        }
    }
}
