/*
 * Marks the start of a mineral group load and has no payload; the reducer then sets IsFetching and
 * clears ErrorMessage.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Minerals.Messages
{
    public class FetchMineralGroupsStarted : Message
    {
        public const string Type = nameof(FetchMineralGroupsStarted);

        public FetchMineralGroupsStarted() : base(nameof(FetchMineralGroupsStarted))
        {
        }
    }
}
