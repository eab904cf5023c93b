using System;
using Mitatix.App.Common.Services.WebApp;

namespace Mitatix.App
{
    /// <summary>The web host's address, from the WebAppHost setting.</summary>
    public class WebAppHostResolver : IWebAppHostResolver
    {
        public WebAppHostResolver(Uri host)
        {
            Host = host;
        }

        public Uri Host { get; }
    }
}
