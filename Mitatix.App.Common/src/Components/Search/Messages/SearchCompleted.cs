/*
 * Marks a finished search; the search-text reducer sets SearchText to empty when it sees this
 * message.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search.Messages
{
    public class SearchCompleted:Message
    {
        public const string Type = "SearchCompleted";

        public SearchCompleted() : base(Type)
        {
        }
    }
}
