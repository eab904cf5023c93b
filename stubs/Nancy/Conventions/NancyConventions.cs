// Stand-in for Nancy's conventions, written from their caller in Mitatix.App.SPA.Host: the static
// content conventions, each of which may answer a request (given the application's root folder)
// with a file before any route is tried. There are none until the bootstrapper adds them.
using System;
using System.Collections.Generic;

namespace Nancy.Conventions
{
    public class NancyConventions
    {
        internal NancyConventions()
        {
        }

        public IList<Func<NancyContext, string, Response>> StaticContentsConventions { get; } = new List<Func<NancyContext, string, Response>>();
    }
}
