/*
 * Requests that the in-app website view show a URI, with an option to hide debug controls and an
 * optional title.
 */
using System;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.Website.Messages
{
    public class NavigateToUrl:Message
    {
        public const string Type = "NavigateToUrl";

        public NavigateToUrl(Uri uri, bool hideDebug = false, string title =null) : base(Type)
        {
            Uri = uri;
            ForceHideDebug = hideDebug;
            Title = title;
        }

        public bool ForceHideDebug { get; private set; }
        public Uri Uri { get; private set; }
        public string Title { get; }
    }
}
