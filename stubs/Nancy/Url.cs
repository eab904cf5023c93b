// Part of the stand-in for Nancy, written from its caller in Mitatix.App.SPA.Host (the bootstrapper's
// after-request pipeline): the address a request came in on.
using System;

namespace Nancy
{
    public class Url
    {
        internal Url(Uri address)
        {
            SiteBase = address.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>Scheme, host and port, e.g. "http://127.0.0.1:5006".</summary>
        public string SiteBase { get; }
    }
}
