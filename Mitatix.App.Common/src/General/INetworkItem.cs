/*
 * Tracks the state of one fetched object: its value, last edit time, fetching flag, and whole or
 * partial errors. Each transition method, such as Start, Success, Failure, PartialFailure or
 * Clear, returns an item of the requested NetworkItem subtype, which the new() constraint allows
 * it to construct.
 */
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.General
{
    /// <typeparam name="T">The type of object to reference.</typeparam>
    public interface INetworkItem<T>
    {
        DateTime? LastEdited { get; }
        T Object { get; }
        Exception Exception { get; }
        bool IsFetching { get; }
        Dictionary<object, Exception> PartialExceptions { get; }

        NI Start<NI>() where NI : NetworkItem<T>, new();
        NI Success<NI>(SuccessMessage<T> message) where NI : NetworkItem<T>, new();
        NI Failure<NI>(FailureMessage message) where NI : NetworkItem<T>, new();
        NI PartialFailure<NI>(PartialFailureMessage message) where NI : NetworkItem<T>, new();
        NI Clear<NI>() where NI : NetworkItem<T>, new();
    }
}
