// Stand-in for the platform's MvvmCross main-thread dispatcher (MvvmCross is not served by any
// registry here). The main thread is the one that runs the given System.Windows.Threading
// Dispatcher (the one MitatixMvxApp captures and hands to its store): called on that thread, the
// action runs at once; called from any other thread, it is queued onto that dispatcher
// (BeginInvoke at Normal priority, the form Mono implements) and runs when the dispatcher's
// thread pumps. Given no dispatcher, every action runs
// at once on the calling thread. Constructing one makes it MvxSingleton<IMvxMainThreadDispatcher>.Instance.
using System;
using System.Windows.Threading;

namespace MvvmCross.Platform.Core
{
    public class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public MvxMainThreadDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            Action run = action;
            if (maskExceptions)
            {
                run = () =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"Main thread action failed: {e}");
                    }
                };
            }

            if (_dispatcher == null || _dispatcher.CheckAccess())
            {
                run();
            }
            else
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, run);
            }
        }
    }
}
