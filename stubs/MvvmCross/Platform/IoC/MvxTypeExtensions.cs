// Stand-in for MvvmCross's type-scanning registration helpers (MvvmCross is not served by any
// registry here), as MitatixMvxApp chains them:
// CreatableTypes(...).EndingWith("Service").AsInterfaces().RegisterAsLazySingleton() and
// CreatableTypes().EndingWith("ViewModel").AsTypes().RegisterAsDynamic().
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Platform.IoC
{
    public static class MvxTypeExtensions
    {
        /// <summary>The types whose name ends with the given text.</summary>
        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        /// <summary>Each type paired with every interface it implements, to register it under.</summary>
        public static IEnumerable<KeyValuePair<Type, Type[]>> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new KeyValuePair<Type, Type[]>(t, t.GetInterfaces()));
        }

        /// <summary>Each type paired with itself, to register it under its own type.</summary>
        public static IEnumerable<KeyValuePair<Type, Type[]>> AsTypes(this IEnumerable<Type> types)
        {
            return types.Select(t => new KeyValuePair<Type, Type[]>(t, new[] { t }));
        }

        /// <summary>
        /// One instance per type, constructed on the first resolve of any of its service types and
        /// then shared by all of them.
        /// </summary>
        public static void RegisterAsLazySingleton(this IEnumerable<KeyValuePair<Type, Type[]>> registrations)
        {
            foreach (var registration in registrations.ToList())
            {
                var implementation = registration.Key;
                Func<object> construct = () => Mvx.Container.Construct(implementation);
                var resolveShared = Mvx.Container.CreateLazySingleton(construct);
                foreach (var serviceType in registration.Value)
                {
                    Mvx.Container.Register(serviceType, resolveShared);
                }
            }
        }

        /// <summary>A new instance, through constructor injection, on every resolve.</summary>
        public static void RegisterAsDynamic(this IEnumerable<KeyValuePair<Type, Type[]>> registrations)
        {
            foreach (var registration in registrations.ToList())
            {
                var implementation = registration.Key;
                foreach (var serviceType in registration.Value)
                {
                    Mvx.Container.Register(serviceType, () => Mvx.Container.Construct(implementation));
                }
            }
        }
    }
}
