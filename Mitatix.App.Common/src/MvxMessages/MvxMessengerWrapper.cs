/*
 * Adapts the MvvmCross messenger to the shared IMessenger interface, so any object can be
 * published through it.
 */
using IXTADOR.Shared.Services;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class MvxMessengerWrapper : IMessenger
    {
        private readonly IMvxMessenger _messenger;

        public MvxMessengerWrapper(IMvxMessenger messenger)
        {
            _messenger = messenger;
        }

        public void Publish<T>(T @event)
        {
            // MvxMessage instances go to the messenger as they are. Anything else is wrapped in
            // MvxWrapperMessage<T>, with this wrapper as sender, so its subscribers must listen
            // for that wrapper type.
            if (@event is MvxMessage messageEvent)
            {
                _messenger.Publish(messageEvent);
                return;
            }
            _messenger.Publish<MvxWrapperMessage<T>>(new MvxWrapperMessage<T>(this, @event));
        }
    }
}
