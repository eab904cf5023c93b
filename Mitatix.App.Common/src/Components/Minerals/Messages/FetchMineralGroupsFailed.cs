/*
 * Carries the exception from a failed mineral group load; the reducer clears IsFetching and turns
 * the exception into ErrorMessage.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralGroupsFailed : Message
    {
        public const string Type = nameof(FetchMineralGroupsFailed);

        public FetchMineralGroupsFailed(Exception exception) : base(nameof(FetchMineralGroupsFailed))
        {
            Exception = exception;
        }

        public Exception Exception { get; set; }
    }
}
