/*
 * Carries a value of any type through the MvvmCross messenger. Subscribers select it by the closed
 * generic type, such as MvxWrapperMessage<string>.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class MvxWrapperMessage<T> : MvxMessage
    {
        public T Value { get; set; }
        public MvxWrapperMessage(object sender, T value) : base(sender)
        {
            Value = value;
        }
    }
}
