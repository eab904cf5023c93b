// Stand-in for the MvvmCross Messenger plugin (MvvmCross is not served by any registry here),
// written from Mitatix.App.Common's calls: Subscribe<T>, SubscribeOnMainThread<T>, Unsubscribe<T>(token) and
// Publish. Publishing delivers, in subscription order, to every live subscription whose message
// type the published message is (by its run-time type, so a message published as MvxMessage still
// reaches the subscribers of its own class). Subscribe delivers on the publishing thread;
// SubscribeOnMainThread hands delivery to MvxSingleton<IMvxMainThreadDispatcher>.Instance (at once
// on the publishing thread when there is none). See MvxSubscriptionToken for how long a
// subscription lives.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Core;

namespace MvvmCross.Plugins.Messenger
{
    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object _lock = new object();
        private readonly List<WeakReference<MvxSubscriptionToken>> _subscriptions = new List<WeakReference<MvxSubscriptionToken>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return Add(typeof(TMessage), message => deliveryAction((TMessage)message));
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            return Add(typeof(TMessage), message =>
            {
                var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
                if (dispatcher == null)
                {
                    deliveryAction((TMessage)message);
                }
                else
                {
                    dispatcher.RequestMainThreadAction(() => deliveryAction((TMessage)message));
                }
            });
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            Remove(subscriptionToken);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            var messageType = message.GetType();
            List<MvxSubscriptionToken> receivers;
            lock (_lock)
            {
                _subscriptions.RemoveAll(s => !s.TryGetTarget(out _));
                receivers = _subscriptions
                    .Select(s => s.TryGetTarget(out var token) ? token : null)
                    .Where(token => token != null && token.MessageType.IsAssignableFrom(messageType))
                    .ToList();
            }

            foreach (var token in receivers)
            {
                token.Deliver(message);
            }
        }

        private MvxSubscriptionToken Add(Type messageType, Action<MvxMessage> deliver)
        {
            var token = new MvxSubscriptionToken(messageType, deliver, Remove);
            lock (_lock)
            {
                _subscriptions.Add(new WeakReference<MvxSubscriptionToken>(token));
            }
            return token;
        }

        private void Remove(MvxSubscriptionToken subscriptionToken)
        {
            lock (_lock)
            {
                _subscriptions.RemoveAll(s => !s.TryGetTarget(out var token) || token == subscriptionToken);
            }
        }
    }
}
