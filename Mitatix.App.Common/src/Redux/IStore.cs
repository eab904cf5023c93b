/*
 * A store that exposes its current State, takes change listeners and dispatches as an IDispatcher.
 */
using System;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// T is covariant, so a store of a derived state type can be used where a store of its base
    /// type is expected.
    /// </summary>
    public interface IStore<out T> : IDispatcher
    {
        T State { get; }
        Action Subscribe(Action<T> stateChanged);
    }
}
