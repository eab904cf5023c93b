/*
 * Carries the exception from a failed mineral load; the reducer clears IsFetching and keeps the
 * mineral list it already has.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralsFailed : Message
    {
        public const string Type = nameof(FetchMineralsFailed);

        public FetchMineralsFailed(Exception exception) : base(nameof(FetchMineralsFailed))
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
