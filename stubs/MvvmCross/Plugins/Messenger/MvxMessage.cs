// Stand-in for the MvvmCross Messenger plugin's message base (MvvmCross is not served by any
// registry here): Mitatix.App.Common's messages derive from it with base(sender).
namespace MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
