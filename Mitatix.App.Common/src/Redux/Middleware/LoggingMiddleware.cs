/*
 * Times each message as it passes through the rest of the pipeline, and writes its type and the
 * elapsed seconds to the MvvmCross trace at diagnostic level.
 */
using System;
using MvvmCross.Platform.Platform;
using Mvx = MvvmCross.Platform.Mvx;

namespace Mitatix.App.Common.Redux.Middleware
{
    public class LoggingMiddleware<T> : IMiddleware<T>
    {
        private readonly IMvxTrace _trace;

        public LoggingMiddleware()
        {
            // Resolved from the Mvx IoC container at construction, so IMvxTrace must be registered
            // before this middleware is created.
            _trace = Mvx.Resolve<IMvxTrace>();
        }

        public void Handle(IStore<T> store, Action<Message> next, Message message)
        {
            var timer = DateTime.Now;
            next(message);
            // Covers only the work next does synchronously.
            var duration = (DateTime.Now - timer).TotalSeconds;
            _trace.Trace(MvxTraceLevel.Diagnostic, "STORE", $"ACTION: {message.MessageType} TIME: {duration}");
        }

        public void Initialize(IStore<T> store)
        {
        }
    }
}
