using System;
using System.Threading;
using System.Windows.Threading;

namespace Mitatix.App
{
    /// <summary>
    /// The main thread's synchronization context, as the desktop shell's dispatcher installed it
    /// (Mono's Dispatcher installs none): Post queues the callback on the thread's dispatcher; Send
    /// runs it at once on that thread, and from another thread queues it there and waits for it
    /// (Mono's Dispatcher.Invoke is not implemented).
    /// </summary>
    public class MainThreadSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public MainThreadSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, d, state);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_dispatcher.CheckAccess())
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return new MainThreadSynchronizationContext(_dispatcher);
        }
    }
}
