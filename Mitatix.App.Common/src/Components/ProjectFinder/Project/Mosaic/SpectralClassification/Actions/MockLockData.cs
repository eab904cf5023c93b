/*
 * Lock data whose request time is fixed to the UTC moment of construction. The base class's
 * Unix-valued lock times are exposed as nullable DateTime values, which stay null when the source
 * is null.
 */
using System;
using IXTADOR.Shared.Services.General.Extensions;
using IXTADOR.Shared.Services.Locks.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SpectralClassification.Actions
{
    public class MockLockData : MicroServiceBoreholeLockData
    {
        public MockLockData()
        {
            LockRequestTime = DateTime.UtcNow;
        }
        
        public string _id { get; set; }
        
        public DateTime LockRequestTime { get; }

        public DateTime? UnlockableTime => LockInaccessibleTime?.DateFromUnixValue();
        
        public DateTime? AutoLockTime => AutomaticLockTime?.DateFromUnixValue();
    }
}
