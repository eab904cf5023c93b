/*
 * Presents several thread-safe queues as one queue. Dequeuing drains them in the order given to
 * the constructor, enqueuing adds only to the first, and listing joins the snapshots of all of
 * them. Each of these runs inside the combined queue's own lock from the base class, which then
 * calls into the inner queues.
 */
using System.Collections.Generic;
using System.Linq;

namespace IXTADOR.Shared.Services.General.Framework
{
    public class CombinedQueue<TItem>: AbstractThreadSafeQueue<TItem>
    {
        private readonly IThreadSafeQueue<TItem>[] _queues;

        public CombinedQueue(params IThreadSafeQueue<TItem>[] queues)
        {
            _queues = queues;
        }
        
        /// <summary>
        /// The first queue that yields an item wins, so earlier queues have priority: with queues
        /// (a, b), an item in b is returned only once a is empty.
        /// </summary>
        protected override bool TryDequeueInternal(out TItem item)
        {
            foreach (var queue in _queues)
            {
                if (queue.TryDequeue(out item))
                {
                    return true;
                }
            }
            
            item = default(TItem);
            
            return false;
        }


        /// <summary>
        /// With an empty queue array, the null-conditional call means the item is discarded and
        /// nothing throws.
        /// </summary>
        protected override void EnqueueInternal(TItem item)
        {
            _queues.FirstOrDefault()?.Enqueue(item);
        }

        /// <summary>
        /// Items keep queue order, then FIFO order within each queue, matching the order in which
        /// repeated dequeues would return them.
        /// </summary>
        protected override IEnumerable<TItem> ItemsInternal()
        {
            var items = new List<TItem>();

            foreach (var queue in _queues)
            {
                items.AddRange(queue.Items());
            }
            
            return items;
        }
    }
}
