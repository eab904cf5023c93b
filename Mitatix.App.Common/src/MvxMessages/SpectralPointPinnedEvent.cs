/*
 * Announces that a spectral point at x, y on a box was pinned, along with the colour assigned to
 * it.
 */
using IXTADOR.Shared.Services.General.Colour;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class SpectralPointPinnedEvent : MvxMessage
    {
        public SpectralPointPinnedEvent(object sender, string boxId, double x, double y, IHaveColour colour) : base(sender)
        {
            Colour = colour;
            BoxId = boxId;
            X = x;
            Y = y;
        }
        public string BoxId { get; }
        public double X { get; }
        public double Y { get; }
        public IHaveColour Colour { get; }
    }
}
