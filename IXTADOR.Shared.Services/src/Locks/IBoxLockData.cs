/*
 * Box lock state with its expiry, holder and ownership; only Message is settable.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoxLockData
    {
        string BoxId { get; }
        DateTimeOffset LockExpireTime { get; }
        string LockedBy { get; }
        bool IsMine { get; }

        string Message { get; set; }
    }
}
