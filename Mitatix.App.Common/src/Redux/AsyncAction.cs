using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Redux
{
    /// <summary>
    /// A message that carries an asynchronous message that can
    /// use the dispatch function to execute other AsyncReducer's
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class AsyncAction<T> : Message
    {
        /// <summary>
        /// The type string is what routes the action to its handler.
        /// </summary>
        protected AsyncAction(string type) : base(type) { }

        /// <summary>
        /// Controls if the state is considered "dirty" after this action is cancelled and therefore
        /// sets the dispatch state to unhandled error so the SnackBar can control messaging through it's service task.
        /// False - Don't dispatch unhandled error. Dispatch should be handled at inner catch with better error messaging.
        /// True - Dispatch unhandled error. Use this when the inner Catch isn't dispatching or doesn't have better error messaging.
        /// </summary>
        public bool DispatchAfterCancel { get; protected set; }
        
        /// <summary>
        /// Receives dispatch and a state getter rather than a state snapshot, so it can read fresh
        /// state after each dispatch and await between them.
        /// </summary>
        public abstract Task Execute(Action<Message> dispatch, Func<T> getState, CancellationToken cancellationToken);
    }
}
