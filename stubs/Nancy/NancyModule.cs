// Stand-in for Nancy's NancyModule, written from its callers in Mitatix.App.SPA.Host: a module's
// constructor adds routes with Get[...], Post[...] and Put[...]; View[...] answers with a page file.
// The stand-in builds each module through the container once at start to learn its routes, and again
// for every request it answers.
using System.Collections.Generic;

namespace Nancy
{
    public abstract class NancyModule
    {
        protected NancyModule()
        {
            Get = new RouteBuilder("GET", this);
            Post = new RouteBuilder("POST", this);
            Put = new RouteBuilder("PUT", this);
            View = new ViewRenderer();
        }

        public RouteBuilder Get { get; }

        public RouteBuilder Post { get; }

        public RouteBuilder Put { get; }

        public ViewRenderer View { get; }

        /// <summary>The request being answered; set before the route runs.</summary>
        internal NancyContext Context { get; set; }

        /// <summary>The routes in the order the constructor added them.</summary>
        internal List<Route> Routes { get; } = new List<Route>();
    }
}
