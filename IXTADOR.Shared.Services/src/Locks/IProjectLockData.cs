/*
 * Combines unlocked and locked project details with the id, project, locked flag, request time and
 * an optional last-modified time.
 */
using System;

namespace IXTADOR.Shared.Services.Locks
{
    public interface IProjectLockData : IProjectUnlockedData, IProjectLockedData
    {
        string _id { get; }
        string ProjectId { get; }    
        bool IsProjectLocked { get; }
        DateTime LockRequestTime { get; }
        DateTime? LastModified { get; }    
    }
}
