/*
 * A messenger signal with no data. Subscribers react to its type alone.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class OkayDialogEvent : MvxMessage
    {
        public OkayDialogEvent(object sender) : base(sender) { }
    }
}
