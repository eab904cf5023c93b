/*
 * Lock-side details: who holds the lock and an optional unlockable time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoreholeLockedData
    {
        string LockedBy { get; }
        DateTime? UnlockableTime { get; }
    }
}
