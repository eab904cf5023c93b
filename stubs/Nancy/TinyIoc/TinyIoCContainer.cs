// Stand-in for Nancy's TinyIoC container, written from what Mitatix.App.SPA.Host calls: register an
// instance, register an interface with its implementation (one shared instance, built on first
// resolve), and resolve a type, building unregistered classes through their greediest constructor
// whose parameters can all be resolved. The container resolves itself.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nancy.TinyIoc
{
    public sealed class TinyIoCContainer
    {
        private readonly TinyIoCContainer _parent;
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        public TinyIoCContainer()
        {
        }

        /// <summary>A child container (one per request): what it lacks comes from the parent.</summary>
        internal TinyIoCContainer(TinyIoCContainer parent)
        {
            _parent = parent;
        }

        /// <summary>Every resolve of TRegister gives this instance; a later registration replaces it.</summary>
        public void Register<TRegister>(TRegister instance)
        {
            _registrations[typeof(TRegister)] = () => instance;
        }

        /// <summary>TRegister resolves to one TImplementation, built by this container on first use.</summary>
        public void Register<TRegister, TImplementation>() where TImplementation : TRegister
        {
            var single = new Lazy<object>(() => Build(typeof(TImplementation)));
            _registrations[typeof(TRegister)] = () => single.Value;
        }

        public object Resolve(Type type)
        {
            if (type == typeof(TinyIoCContainer))
            {
                return this;
            }

            var factory = Find(type);
            if (factory != null)
            {
                return factory();
            }

            if (IsBuildable(type))
            {
                return Build(type);
            }

            throw new InvalidOperationException("Unable to resolve type: " + type.FullName);
        }

        private Func<object> Find(Type type)
        {
            for (var container = this; container != null; container = container._parent)
            {
                if (container._registrations.TryGetValue(type, out var factory))
                {
                    return factory;
                }
            }

            return null;
        }

        private static bool IsBuildable(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(type);

        private object Build(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, new HashSet<Type> { type })));

            if (constructor == null)
            {
                throw new InvalidOperationException("Unable to resolve type: " + type.FullName + " (no constructor whose parameters can all be resolved)");
            }

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }

        private bool CanResolve(Type type, HashSet<Type> building)
        {
            if (type == typeof(TinyIoCContainer) || Find(type) != null)
            {
                return true;
            }

            if (!IsBuildable(type) || !building.Add(type))
            {
                return false;
            }

            var result = type.GetConstructors()
                .Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, building)));
            building.Remove(type);
            return result;
        }
    }
}
