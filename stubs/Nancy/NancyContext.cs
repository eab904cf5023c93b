// Stand-in for Nancy's NancyContext, written from its callers in Mitatix.App.SPA.Host: the request
// being handled and, once a route or static file has answered, the response.
using System.Collections.Generic;
using Nancy.ModelBinding;

namespace Nancy
{
    public class NancyContext
    {
        internal NancyContext(Request request, IReadOnlyList<IModelBinder> modelBinders)
        {
            Request = request;
            ModelBinders = modelBinders;
        }

        public Request Request { get; }

        public Response Response { get; internal set; }

        /// <summary>The model binders found in the loaded assemblies, tried before the default binding.</summary>
        internal IReadOnlyList<IModelBinder> ModelBinders { get; }
    }
}
