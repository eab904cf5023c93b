/*
 * A messenger signal with no data. Subscribers react to its type alone.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class SlowDownloadMessage : MvxMessage
    {
        public SlowDownloadMessage(object sender) : base(sender)
        {
        }
    }
}
