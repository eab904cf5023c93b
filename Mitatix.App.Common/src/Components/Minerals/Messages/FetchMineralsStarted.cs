/*
 * Marks the start of a mineral load with no payload; the reducer sets IsFetching on it.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralsStarted : Message
    {
        public const string Type = nameof(FetchMineralsStarted);

        public FetchMineralsStarted() : base(nameof(FetchMineralsStarted))
        {
        }
    }
}
