using System;
using System.Collections.Generic;

namespace IXTADOR.Shared.Services.General.Framework
{
    /// <summary>
    /// Subclasses implement the Internal methods without any synchronization. The public methods
    /// call them only while holding one per-instance lock, so for a given queue they never run
    /// concurrently.
    /// </summary>
    public abstract class AbstractThreadSafeQueue<TItem>: IThreadSafeQueue<TItem>
    {
        /// <summary>
        /// Lock object guarding all queue operations
        /// </summary>
        private readonly object _lock = new object();
        
        /// <summary>
        /// Try to dequeue an item, without requiring to lock
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract bool TryDequeueInternal(out TItem item);
        
        /// <summary>
        /// Enqueue unsafe
        /// </summary>
        /// <param name="item"></param>
        protected abstract void EnqueueInternal(TItem item);
        
        /// <summary>
        /// Return unsafe items
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<TItem> ItemsInternal();
        
        
        /// <summary>
        /// Try to dequeue an item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool TryDequeue(out TItem item)
        {
            lock (_lock)
            {
                return this.TryDequeueInternal(out item);
            }
        }
        
        /// <summary>
        /// Enqueue item
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(TItem item)
        {
            lock (_lock)
            {
                this.EnqueueInternal(item);
            }
        }


        /// <summary>
        /// Return queue items
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TItem> Items()
        {
            lock (_lock)
            {
                return this.ItemsInternal();
            }
        }

        /// <summary>
        /// Runs the action while holding the same lock, so a caller can group several operations
        /// into one atomic step. Calling this queue's public methods inside the action re-enters
        /// the lock on the same thread, which lock allows.
        /// </summary>
        public void Lock(Action action)
        {
            lock (_lock)
            {
                action.Invoke();
            }
        }
    }
}
