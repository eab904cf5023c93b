/*
 * Project-level counterpart of IBoreholeLock: reads lock data T, optionally forced, and writes a
 * TS payload, returning a T.
 */
using IXTADOR.Shared.Services.Locks.DataTransferObjects;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectLock<T, TS>
        where T : IProjectLockData
        where TS : IMicroServiceProjectLockDataSaveFormat
    {
        Task<T> GetLockData(bool force, CancellationToken cancellationToken);

        Task<T> SetLockData(TS lockData, CancellationToken cancellationToken);
    }
}
