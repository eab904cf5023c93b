/*
 * Backs the locked base queue with a plain FIFO Queue. These overrides run only inside the base
 * class lock, so they touch _queue without locking themselves.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Framework
{
    public class SimpleThreadSafeQueue<TItem>: AbstractThreadSafeQueue<TItem>
    {
        private readonly Queue<TItem> _queue= new Queue<TItem>();
        
        protected override bool TryDequeueInternal(out TItem item)
        {
            if (_queue.Count > 0)
            {
                item = _queue.Dequeue();
                return true;
            }
            
            item = default(TItem);
            
            return false;
        }
        
        protected override void EnqueueInternal(TItem item)
        {
            _queue.Enqueue(item);

        }
        
        protected override IEnumerable<TItem> ItemsInternal()
        {
            // ToArray copies the contents, so callers get a snapshot that later enqueues and
            // dequeues do not change.
            return _queue.ToArray().AsEnumerable();
        }
    }
}
