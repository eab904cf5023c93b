/*
 * Redux middleware that runs AsyncAction messages, handing each one a dispatch callback, a state
 * getter and a cancellation token. Other messages go straight to next. A message whose type
 * matches CancelOnMessageOfType first cancels the current token and replaces its source, so
 * actions started earlier see the cancellation.
 */
using System;
using System.Threading;

namespace Mitatix.App.Common.Redux.Middleware
{
    public class AsyncMiddleware<T> : IMiddleware<T>
    {
        /// <summary>
        /// Replaced on every Cancel. Each action keeps the token it was given, so a cancel affects
        /// only actions that had already started.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        public string CancelOnMessageOfType { get; }

        public AsyncMiddleware(string cancelOnMessage = null)
        {
            CancelOnMessageOfType = cancelOnMessage;
        }
        public void Handle(IStore<T> store, Action<Message> next, Message message)
        {
            // With no cancel type given, this compares MessageType against null.
            if (message.MessageType == CancelOnMessageOfType)
            {
                Cancel();
            }

            // AsyncAction messages never reach next, so later middleware and the reducer never see
            // them.
            var asyncMessage = message as AsyncAction<T>;
            if (asyncMessage == null)
            {
                next(message);
                return;
            }

            if (asyncMessage.DispatchAfterCancel == false)
            {
                // The token is captured now. After a Cancel, this closure still checks the old,
                // cancelled token, not the one from the fresh source.
                var token = _tokenSource.Token;
                asyncMessage.Execute(
                    m =>
                    {
                        if(token.IsCancellationRequested)
                        {
                            return;
                        }
                        store.Dispatch(m);
                    },
                    () => store.State,
                    token);
            }
            else
            {
                // The action opts in here, so its dispatches reach the store even after
                // cancellation. It can still read the token itself.
                asyncMessage.Execute(
                    store.Dispatch,
                    () => store.State,
                    _tokenSource.Token);
            }
            
        }

        public void Initialize(IStore<T> store) { }

        public void Cancel()
        {
            _tokenSource?.Cancel();
            _tokenSource = new CancellationTokenSource();
        }
    }
}
