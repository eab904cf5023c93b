// Stand-in for Nancy's route builder, written from its callers in Mitatix.App.SPA.Host:
// Get["/path/{name}"] = x => ... adds a route; Get["/path/{name}", true] = async (x, ct) => ... adds one
// that runs asynchronously with the request's cancellation token. x holds the {name} segments.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
    public class RouteBuilder
    {
        private readonly string _method;
        private readonly NancyModule _module;

        internal RouteBuilder(string method, NancyModule module)
        {
            _method = method;
            _module = module;
        }

        public Func<dynamic, dynamic> this[string path]
        {
            set { _module.Routes.Add(new Route(_method, path, (parameters, ct) => Task.FromResult((object)value(parameters)))); }
        }

        public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
        {
            set { _module.Routes.Add(new Route(_method, path, (parameters, ct) => value(parameters, ct))); }
        }
    }
}
