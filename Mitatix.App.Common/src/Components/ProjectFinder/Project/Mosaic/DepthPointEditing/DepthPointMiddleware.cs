using System;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing.Messages;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.DepthPointEditing
{
    /// <summary>
    /// Keeps at most one pending add or edit. A new add or edit first cancels the previous one, and
    /// any message that arrives while not in depth-point editing mode cancels it too.
    /// </summary>
    public class DepthPointMiddleware : IMiddleware<AppState>
    {

        private AddDepthPointMessage _lastAddMessage;
        private EditDepthPointMessage _lastEditMessage;

        public void Handle(IStore<AppState> store, Action<Message> next, Message message)
        {
            switch (message.MessageType)
            {
                case AddDepthPointMessage.Type:
                    // Cancelling before storing the new message means the earlier pending point
                    // gets its own Cancel, passed on ahead of the new message.
                    CancelCurrentlyPoint(next);
                    _lastAddMessage = message.To<AddDepthPointMessage>();
                    break;
                case EditDepthPointMessage.Type:
                    CancelCurrentlyPoint(next);
                    _lastEditMessage = message.To<EditDepthPointMessage>();
                    break;
                // Success or cancel only forgets the pending point; it dispatches nothing, which
                // avoids a second cancel.
                case DeleteDepthPointSuccess.Type:
                    _lastAddMessage = null;
                    _lastEditMessage = null;
                    break;
                case CancelDepthPointSpecification.Type:
                    _lastAddMessage = null;
                    _lastEditMessage = null;
                    break;
                case SaveDepthPointSuccess.Type:
                    _lastAddMessage = null;
                    _lastEditMessage = null;
                    break;
            }

            // Runs on every message; the cancel goes on ahead of the message.
            if (store.State.NavigationState.CurrentlyEditing != NavigationState.EditingState.DepthPointEditing)
            {
                CancelCurrentlyPoint(next);
            }

            next(message);
        }

        /// <summary>
        /// The cancel is passed on down the chain rather than dispatched, since a dispatch is
        /// reduced only after the current message and would then cancel the new point.
        /// </summary>
        private void CancelCurrentlyPoint(Action<Message> next)
        {
            if (_lastAddMessage != null)
            {
                next(new CancelDepthPointSpecification(_lastAddMessage.ProjectId, _lastAddMessage.BoreholeId,
                    _lastAddMessage.BoxId));
                _lastAddMessage = null;
            }
            if (_lastEditMessage != null)
            {
                next(new CancelDepthPointSpecification(_lastEditMessage.ProjectId, _lastEditMessage.BoreholeId,
                    _lastEditMessage.BoxId));
                _lastEditMessage = null;
            }
        }

        public void Initialize(IStore<AppState> store)
        {
        }
    }
}
