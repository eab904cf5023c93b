/*
 * A disposable handle that reports whether the update lock was acquired.
 */
using System;
using MvvmCross.Platform;

namespace Mitatix.App.Common.Components.Update
{
    public interface IUpdateLock : IDisposable
    {
        bool IsLockAcquired { get; }
    }
}
