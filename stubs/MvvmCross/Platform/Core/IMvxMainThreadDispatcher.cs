// Stand-in for MvvmCross's main-thread dispatcher (MvvmCross is not served by any registry here),
// written from Mitatix.App.Common's calls: RequestMainThreadAction(action) and RequestMainThreadAction(action, true).
namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        /// <summary>
        /// Runs the action on the main thread. With maskExceptions, an exception from the action is
        /// written to the error output instead of being thrown.
        /// </summary>
        void RequestMainThreadAction(System.Action action, bool maskExceptions = true);
    }
}
