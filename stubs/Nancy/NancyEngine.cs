// Part of the stand-in for Nancy (written from the callers in Mitatix.App.SPA.Host): answers one
// request. The static content conventions are tried first, then the routes: the best matching route
// of the request's method (HEAD uses GET's) runs on a module built for this request. A path that
// only other methods serve gives 405 (OPTIONS gives 200 with an Allow header); no path gives 404.
// A route's result may be a Response, a string, an int or HttpStatusCode (a status) or any other
// object (JSON). An exception from a route gives a 500. The after-request pipeline runs last.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.ModelBinding;
using Nancy.TinyIoc;
using Newtonsoft.Json;

namespace Nancy
{
    internal sealed class NancyEngine
    {
        private readonly DefaultNancyBootstrapper _bootstrapper;
        private readonly TinyIoCContainer _container;
        private readonly NancyConventions _conventions;
        private readonly IReadOnlyList<IModelBinder> _binders;
        private readonly List<(Type Module, int Index, Route Route)> _routes = new List<(Type, int, Route)>();

        internal NancyEngine(DefaultNancyBootstrapper bootstrapper, TinyIoCContainer container, NancyConventions conventions,
            IEnumerable<Type> modules, IReadOnlyList<IModelBinder> binders)
        {
            _bootstrapper = bootstrapper;
            _container = container;
            _conventions = conventions;
            _binders = binders;

            foreach (var type in modules)
            {
                var module = (NancyModule)container.Resolve(type);
                _routes.AddRange(module.Routes.Select((route, index) => (type, index, route)));
            }
        }

        internal async Task<Response> HandleAsync(Request request, CancellationToken cancellationToken)
        {
            var context = new NancyContext(request, _binders);
            var container = new TinyIoCContainer(_container);
            var pipelines = new Pipelines();
            _bootstrapper.InvokeRequestStartup(container, pipelines, context);

            try
            {
                context.Response = _conventions.StaticContentsConventions
                    .Select(convention => convention(context, DefaultNancyBootstrapper.RootPath))
                    .FirstOrDefault(response => response != null) ?? await RouteAsync(context, container, cancellationToken);
            }
            catch (Exception e)
            {
                context.Response = "500 Internal Server Error: " + e.Message;
                context.Response.StatusCode = HttpStatusCode.InternalServerError;
                context.Response.ContentType = "text/plain";
            }

            pipelines.AfterRequest.Invoke(context);
            return context.Response;
        }

        private async Task<Response> RouteAsync(NancyContext context, TinyIoCContainer container, CancellationToken cancellationToken)
        {
            var segments = Route.Split(context.Request.Path);
            var method = context.Request.Method == "HEAD" ? "GET" : context.Request.Method;
            var matches = _routes.Select(r => (Entry: r, Parameters: r.Route.Match(segments))).Where(m => m.Parameters != null).ToList();
            var best = matches.Where(m => m.Entry.Route.Method == method).OrderByDescending(m => m.Entry.Route.Score).FirstOrDefault();

            if (best.Parameters == null)
            {
                if (matches.Count == 0)
                {
                    return new Response { StatusCode = HttpStatusCode.NotFound };
                }

                var allowed = new Response { StatusCode = context.Request.Method == "OPTIONS" ? HttpStatusCode.OK : HttpStatusCode.MethodNotAllowed };
                return allowed.WithHeader("Allow", string.Join(", ", matches.Select(m => m.Entry.Route.Method).Distinct()));
            }

            var module = (NancyModule)container.Resolve(best.Entry.Module);
            module.Context = context;
            var result = await module.Routes[best.Entry.Index].Handler(best.Parameters, cancellationToken);
            return ToResponse(result);
        }

        private static Response ToResponse(object result)
        {
            switch (result)
            {
                case Response response:
                    return response;
                case string text:
                    return text;
                case HttpStatusCode status:
                    return new Response { StatusCode = status };
                case int status:
                    return new Response { StatusCode = (HttpStatusCode)status };
                default:
                    Response json = JsonConvert.SerializeObject(result);
                    json.ContentType = "application/json";
                    return json;
            }
        }
    }
}
