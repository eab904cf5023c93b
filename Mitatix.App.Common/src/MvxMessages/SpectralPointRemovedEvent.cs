/*
 * Announces that the spectral point at x, y on a box was removed. The values are fixed at
 * construction.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class SpectralPointRemovedEvent : MvxMessage
    {
        public SpectralPointRemovedEvent(object sender, string boxId, double x, double y) : base(sender)
        {
            BoxId = boxId;
            X = x;
            Y = y;
        }
        public string BoxId { get; }
        public double X { get; }
        public double Y { get; }
    }
}
