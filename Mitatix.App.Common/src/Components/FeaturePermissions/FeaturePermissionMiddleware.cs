/*
 * Turns sign-in and sign-out into UserContextChangedMessage dispatches, so the feature permission
 * state follows the current user. The middleware learns of changes in two ways. Store messages
 * named "UserSignedIn" and "UserSignOut" pass through Handle, and authentication success and
 * failure events arrive from the messenger. The messenger handlers use the store saved by
 * Initialize, so Initialize must run before they can dispatch, and Dispose ends their
 * subscriptions. A null context in the dispatched message stands for a signed-out user.
 */
using System;
using IXTADOR.Shared.Services.Authentication;
using Mitatix.App.Common.Redux;

namespace Mitatix.App.Common.Components.FeaturePermissions
{

    public class FeaturePermissionMiddleware : IMiddleware<AppState>, IDisposable
    {
        /// <summary>
        /// Null until Initialize runs. The messenger handlers use ?. on it, so events that arrive
        /// earlier are dropped rather than throwing.
        /// </summary>
        private IStore<AppState> _store;
        private readonly IAuthenticationContext _authenticationContext;
        private readonly MvvmCross.Plugins.Messenger.MvxSubscriptionToken _authFailedubscription;
        private readonly MvvmCross.Plugins.Messenger.MvxSubscriptionToken _authSuccessSubscription;

        public FeaturePermissionMiddleware(IAuthenticationContext authContext, MvvmCross.Plugins.Messenger.IMvxMessenger messenger)
        {
            _authenticationContext = authContext;

            _authFailedubscription = messenger.Subscribe<Common.MvxMessages.MvxWrapperMessage<IXTADOR.Shared.Services.Authentication.Events.AuthenticationFailedEvent>>(HandleAuthenticationFailed);
            _authSuccessSubscription = messenger.Subscribe<Common.MvxMessages.MvxWrapperMessage<IXTADOR.Shared.Services.Authentication.Events.AuthenticationSuccessEvent>>(HandleAuthenticationSuccess);
        }

        public void Dispose()
        {
            // Disposing both tokens ends delivery of the authentication events to the handlers
            // below.
            _authFailedubscription.Dispose();
            _authSuccessSubscription.Dispose();
        }

        private void HandleAuthenticationSuccess(Common.MvxMessages.MvxWrapperMessage<IXTADOR.Shared.Services.Authentication.Events.AuthenticationSuccessEvent> message)
        {
            _store?.Dispatch(new UserContextChangedMessage(_authenticationContext));
        }

        private void HandleAuthenticationFailed(Common.MvxMessages.MvxWrapperMessage<IXTADOR.Shared.Services.Authentication.Events.AuthenticationFailedEvent> message)
        {
            _store?.Dispatch(new UserContextChangedMessage(null));
        }

        public void Handle(IStore<AppState> store, System.Action<Message> next, Message message)
        {
            // The incoming message goes down the chain before the follow-up dispatch, so reducers
            // see the sign-in or sign-out first. The UserContextChangedMessage dispatched below
            // passes through Handle again but matches no case, so it triggers no further dispatch.
            next(message);
            switch (message.MessageType)
            {
                case "UserSignedIn":
                    store.Dispatch(new UserContextChangedMessage(_authenticationContext));
                    break;
                case "UserSignOut":
                    store.Dispatch(new UserContextChangedMessage(null));
                    break;
                default:
                    break;
            }
        }

        public void Initialize(IStore<AppState> store)
        {
            _store = store;

            // Dispatches the current context straight away, so the permission state is filled
            // before any sign-in event arrives.
            store.Dispatch(new UserContextChangedMessage(_authenticationContext));
        }
    }

    public class UserContextChangedMessage : Redux.Message
    {
        public const string Type = "UserContextChangedMessage";

        public UserContextChangedMessage(IAuthenticationContext authenticationContext) : base(Type)
        {
            AuthenticationContext = authenticationContext;
        }

        public IAuthenticationContext AuthenticationContext { get; }
    }


}
