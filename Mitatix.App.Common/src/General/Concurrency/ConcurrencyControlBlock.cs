/*
 * Runs an async function on the thread pool and posts its result to a callback through the
 * synchronization context captured at construction. Each call may cancel the previous run, and
 * shouldCancel receives the previous input and the new one to decide.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.General.Concurrency
{
    public class ConcurrencyControlBlock<TInput, TResult>
    {
        private Task _currentTask;
        private CancellationTokenSource _cts;
        private SynchronizationContext _syncContext;
        private TInput _currentInput;

        public ConcurrencyControlBlock()
        {
            // Without a current context, the default SynchronizationContext is used, and its Post
            // queues the callback to the thread pool.
            _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        public async Task ExecuteAsync(
            Func<TInput, CancellationToken, Task<TResult>> function,
            TInput input,
            Func<TInput, TInput, bool> shouldCancel,
            Action<TResult> callback)
        {
            // When shouldCancel returns false, the earlier run keeps going, so both runs may post
            // results.
            if (_currentTask != null && shouldCancel(_currentInput, input))
            {
                _cts?.Cancel();
            }

            _cts = new CancellationTokenSource();
            _currentInput = input;
            var task = Task.Run(async () =>
            {
                try
                {
                    var result = await function(input, _cts.Token);
                    PostResult(result, callback);
                }
                catch (OperationCanceledException)
                {
                }
            }, _cts.Token);
            _currentTask = task;

            // Cancellation is caught here and also inside the task, so a run that stops with
            // OperationCanceledException ends without posting or throwing. Other exceptions from
            // function reach the caller.
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void PostResult(TResult result, Action<TResult> callback) =>
            _syncContext.Post(_ => callback(result), null);

        public void Cancel()
        {
            _cts?.Cancel();
        }
    }
}
