// Stand-in for the MvvmCross Messenger plugin's message base (MvvmCross is not served by any
// registry here): 003's messages derive from it with base(sender).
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
