// Stand-in for Nancy's after-request pipeline, written from its caller in Mitatix.App.SPA.Host: the
// items run in order once the response is known (from a route, a static file or an error), and may
// change it through context.Response.
using System;
using System.Collections.Generic;

namespace Nancy.Bootstrapper
{
    public class AfterPipeline
    {
        private readonly List<Action<NancyContext>> _items = new List<Action<NancyContext>>();

        internal AfterPipeline()
        {
        }

        public void AddItemToEndOfPipeline(Action<NancyContext> item)
        {
            _items.Add(item);
        }

        internal void Invoke(NancyContext context)
        {
            foreach (var item in _items)
            {
                item(context);
            }
        }
    }
}
