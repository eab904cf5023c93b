using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXTADOR.Shared.Services.Locks
{
    /// <summary>
    /// Gets lock data for several boreholes of a project at once.
    /// </summary>
    public interface IBoreholeLocksForProject<T>
        where T : IBoreholeLockData
    {
        /// <summary>
        /// Get the lock data.
        /// </summary>
        /// <remarks>
        /// Borehole Lock was designed specifically to return locked boreholes from a collection of boreholes that were specified in 
        /// the request. In order to maintain backwards compatability with the technincal requirements, we needed to maintain this,
        /// however we now need to extend this to GET all Borehole locks for project, therefore this convention is stretching the definition 
        /// of IBoreholeLocksForProject. We have marked this interface for removal and rename when we refactor the use of locks, see CR-1070.</remarks>
        /// <returns></returns>
        Task<IEnumerable<T>> GetLocksData(CancellationToken cancellationToken);
    }
}
