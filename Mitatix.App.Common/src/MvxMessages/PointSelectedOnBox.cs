/*
 * Reports a point selected on a box, by box id and x, y coordinates. The private setters keep the
 * values fixed after construction.
 */
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.MvxMessages
{
    public class PointSelectedOnBox : MvxMessage
    {
        public PointSelectedOnBox(object sender, string boxId, double x, double y) : base(sender)
        {
            BoxId = boxId;
            X = x;
            Y = y;
        }
        public string BoxId { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
    }
}
