/*
 * Combines the unlocked and locked views of a borehole lock with its id, borehole, project, locked
 * flag and request time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IBoreholeLockData : IBoreholeUnlockedData, IBoreholeLockedData
    {
        string _id { get; }
        string BoreholeId { get; }
        string ProjectId { get; }
        bool IsBoreholeLocked { get; }
        DateTime LockRequestTime { get; }
    }
}
