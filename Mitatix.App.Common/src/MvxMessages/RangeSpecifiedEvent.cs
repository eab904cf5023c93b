/*
 * Sends an integer range through the messenger. Both bounds are stored as given, with no check of
 * their order.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class RangeSpecifiedEvent : MvxMessage
    {
        public RangeSpecifiedEvent(object sender, int minValue, int maxValue) : base(sender)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public int MinValue { get; }
        public int MaxValue { get; }
    }
}
