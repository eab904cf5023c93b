/*
 * Generic borehole lock that reads lock data of type T, optionally forced, and writes a TS
 * payload; both calls return a T and take a cancellation token.
 */
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoreholeLock<T, TS>
        where T : IBoreholeLockData
        where TS : IMicroServiceBoreholeLockDataSaveFormat
    {
        Task<T> GetLockData(bool force, CancellationToken cancellationToken);

        Task<T> SetLockData(TS lockData, CancellationToken cancellationToken);
    }
}
