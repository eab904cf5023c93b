// Stand-in for MvvmCross's MvxSingleton (MvvmCross is not served by any registry here): the
// static Instance that Mitatix.App.Common reads as MvxSingleton<IMvxMainThreadDispatcher>.Instance. The most
// recently constructed instance of a subclass is the one it gives.
namespace MvvmCross.Platform.Core
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            Instance = this as TInterface;
        }
    }
}
