/*
 * Unlock-side details: who unlocked, an optional ownership flag and an optional auto-lock time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoreholeUnlockedData
    { 
        string UnlockedBy { get; }
        bool? IsMine { get; } 
        DateTime? AutoLockTime { get; }
    }
}
