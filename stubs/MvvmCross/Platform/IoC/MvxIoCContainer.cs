// Stand-in for MvvmCross's IoC container (MvvmCross is not served by any registry here), written
// from the calls that Mitatix.App.Common makes through Mvx and the CreatableTypes() scans.
// Rules: a registration for a type replaces any earlier one for that type; a lazy singleton is
// built on its first resolve (a failed build is not kept, so a later resolve tries again);
// constructing a class takes its public constructor with the most parameters that can all be
// filled from the registrations (an optional parameter that is not registered gets its default).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform.IoC
{
    internal sealed class MvxIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public void Register(Type serviceType, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[serviceType] = resolver;
            }
        }

        public void RegisterLazySingleton(Type serviceType, Func<object> constructor)
        {
            Register(serviceType, CreateLazySingleton(constructor));
        }

        public Func<object> CreateLazySingleton(Func<object> constructor)
        {
            return new LazySingleton(constructor).Get;
        }

        public bool CanResolve(Type serviceType)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(serviceType);
            }
        }

        public object Resolve(Type serviceType)
        {
            Func<object> resolver;
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(serviceType, out resolver))
                {
                    throw new InvalidOperationException($"Nothing is registered for {serviceType.FullName}.");
                }
            }
            return resolver();
        }

        public object Construct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .ToList();
            var constructor = constructors.FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.IsOptional));
            if (constructor == null)
            {
                var missing = constructors.SelectMany(c => c.GetParameters())
                    .Select(p => p.ParameterType)
                    .Where(t => !CanResolve(t))
                    .Distinct()
                    .Select(t => t.FullName);
                throw new InvalidOperationException(
                    $"Cannot construct {type.FullName}: no public constructor has every parameter registered (missing: {string.Join(", ", missing)}).");
            }

            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            return constructor.Invoke(arguments);
        }

        /// <summary>
        /// Builds its value once, on the first Get; a constructor that throws leaves it unbuilt.
        /// A value that needs itself while being built is reported instead of recursing forever.
        /// </summary>
        private sealed class LazySingleton
        {
            private readonly Func<object> _constructor;
            private readonly object _lock = new object();
            private object _value;
            private bool _built;
            private bool _building;

            public LazySingleton(Func<object> constructor)
            {
                _constructor = constructor;
            }

            public object Get()
            {
                lock (_lock)
                {
                    if (_built)
                    {
                        return _value;
                    }
                    if (_building)
                    {
                        throw new InvalidOperationException("A lazy singleton needs itself while it is being constructed.");
                    }
                    _building = true;
                    try
                    {
                        _value = _constructor();
                        _built = true;
                        return _value;
                    }
                    finally
                    {
                        _building = false;
                    }
                }
            }
        }
    }
}
