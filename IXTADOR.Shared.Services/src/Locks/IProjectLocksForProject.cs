/*
 * Declares a cancellable fetch of a collection of project lock data of type T, constrained to
 * IProjectLockData.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectLocksForProject<T>
       where T : IProjectLockData
    {
        /// <summary>
        /// Get the lock data.
        /// </summary>
        Task<IEnumerable<T>> GetLocksData(CancellationToken cancellationToken);
    }
}
