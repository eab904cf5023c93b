using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitatix.App.Common.General
{
    /// <summary>
    /// An immuatable class used to track states of network requests. Every state is unique, and are intended to be swapped
    /// out for the "new" state during updates.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NetworkItem<T> : INetworkItem<T>
    {
        /// <summary>
        /// Parameterless constructor required by the new() constraint on the transition methods; it
        /// leaves every property at its default and LastEdited null.
        /// </summary>
        public NetworkItem() { }

        /// <summary>
        /// Used to create a new state with no restrictions.
        /// </summary>
        public NetworkItem(T obj, Exception exception, bool isFetching, Dictionary<object, Exception> partialExceptions = null)
        {
            Object = obj;
            Exception = exception;
            IsFetching = isFetching;
            PartialExceptions = partialExceptions;
            // Stamped with local time, so LastEdited comparisons across time zone or clock changes
            // are not monotonic.
            LastEdited = DateTime.Now;
        }

        /// <summary>
        /// The last time a change occured.
        /// </summary>
        public DateTime? LastEdited { get; private set; }

        /// <summary>
        /// The item retrieved from the network.
        /// </summary>
        public T Object { get; private set; }

        /// <summary>
        /// The current error associated with the state.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// A semaphore indicating whether or not the network is attempting to request new data.
        /// </summary>
        public bool IsFetching { get; private set; }

        /// <summary>
        /// If multiple sub-requests were made, this data structure contains any failures in those requests.
        /// </summary>
        public Dictionary<object, Exception> PartialExceptions { get; private set; }

        /// <summary>
        /// Transitions to a ready state. This the most generic implementation of this behavior and is geared specifically for
        /// the 'loading state'
        /// </summary>
        /// <typeparam name="NI">Simplifies and removes the need for casting.</typeparam>
        /// <returns>A new state.</returns>
        public NI Start<NI>() where NI : NetworkItem<T>, new()
        {
            // Every transition builds a fresh instance, so earlier snapshots held elsewhere never
            // change.
            var networkItem = new NI();
            // Starting a fetch discards any previously fetched object, so consumers see no data
            // while IsFetching is true.
            networkItem.Object = default(T);
            networkItem.Exception = null;
            networkItem.IsFetching = true;
            networkItem.PartialExceptions = null;
            networkItem.LastEdited = DateTime.Now;

            return networkItem;
        }

        /// <summary>
        /// Transitions to a success state.
        /// </summary>
        /// <typeparam name="NI">Simplifies and removes the need for casting.</typeparam>
        /// <returns>A new state.</returns>
        public NI Success<NI>(SuccessMessage<T> message) where NI : NetworkItem<T>, new()
        {
            var networkItem = new NI();
            networkItem.Object = message.Object;
            networkItem.Exception = null;
            networkItem.IsFetching = false;
            // This copies the new instance's own PartialExceptions, which is still null, so
            // partial failures recorded on this state are not carried into the success state.
            networkItem.PartialExceptions = networkItem.PartialExceptions;
            networkItem.LastEdited = DateTime.Now;
            return networkItem;
        }

        /// <summary>
        /// Transitions to a failed state.
        /// </summary>
        /// <typeparam name="NI">Simplifies and removes the need for casting.</typeparam>
        /// <param name="message">The message holding the exception to store in the new instance.</param>
        /// <returns>A new config.</returns>
        public NI Failure<NI>(FailureMessage message) where NI : NetworkItem<T>, new()
        {
            var networkItem = new NI();
            // The failure state keeps the last fetched object, so stale data can be shown
            // alongside the error.
            networkItem.Object = Object;
            networkItem.Exception = message.Exception;
            networkItem.IsFetching = false;
            networkItem.LastEdited = DateTime.Now;
            // As in Success, this reads from the new instance, so PartialExceptions ends up null
            // after a failure.
            networkItem.PartialExceptions = networkItem.PartialExceptions;
            return networkItem;
        }

        /// <summary>
        /// Transitions to a partial failure state.
        /// </summary>
        /// <typeparam name="NI">Simplifies and removes the need for casting.</typeparam>
        /// <param name="message">The message holding the exceptions to store in the new instance.</param>
        /// <returns>A new config.</returns>
        public NI PartialFailure<NI>(PartialFailureMessage message) where NI : NetworkItem<T>, new()
        {
            var networkItem = new NI();
            // A partial failure keeps object, error, fetch flag and LastEdited from this state and
            // only replaces the partial exceptions.
            networkItem.Object = Object;
            networkItem.Exception = Exception;
            networkItem.IsFetching = IsFetching;
            networkItem.PartialExceptions = message.Exceptions?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            // LastEdited is copied rather than refreshed, so a partial failure does not count as a
            // newer change by time stamp.
            networkItem.LastEdited = LastEdited;
            return networkItem;
        }

        /// <summary>
        /// Transitions back to an original state.
        /// </summary>
        /// <typeparam name="NI">Simplifies and removes the need for casting.</typeparam>
        /// <returns>A new instance.</returns>
        public NI Clear<NI>() where NI : NetworkItem<T>, new()
        {
            var networkItem = new NI();
            // Clear matches Start except that IsFetching is false, returning to the empty idle
            // state.
            networkItem.Object = default(T);
            networkItem.Exception = null;
            networkItem.IsFetching = false;
            networkItem.PartialExceptions = null;
            networkItem.LastEdited = DateTime.Now;

            return networkItem;
        }
    }
}
