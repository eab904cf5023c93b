// Stand-in for Nancy's DefaultNancyBootstrapper, written from its caller in Mitatix.App.SPA.Host. At
// start it makes the application container and lets the subclass fill it, lets the subclass set the
// conventions, finds the modules (subclasses of NancyModule) and model binders (IModelBinder) in the
// loaded assemblies that use Nancy, builds the binders and learns every module's routes through the
// container. For each request it makes a child container and fresh pipelines and calls RequestStartup.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.ModelBinding;
using Nancy.TinyIoc;

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        /// <summary>The application's root folder (where the program's assemblies are): views and static content are found below it.</summary>
        internal static string RootPath => Path.GetDirectoryName(typeof(DefaultNancyBootstrapper).Assembly.Location);

        protected virtual void ConfigureConventions(NancyConventions nancyConventions)
        {
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void RequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
        }

        internal NancyEngine Initialise()
        {
            var container = new TinyIoCContainer();
            ConfigureApplicationContainer(container);
            var conventions = new NancyConventions();
            ConfigureConventions(conventions);

            var types = NancyAssemblies().SelectMany(LoadableTypes).Where(t => t.IsClass && !t.IsAbstract).ToList();
            var binders = types.Where(t => typeof(IModelBinder).IsAssignableFrom(t))
                .Select(t => (IModelBinder)container.Resolve(t)).ToList();
            var modules = types.Where(t => typeof(NancyModule).IsAssignableFrom(t)).ToList();
            return new NancyEngine(this, container, conventions, modules, binders);
        }

        internal void InvokeRequestStartup(TinyIoCContainer container, IPipelines pipelines, NancyContext context)
        {
            RequestStartup(container, pipelines, context);
        }

        private IEnumerable<Assembly> NancyAssemblies()
        {
            var nancy = typeof(NancyModule).Assembly;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Concat(new[] { GetType().Assembly })
                .Distinct()
                .Where(a => !a.IsDynamic && (a == nancy || a.GetReferencedAssemblies().Any(r => r.Name == nancy.GetName().Name)));
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
