/*
 * Links a sequence of handlers into a singly linked chain and starts a request of type T at the
 * first one. Each handler gets the request together with store dispatch, state access, an
 * exception callback and a cancellation token, and decides whether to call the supplied next
 * action, which forwards the same arguments to its successor. Start copies these arguments into
 * fields so the parameterless Next can pass them on.
 */
using System;
using System.Threading;
using Mitatix.App.Common.Components;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.General.Patterns
{
    public class ChainOfResponsibility<T>
    {
        private readonly Handler firstHandler;

        private ChainOfResponsibility(Handler firstHandler)
        {
            this.firstHandler = firstHandler;
        }

        /// <summary>
        /// This method helps build the chain of responsibility and allocates it to the relevant object 
        /// </summary>
        /// <returns></returns>
        public static ChainOfResponsibility<T> BuildChain(params Handler[] handlers)
        {
            if (handlers is null || handlers.Length == 0)
            {
                // Both a null array and an empty array raise ArgumentNullException.
                throw new ArgumentNullException("Empty handlers");
            }

            // Links each handler to the one after it, e.g. A, B, C give A to B and B to C; the
            // last handler keeps whatever successor it already had, and since handlers are changed
            // in place, reusing one in another chain rewires it.
            for (var i = 0; i < handlers.Length - 1; i++)
            {
                handlers[i].SetNextHandler(handlers[i + 1]);
            }

            return new ChainOfResponsibility<T>(handlers[0]);
        }

        public abstract class Handler
        {
            /// <summary>
            /// Arguments captured by Start so Next can forward them unchanged.
            /// </summary>
            private T request;
            private Action<Message> dispatch;
            private Func<AppState> getState;
            private Action<Exception> exceptionHandler;
            private CancellationToken cancellationToken;
            private Handler nextHandler;

            public void SetNextHandler(Handler nextHandler)
            {
                this.nextHandler = nextHandler;
            }

            public abstract void HandleRequest(T request,
                Action<Message> dispatch,
                Func<AppState> getState,
                Action<Exception> exceptionHandler,
                CancellationToken cancellationToken,
                Action next);

            public void Start(T request, Action<Message> dispatch,
                Func<AppState> getState,
                Action<Exception> exceptionHandler,
                CancellationToken cancellationToken)
            {
                this.request = request;
                this.dispatch = dispatch;
                this.getState = getState;
                this.exceptionHandler = exceptionHandler;
                this.cancellationToken = cancellationToken;
                // Next goes to the handler as a delegate, so the handler may call it at once,
                // later, or not at all to stop the chain.
                HandleRequest(request, dispatch, getState, exceptionHandler, cancellationToken, Next);
            }

            /// <summary>
            /// Triggers the next procedure in the chain of command
            /// </summary>
            private void Next()
            {
                // The final handler has no successor set by BuildChain, so it must not call next,
                // or this dereferences a null nextHandler.
                nextHandler.Start(request, dispatch, getState, exceptionHandler, cancellationToken);
            }
        }

        /// <summary>
        /// Note: Procedures is intended to be strung together like <br />
        /// this.chainOfResponsibility = ChainOfResponsibility&lt; IDictionary&lt;string, object&gt; &gt;.BuildChain( <br />
        /// new GetBundleForHistogram(this), <br />
        /// new GetBundleForAllPixels(this), etc) <br />
        /// this.chainOfResponsibility.Start( <br />
        /// request, <br />
        /// dispatch, <br />
        /// getState); <br />
        /// </summary>
        public void Start(T request,
            Action<Message> dispatch,
            Func<AppState> getState,
            Action<Exception> exceptionHandler,
            CancellationToken cancellationToken)
        {
            // Begins at the head of the chain; later handlers run only if each one calls next.
            firstHandler.Start(request, dispatch, getState, exceptionHandler, cancellationToken);
        }
    }
}
