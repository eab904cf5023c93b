/*
 * Lock-side project details: the holder and an optional unlockable time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectLockedData
    {
        string LockedBy { get; }
        DateTime? UnlockableTime { get; }
    }
}
