/*
 * A messenger signal with no data. Subscribers react to its type alone.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class OnlineMessage : MvxMessage
    {
        public OnlineMessage(object sender) : base(sender)
        {
        }
    }
}
