/*
 * Describes a hover over a box as messenger data: x and y as percentages, a depth with its list of
 * depths, and an optional sensor key. The three constructors chain into the last one, and
 * CreateHoverEnd builds the message that ends a hover.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class HoverOverBoxAtPoint : MvxMessage
    {
        /// <summary>
        /// Wraps the single depth in a one-element array, so Depths holds at least the hover depth.
        /// </summary>
        public HoverOverBoxAtPoint(object sender, string boxId, double percentageX, double percentageY, double depth, string sensorKey) : this(sender, boxId, percentageX, percentageY, depth, new double[] { depth }, sensorKey)
        {
        }
        /// <summary>
        /// This overload leaves SensorKey null.
        /// </summary>
        public HoverOverBoxAtPoint(object sender, string boxId, double percentageX, double percentageY, double depth, double[] depths) : this(sender, boxId, percentageX, percentageY, depth, depths, null)
        {
        }
        public HoverOverBoxAtPoint(object sender, string boxId, double percentageX, double percentageY, double depth, double[] depths, string sensorKey) : base(sender)
        {
            BoxId = boxId;
            PercentageX = percentageX;
            PercentageY = percentageY;
            Depth = depth;
            // A null depths array falls back to a one-element array holding depth, so Depths is
            // never null after construction.
            Depths = depths ?? new double[] { depth };
            SensorKey = sensorKey;
        }
        public static HoverOverBoxAtPoint CreateHoverEnd(object sender, string boxId)
        {
            // Coordinates and depth are zero; with null depths, Depths becomes a one-element array
            // holding 0.
            var message = new HoverOverBoxAtPoint(sender, boxId, 0, 0, 0, null, null);
            message.IsHoverEnd = true;
            return message;
        }
        public string BoxId { get; }
        public double PercentageX { get; }
        public double PercentageY { get; }
        public double Depth { get; }

        public double[] Depths { get; }
        public string SensorKey { get; }
        /// <summary>
        /// The private setter lets CreateHoverEnd set the flag after construction. The constructors
        /// leave it false.
        /// </summary>
        public bool IsHoverEnd { get; private set; }
    }
}
