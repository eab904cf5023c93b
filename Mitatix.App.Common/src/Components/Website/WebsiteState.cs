/*
 * Website slice of app state. The reducer copies the URI's absolute form, the debug-hiding flag
 * and the title from NavigateToUrl into the same instance and ignores every other message.
 */
using Mitatix.App.Common.Components.Website.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Website
{
    public class WebsiteState
    {
        public string Url { get; internal set; }
        public bool ForceHideDebug { get; internal set; }
        public string Title { get; internal set; }

        public static WebsiteState Reduce(WebsiteState state, Message message)
        {
            if (message.MessageType == NavigateToUrl.Type)
            {
                var m = message.To<NavigateToUrl>();
                state.Url = m.Uri.AbsoluteUri;
                state.ForceHideDebug = m.ForceHideDebug;
                // Overwritten even with null, so navigating without a title clears the previous
                // one.
                state.Title = m.Title;
            }

            return state;
        }
    }
}
