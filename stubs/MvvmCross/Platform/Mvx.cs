// Stand-in for MvvmCross's static Mvx service locator (MvvmCross is not served by any registry
// here): the IoC calls that Mitatix.App.Common and the start make, over one process-wide container (see MvxIoCContainer for
// its rules).
using System;
using MvvmCross.Platform.IoC;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        internal static MvxIoCContainer Container { get; } = new MvxIoCContainer();

        /// <summary>The registered service; throws when nothing is registered for T.</summary>
        public static T Resolve<T>() where T : class
        {
            return (T)Container.Resolve(typeof(T));
        }

        /// <summary>A new T through constructor injection, whether or not T is registered.</summary>
        public static T IocConstruct<T>() where T : class
        {
            return (T)Container.Construct(typeof(T));
        }

        internal static object IocConstruct(Type type)
        {
            return Container.Construct(type);
        }

        /// <summary>One TType, constructed on the first resolve of TInterface and kept.</summary>
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            Container.RegisterLazySingleton(typeof(TInterface), () => Container.Construct(typeof(TType)));
        }

        /// <summary>The constructor's result, made on the first resolve of TInterface and kept.</summary>
        public static void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor)
            where TInterface : class
        {
            Container.RegisterLazySingleton(typeof(TInterface), () => constructor());
        }

        /// <summary>A new TTo through constructor injection on every resolve of TFrom.</summary>
        public static void RegisterType<TFrom, TTo>()
            where TFrom : class
            where TTo : class, TFrom
        {
            Container.Register(typeof(TFrom), () => Container.Construct(typeof(TTo)));
        }

        /// <summary>The constructor's result, made anew on every resolve of TInterface.</summary>
        public static void RegisterType<TInterface>(Func<TInterface> constructor)
            where TInterface : class
        {
            Container.Register(typeof(TInterface), () => constructor());
        }
    }
}
