/*
 * Declares reading a box's lock data and releasing the lock; both calls can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoxLock
    {
        Task<IBoxLockData> GetLockData(CancellationToken cancellationToken);

        Task ReleaseLock(CancellationToken cancellationToken);
    }
}
