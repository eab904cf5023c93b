/*
 * Carries the user's raw search text. The reducer stores it at once, while the middleware waits
 * 400 ms before it dispatches a search.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search.Messages
{
    public class SearchTextChanged:Message
    {
        public const string Type = "SearchTextChanged";
        public string SearchFor { get; }

        public SearchTextChanged(string text):base(Type)
        {
            SearchFor = text;
        }
    }
}
