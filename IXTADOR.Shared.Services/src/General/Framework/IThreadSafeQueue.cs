/*
 * Declares a generic queue: enqueue, a try-pattern dequeue that returns a bool, and listing of the
 * held items.
 */
namespace IXTADOR.Shared.Services.General.Framework
{
    using System.Collections.Generic;

    public interface IThreadSafeQueue<TItem>
    {
        bool TryDequeue(out TItem item);

        void Enqueue(TItem item);

        IEnumerable<TItem> Items();
    }
}
