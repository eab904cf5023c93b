/*
 * Runs a sequence of async actions one at a time, awaiting each before starting the next, with
 * optional start and done messages sent through the same dispatch function. Every inner action
 * gets the same dispatch, state getter and cancellation token. If cancellation is requested after
 * any action finishes, the remaining actions are skipped and the done message is not dispatched.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mitatix.App.Common.Redux
{
    public class ExecuteOneAfterAnotherAsync<T> : AsyncAction<T>
    {
        public new const string Type = "ExecuteOneAfterAnotherAsync";
        private IEnumerable<AsyncAction<T>> _asyncActions;
        private Message _startMessage;
        private Message _doneMessage;

        public ExecuteOneAfterAnotherAsync(IEnumerable<AsyncAction<T>> asyncActions, Message startMessage, Message doneMessage) : base(Type)
        {
            _asyncActions = asyncActions;
            _startMessage = startMessage;
            _doneMessage = doneMessage;
        }

        public override async Task Execute(System.Action<Message> dispatch, System.Func<T> getState, CancellationToken cancellationToken)
        {
            if (_startMessage != null)
            {
                dispatch(_startMessage);
            }

            foreach (var currentAction in _asyncActions)
            {
                await currentAction.Execute(dispatch, getState, cancellationToken);
                // The token is checked only between actions, so cancellation takes effect once the
                // running action's task completes.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
            }

            if (_doneMessage != null)
            {
                dispatch(_doneMessage);
            }
        }
    }
}
