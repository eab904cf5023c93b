// Stand-in for Nancy's view renderer, written from its one caller in Mitatix.App.SPA.Host
// (View["wwwroot/index.html"]): the view is the file at that path below the application's root
// folder, answered as it is with the MIME type of its name. A missing file throws, which gives a 500.
using System.IO;
using Nancy.Responses;

namespace Nancy
{
    public class ViewRenderer
    {
        internal ViewRenderer()
        {
        }

        public Response this[string viewName]
        {
            get
            {
                var file = Path.Combine(DefaultNancyBootstrapper.RootPath, viewName);
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException("View not found: " + viewName, file);
                }

                return new StreamResponse(() => File.OpenRead(file), MimeTypes.GetMimeType(file));
            }
        }
    }
}
