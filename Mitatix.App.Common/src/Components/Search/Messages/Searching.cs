/*
 * Requests a search for the given text; the middleware dispatches it once typing pauses or
 * borehole fetches finish.
 */
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Search.Messages
{
    public class Searching:Message
    {
        public const string Type = "Searching";
        public string SearchFor { get; }

        public Searching(string text):base(Type)
        {
            SearchFor = text;
        }
    }
}
