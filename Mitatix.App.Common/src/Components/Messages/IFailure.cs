/*
 * Lets a failure message expose the exception that caused it.
 */
using System;

namespace Mitatix.App.Common.Components.Messages
{
    public interface IFailure
    {
        Exception Exception { get; }
    }
}
