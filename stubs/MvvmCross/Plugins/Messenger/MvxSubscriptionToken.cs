// Stand-in for the MvvmCross Messenger plugin's subscription token (MvvmCross is not served by any
// registry here). The token is what keeps its subscription alive: the messenger holds tokens only
// weakly, so a subscription ends when its token is disposed, unsubscribed, or no longer referenced
// (once the garbage collector has taken it), as Mitatix.App.Common's view models expect when they drop tokens.
using System;

namespace MvvmCross.Plugins.Messenger
{
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action<MvxSubscriptionToken> _unsubscribe;

        internal MvxSubscriptionToken(Type messageType, Action<MvxMessage> deliver, Action<MvxSubscriptionToken> unsubscribe)
        {
            MessageType = messageType;
            Deliver = deliver;
            _unsubscribe = unsubscribe;
        }

        internal Type MessageType { get; }

        internal Action<MvxMessage> Deliver { get; }

        public void Dispose()
        {
            var unsubscribe = _unsubscribe;
            _unsubscribe = null;
            unsubscribe?.Invoke(this);
        }
    }
}
