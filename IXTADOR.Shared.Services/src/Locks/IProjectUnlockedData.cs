/*
 * Unlock-side project details: the unlocker, an optional ownership flag and an optional auto-lock
 * time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectUnlockedData
    {
        string UnlockedBy { get; }
        bool? IsMine { get; }
        DateTime? AutoLockTime { get; }
    }
}
