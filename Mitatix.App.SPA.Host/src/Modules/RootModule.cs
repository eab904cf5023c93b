/*
 * Answers GET requests to the root path by rendering the wwwroot/index.html view.
 */
using Nancy;

namespace Mitatix.App.SPA.Host.Modules
{
    public class RootModule : NancyModule
    {
        public RootModule() : base()
        {
            this.Get["/"] = _ => View["wwwroot/index.html"];
        }
    }
}
